<%@ Application Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.Administration" %>
<%@ Import Namespace="Jaldevex.ParentSelectorCommon" %>

<script runat="server">
    // Start-up of the example host: reads the farm settings and activates the product's feature
    // on each site collection, as an administrator does after deploying the solution; makes
    // the example list with its Parent Selector columns, a standard lookup and a filtered view,
    // and a document library with folders, files and a Parent Selector column, on the first root
    // site.
    void Application_Start(object sender, EventArgs e)
    {
        SPSecurity.RunWithElevatedPrivileges(delegate()
        {
            foreach (SPWebApplication webApp in SPWebService.ContentService.WebApplications)
            {
                foreach (SPSite site in webApp.Sites)
                {
                    site.Features.Add(new Guid("1b42a1b1-0b9d-4cea-a181-a0f914c0e47f"));
                }
            }
            SPWeb web = SPWebService.ContentService.WebApplications[0].Sites["/"].RootWeb;
            if (web.Lists.TryGetList("Example") == null)
            {
                SPList list = web.Lists[web.Lists.Add("Example", "", SPListTemplateType.GenericList)];
                AddParentSelector(list, "Parent", false, false);
                AddParentSelector(list, "Parent (dialog)", true, false);
                AddParentSelector(list, "Related", false, true);
                list.Fields.AddLookup("Standard parent", list.ID, false);
                list.Views.Add("Top level", null, "<Where><IsNull><FieldRef Name=\"Parent\" /></IsNull></Where>", 30, true, false);

                SPList library = web.Lists[web.Lists.Add("Documents", "", SPListTemplateType.DocumentLibrary)];
                AddParentSelector(library, "Parent", false, false);
                SPListItem folder = library.Items.Add(library.RootFolder.ServerRelativeUrl, SPFileSystemObjectType.Folder, "Folder");
                folder.Update();
                SPListItem inner = library.Items.Add(folder.Folder.ServerRelativeUrl, SPFileSystemObjectType.Folder, "Inner");
                inner.Update();
                foreach (SPFolder parent in new[] { library.RootFolder, folder.Folder, inner.Folder })
                {
                    SPListItem file = library.Items.Add(parent.ServerRelativeUrl, SPFileSystemObjectType.File, "File.txt");
                    file["Title"] = (parent.Item == null ? "Top" : parent.Item.Title) + " file";
                    file.Update();
                }
            }
        });
    }

    static void AddParentSelector(SPList list, string title, bool usePickerDialog, bool allowMultipleValues)
    {
        CommonLookupField field = (CommonLookupField)list.Fields.CreateNewField("Jaldevex.ParentSelector", title);
        field.LookupList = list.ID.ToString();
        field.LookupField = "Title";
        field.UsePickerDialog = usePickerDialog;
        field.AllowMultipleValues = allowMultipleValues;
        list.Fields.Add(field);
    }
</script>
