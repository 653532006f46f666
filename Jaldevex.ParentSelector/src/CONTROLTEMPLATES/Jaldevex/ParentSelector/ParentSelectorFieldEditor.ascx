<%@ Control Language="C#" Inherits="Jaldevex.ParentSelector.CONTROLTEMPLATES.Jaldevex.ParentSelector.ParentSelectorFieldEditor, Jaldevex.ParentSelector" %>
<%@ Register TagPrefix="wssuc" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The column editor of the Parent Selector: its licence status, the lookup settings and the
     compatibility mode. The texts are set from the resources by the code-behind. --%>
<asp:Literal ID="LicenseStatus" runat="server" />
<input type="hidden" id="lblLicenseCheck" runat="server" />
<wssuc:InputFormSection ID="ifsLookupColumnSettings" runat="server">
    <wssuc:InputFormControl ID="ifcDisplayColumn" runat="server">
        <asp:DropDownList ID="DropDownField" runat="server" />
        <asp:Label ID="LabelField" runat="server" Visible="false" />
    </wssuc:InputFormControl>
    <div><asp:CheckBox ID="CheckAllowMultiValue" runat="server" Text="Allow multiple values" /></div>
    <span id="SpanDocLibWarning" runat="server"><SharePoint:EncodedLiteral ID="EncodedLiteral3" runat="server" Text="A column with several values cannot be used in the document library's Explorer view." /></span>
    <div><asp:CheckBox ID="cbxUnlimitedLengthInDocLib" runat="server" Text="Allow unlimited length in document libraries" /></div>
    <span id="SpanLengthWarning" runat="server"><SharePoint:EncodedLiteral ID="EncodedLiteral4" runat="server" Text="Office clients cannot show a value longer than 255 characters." /></span>
    <div><asp:CheckBox ID="CheckHierarchicalIntegrity" runat="server" /></div>
    <div><asp:CheckBox ID="CheckUsePickerDialog" runat="server" /></div>
    <table id="PickerDialogArea" runat="server">
        <tr>
            <td id="Td1" runat="server">
                <SharePoint:GroupedItemPicker ID="PickerShowFieldsPicker" runat="server" CandidateControlId="SelectCandidate" ResultControlId="SelectResult"
                    AddButtonId="AddButton" RemoveButtonId="RemoveButton" MoveUpButtonId="ButtonUp" MoveDownButtonId="ButtonDown" />
                <table id="Table1" runat="server">
                    <tr>
                        <td><asp:Label ID="lbAvailableListColumns" runat="server" /><br /><SharePoint:SPHtmlSelect ID="SelectCandidate" runat="server" Multiple="true" Width="160" Height="120" /></td>
                        <td>
                            <button id="AddButton" runat="server"><SharePoint:EncodedLiteral ID="EncodedLiteral1" runat="server" Text="Add >" /></button><br />
                            <button id="RemoveButton" runat="server"><SharePoint:EncodedLiteral ID="EncodedLiteral2" runat="server" Text="< Remove" /></button>
                        </td>
                        <td><asp:Label ID="lbShowInPickerDialog" runat="server" /><br /><SharePoint:SPHtmlSelect ID="SelectResult" runat="server" Multiple="true" Width="160" Height="120" /></td>
                        <td><button id="ButtonUp" runat="server" /><br /><button id="ButtonDown" runat="server" /></td>
                    </tr>
                </table>
                <asp:Label ID="LabelRowLimit" runat="server" Text="Row limit of a search:" AssociatedControlID="TextRowLimit" />
                <asp:TextBox ID="TextRowLimit" runat="server" Columns="5" />
            </td>
        </tr>
    </table>
    <table><tr><td><asp:CheckBox ID="CheckUseFilterByView" runat="server" /></td><td id="CellListViewFilter" runat="server"><asp:DropDownList ID="DropDownView" runat="server" /></td></tr></table>
    <wssuc:InputFormControl ID="ifcDefaultValue" runat="server">
        <asp:TextBox ID="TextDefaultValue" runat="server" />
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="FormFilterBySubFolder" runat="server">
        <table><tr><td><asp:CheckBox ID="CheckUseFilterByFolders" runat="server" /></td><td id="CellSubFoldersFilter" runat="server"><asp:DropDownList ID="DropDownFolders" runat="server" /></td></tr></table>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="FormDocumentItemTypes" runat="server">
        <asp:Literal ID="LiteralItemsType" runat="server" />
        <asp:RadioButtonList ID="DocumentRadioItemTypes" runat="server" />
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="ifcLabelDependentLookupFields" runat="server" LabelText="Add a column to show each of these additional fields:">
        <asp:CheckBoxList ID="CbxlDependentLookupFields" runat="server" />
    </wssuc:InputFormControl>
</wssuc:InputFormSection>
<wssuc:InputFormSection ID="ifsCompatibilityMode" runat="server">
    <asp:Literal ID="LiteralCompatibilityModeDescription" runat="server" />
    <wssuc:InputFormControl ID="FormDatabaseMode" runat="server">
        <asp:RadioButtonList ID="listDatabaseMode" runat="server" />
    </wssuc:InputFormControl>
</wssuc:InputFormSection>
