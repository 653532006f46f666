// Stand-in for SharePoint's lists (Microsoft.SharePoint.SPList and its kin), not the real
// product: lists of a web held in memory with their columns, views, folders and items. The
// list's form and view URLs point at the example host's pages under /_layouts/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public enum SPBaseType
    {
        GenericList = 0,
        DocumentLibrary = 1
    }

    public enum SPListTemplateType
    {
        GenericList = 100,
        DocumentLibrary = 101
    }

    public enum SPViewScope
    {
        Default, Recursive, RecursiveAll, FilesOnly
    }

    public enum PAGETYPE
    {
        PAGE_DISPLAYFORM = 4,
        PAGE_EDITFORM = 6,
        PAGE_NEWFORM = 8
    }

    public class SPList
    {
        internal static readonly Guid ContentTypeFieldId = new Guid("c042a256-787d-4a6f-8a8a-cf6ab767f12d");

        readonly SPWeb web;
        readonly SPFieldCollection fields;
        readonly SPViewCollection views = new SPViewCollection();
        readonly SPFolder rootFolder;
        internal readonly List<SPListItem> items = new List<SPListItem>();
        internal int lastId;

        internal SPList(SPWeb web, string title, SPListTemplateType template)
        {
            this.web = web;
            ID = Guid.NewGuid();
            Title = title;
            BaseType = template == SPListTemplateType.DocumentLibrary ? SPBaseType.DocumentLibrary : SPBaseType.GenericList;
            // The root folder's URL ends in the list's ID here, whereas SharePoint builds it from
            // the list's URL name, as in /Lists/Tasks.
            rootFolder = new SPFolder(web.ServerRelativeUrl.TrimEnd('/') + "/Lists/" + ID.ToString("N"), null);
            fields = new SPFieldCollection(this);
            // A new list gets only these three columns here, while SharePoint also gives it
            // columns such as Created, Modified, Author and Editor.
            fields.AddBuiltIn("ID", "Counter", new Guid("1d22ea11-1e32-424e-89ab-9fedbadb6ce1"), "ReadOnly='TRUE'");
            fields.AddBuiltIn("Title", "Text", new Guid("fa564e0f-0c70-4ab9-b863-0177e6ddd247"), "Required='TRUE'");
            fields.AddBuiltIn("ContentType", "Computed", ContentTypeFieldId, "Hidden='TRUE' ReadOnly='TRUE'");
            views.Add(new SPView(Guid.NewGuid(), "All Items", ""));
        }

        public Guid ID { get; private set; }

        public string Title { get; set; }

        public SPBaseType BaseType { get; private set; }

        public SPWeb ParentWeb
        {
            get { return web; }
        }

        public SPFieldCollection Fields
        {
            get { return fields; }
        }

        public SPViewCollection Views
        {
            get { return views; }
        }

        public SPFolder RootFolder
        {
            get { return rootFolder; }
        }

        /// <summary>
        /// The items of the list, without its folders.
        /// </summary>
        public SPListItemCollection Items
        {
            get { return new SPListItemCollection(this, items.Where(i => i.Folder == null)); }
        }

        public string DefaultNewFormUrl
        {
            get { return FormUrl(PAGETYPE.PAGE_NEWFORM); }
        }

        public string DefaultEditFormUrl
        {
            get { return FormUrl(PAGETYPE.PAGE_EDITFORM); }
        }

        public string DefaultDisplayFormUrl
        {
            get { return FormUrl(PAGETYPE.PAGE_DISPLAYFORM); }
        }

        public string DefaultViewUrl
        {
            get { return web.ServerRelativeUrl.TrimEnd('/') + "/_layouts/listview.aspx?List=" + ID.ToString("B"); }
        }

        public SPListItem GetItemById(int id)
        {
            SPListItem item = items.FirstOrDefault(i => i.ID == id);
            if (item == null)
            {
                throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            }
            return item;
        }

        /// <summary>
        /// The items that the query's CAML selects, in its order and row limit.
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            return new SPListItemCollection(this, Caml.Run(this, query));
        }

        string FormUrl(PAGETYPE pageType)
        {
            return web.ServerRelativeUrl.TrimEnd('/') + "/_layouts/listform.aspx?PageType=" + (int)pageType + "&List=" + ID.ToString("B");
        }
    }

    public class SPListCollection : IEnumerable
    {
        readonly SPWeb web;
        readonly List<SPList> lists = new List<SPList>();

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        public SPList this[Guid id]
        {
            get
            {
                SPList list = lists.FirstOrDefault(l => l.ID == id);
                if (list == null)
                {
                    throw new SPException("List does not exist.");
                }
                return list;
            }
        }

        public SPList GetList(Guid uniqueID, bool fetchMetadata)
        {
            return this[uniqueID];
        }

        public SPList TryGetList(string title)
        {
            return lists.FirstOrDefault(l => l.Title == title);
        }

        /// <summary>
        /// The description is ignored here, whereas SharePoint stores it as the list's Description.
        /// </summary>
        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            SPList list = new SPList(web, title, templateType);
            lists.Add(list);
            return list.ID;
        }

        public IEnumerator GetEnumerator()
        {
            return lists.GetEnumerator();
        }
    }

    public class SPView
    {
        internal SPView(Guid id, string title, string query)
        {
            ID = id;
            Title = title;
            Query = query;
        }

        public Guid ID { get; private set; }

        public string Title { get; private set; }

        /// <summary>
        /// The view's CAML Where and OrderBy.
        /// </summary>
        public string Query { get; set; }
    }

    public class SPViewCollection : List<SPView>
    {
        public SPView this[Guid id]
        {
            get { return Find(v => v.ID == id); }
        }

        /// <summary>
        /// A new view of the list; the stand-in keeps its name and query, which is all that a
        /// view's filter needs.
        /// </summary>
        public SPView Add(string strViewName, System.Collections.Specialized.StringCollection strCollViewFields, string strQuery, uint iRowLimit, bool bPaged, bool bMakeViewDefault)
        {
            SPView view = new SPView(Guid.NewGuid(), strViewName, strQuery);
            Add(view);
            return view;
        }
    }

    public class SPFolder
    {
        internal SPFolder(string serverRelativeUrl, SPListItem item)
        {
            ServerRelativeUrl = serverRelativeUrl;
            Item = item;
        }

        public string ServerRelativeUrl { get; private set; }

        public SPListItem Item { get; private set; }

        public System.Collections.Hashtable Properties
        {
            get { return properties; }
        }

        /// <summary>
        /// Update does nothing here, so changes to Properties count at once; SharePoint saves a
        /// folder's property bag only when Update is called.
        /// </summary>
        public void Update()
        {
        }

        readonly System.Collections.Hashtable properties = new System.Collections.Hashtable();
    }

    public class SPException : Exception
    {
        public SPException(string message)
            : base(message)
        {
        }
    }
}
