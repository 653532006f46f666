<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint.WebControls" %>
<%-- The picker dialog that a picker's browse link opens: shows the dialog type that the request
     names; choosing a row hands its entity back to the picker of the opening form. --%>
<script runat="server">
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        Type type = Type.GetType(Request.QueryString["PickerDialogType"], true);
        if (!typeof(PickerDialog).IsAssignableFrom(type))
        {
            throw new HttpException(400, "The type is not a picker dialog.");
        }
        Control dialog = (Control)Activator.CreateInstance(type);
        dialog.ID = "Dialog";
        DialogHolder.Controls.Add(dialog);
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Select an item</title></head>
<body>
    <form id="aspnetForm" runat="server"><asp:PlaceHolder ID="DialogHolder" runat="server" /></form>
</body>
</html>
