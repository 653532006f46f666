<%@ Application Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.Administration" %>

<script runat="server">
    // Start-up of the example host: reads the farm settings and activates the product's feature
    // on each root site collection, as an administrator does after deploying the solution.
    void Application_Start(object sender, EventArgs e)
    {
        SPSecurity.RunWithElevatedPrivileges(delegate()
        {
            foreach (SPWebApplication webApp in SPWebService.ContentService.WebApplications)
            {
                webApp.Sites["/"].Features.Add(new Guid("1b42a1b1-0b9d-4cea-a181-a0f914c0e47f"));
            }
        });
    }
</script>
