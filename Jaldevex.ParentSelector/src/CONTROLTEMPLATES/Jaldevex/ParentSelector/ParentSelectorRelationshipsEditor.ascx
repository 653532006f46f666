<%@ Control Language="C#" Inherits="Jaldevex.ParentSelector.CONTROLTEMPLATES.Jaldevex.ParentSelector.ParentSelectorRelationshipsEditor, Jaldevex.ParentSelector" %>
<%@ Register TagPrefix="wssuc" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The relationship settings of a lookup column: the form fields IsRelationship, EnforceRI and
     ChooseRelationshipDeleteBehavior (Cascade or Restrict) that the code-behind reads. --%>
<wssuc:InputFormSection ID="inputSectionLookupRelationships" runat="server" Title="Relationship"
    Description="Choose what happens to the items that look up an item when it is deleted.">
    <wssuc:InputFormControl ID="inputFormRelationships" runat="server">
        <% bool cascade, restrict, enforceRI, isRelationship;
           GetDeleteBehaviorInternal(out cascade, out restrict, out enforceRI, out isRelationship); %>
        <% if (IsRelationshipCheckboxVisible) { %>
        <div><input type="checkbox" name="IsRelationship" id="IsRelationship" <%= isRelationship ? "checked=\"checked\"" : "" %> />
            <label for="IsRelationship"><SharePoint:EncodedLiteral ID="EncodedLiteral1" runat="server" Text="Show this column as a relationship" /></label></div>
        <% } %>
        <% if (IsRIPanelVisible) { %>
        <div><input type="checkbox" name="EnforceRI" id="EnforceRI" <%= enforceRI ? "checked=\"checked\"" : "" %> />
            <label for="EnforceRI"><SharePoint:EncodedLiteral ID="EncodedLiteral2" runat="server" Text="Enforce relationship behavior" /></label></div>
        <div><input type="radio" name="ChooseRelationshipDeleteBehavior" id="RestrictDelete" value="Restrict" <%= restrict ? "checked=\"checked\"" : "" %> />
            <label for="RestrictDelete"><SharePoint:EncodedLiteral ID="EncodedLiteral3" runat="server" Text="Restrict delete" /></label>
            <SharePoint:EncodedLiteral ID="EncodedLiteral4" runat="server" Text="(an item that others look up cannot be deleted)" /></div>
        <div><input type="radio" name="ChooseRelationshipDeleteBehavior" id="CascadeDelete" value="Cascade" <%= cascade ? "checked=\"checked\"" : "" %> />
            <label for="CascadeDelete"><SharePoint:EncodedLiteral ID="EncodedLiteral5" runat="server" Text="Cascade delete" /></label>
            <SharePoint:EncodedLiteral ID="EncodedLiteral6" runat="server" Text="(the items that look up a deleted item are deleted too)" /></div>
        <% } %>
    </wssuc:InputFormControl>
</wssuc:InputFormSection>
