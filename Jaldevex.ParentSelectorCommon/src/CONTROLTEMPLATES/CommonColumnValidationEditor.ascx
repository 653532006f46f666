<%@ Control Language="C#" Inherits="Jaldevex.ParentSelectorCommon.CommonColumnValidationEditor, Jaldevex.ParentSelectorCommon" %>
<%@ Register TagPrefix="wssuc" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The column validation section: a formula that an item's value must meet, and the message
     shown when it does not. --%>
<wssuc:InputFormSection ID="ifsColumnValidation" runat="server" Title="Column Validation"
    Description="A formula that the column's value must meet, and the message shown when it does not.">
    <wssuc:InputFormControl runat="server" LabelText="Formula:">
        <wssuc:InputFormTextBox ID="VldFormula" runat="server" TextMode="MultiLine" Rows="3" Columns="40" />
    </wssuc:InputFormControl>
    <wssuc:InputFormControl runat="server" LabelText="User message:">
        <wssuc:InputFormTextBox ID="VldMessage" runat="server" Columns="40" />
    </wssuc:InputFormControl>
</wssuc:InputFormSection>
