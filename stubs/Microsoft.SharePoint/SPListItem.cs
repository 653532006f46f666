// Stand-in for SharePoint's items and queries (Microsoft.SharePoint.SPListItem, SPQuery), not
// the real product: items hold their values in memory, lookup columns by the ids they point at;
// GetItems evaluates the CAML of an SPQuery over them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public enum SPFileSystemObjectType
    {
        File = 0,
        Folder = 1
    }

    public class SPListItem
    {
        readonly SPList list;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly string folderUrl;
        SPFolder folder;

        internal SPListItem(SPList list, string folderUrl)
        {
            this.list = list;
            this.folderUrl = folderUrl;
        }

        public int ID { get; private set; }

        public string Title
        {
            get { return (string)this["Title"]; }
        }

        public SPList ParentList
        {
            get { return list; }
        }

        public SPWeb Web
        {
            get { return list.ParentWeb; }
        }

        public SPFieldCollection Fields
        {
            get { return list.Fields; }
        }

        /// <summary>
        /// The folder that this item is, or null for an item that is not a folder.
        /// </summary>
        public SPFolder Folder
        {
            get { return folder; }
        }

        /// <summary>
        /// The URL of the folder that holds the item.
        /// </summary>
        internal string FolderUrl
        {
            get { return folderUrl; }
        }

        /// <summary>
        /// A value by internal or display name. Lookup columns read as SPFieldLookupValue (or a
        /// collection of them) with the current text of the items they point at.
        /// </summary>
        public object this[string fieldName]
        {
            get { return Get(list.Fields.GetField(fieldName)); }
            set { Set(list.Fields.GetField(fieldName), value); }
        }

        public object this[Guid fieldId]
        {
            get { return Get(list.Fields[fieldId]); }
            set { Set(list.Fields[fieldId], value); }
        }

        /// <summary>
        /// Stores the item; a new one gets the next ID.
        /// </summary>
        public void Update()
        {
            // Values live on the item object, so a change to an already stored item shows through
            // the list even before Update; SharePoint saves changes only in Update, which also
            // enforces required columns such as Title, a check this stub skips.
            if (ID == 0)
            {
                ID = ++list.lastId;
                list.items.Add(this);
            }
        }

        object Get(SPField field)
        {
            switch (field.InternalName)
            {
                case "ID":
                    return ID;
                case "ContentType":
                    return folder == null ? "Item" : "Folder";
            }
            SPFieldLookup lookup = field as SPFieldLookup;
            object value;
            values.TryGetValue(lookup != null && lookup.IsDependentLookup ? list.Fields[new Guid(lookup.PrimaryFieldId)].InternalName : field.InternalName, out value);
            if (lookup == null || value == null)
            {
                return value;
            }
            SPList target = list.ParentWeb.Site.OpenWeb(lookup.LookupWebId == Guid.Empty ? list.ParentWeb.ID : lookup.LookupWebId).Lists[new Guid(lookup.LookupList)];
            SPFieldLookupValueCollection lookupValues = new SPFieldLookupValueCollection();
            foreach (int id in (List<int>)value)
            {
                SPListItem item = target.items.FirstOrDefault(i => i.ID == id);
                lookupValues.Add(new SPFieldLookupValue(id, item == null ? "" : Convert.ToString(item[lookup.LookupField], CultureInfo.InvariantCulture)));
            }
            if (lookup.AllowMultipleValues)
            {
                return lookupValues;
            }
            return lookupValues.Count == 0 ? null : lookupValues[0];
        }

        void Set(SPField field, object value)
        {
            if (field.InternalName == "ID" || field.InternalName == "ContentType")
            {
                throw new ArgumentException("The column " + field.InternalName + " is read-only.");
            }
            if (field is SPFieldLookup && value != null)
            {
                // A lookup takes a value, a collection, an id or their text; only the ids are kept.
                if (value is string)
                {
                    string text = (string)value;
                    value = text.Length == 0 ? null : text.Contains(";#") ? field.GetFieldValue(text) : (object)int.Parse(text, CultureInfo.InvariantCulture);
                }
                List<int> ids = new List<int>();
                if (value is int)
                {
                    ids.Add((int)value);
                }
                else if (value is SPFieldLookupValue)
                {
                    ids.Add(((SPFieldLookupValue)value).LookupId);
                }
                else if (value is SPFieldLookupValueCollection)
                {
                    ids.AddRange(((SPFieldLookupValueCollection)value).Select(v => v.LookupId));
                }
                value = ids.Count == 0 ? null : ids;
            }
            values[field.InternalName] = value;
        }

        internal void MakeFolder(string url)
        {
            folder = new SPFolder(url, this);
        }
    }

    public class SPListItemCollection : IEnumerable
    {
        readonly SPList list;
        readonly List<SPListItem> items;

        internal SPListItemCollection(SPList list, IEnumerable<SPListItem> items)
        {
            this.list = list;
            this.items = items.ToList();
        }

        public int Count
        {
            get { return items.Count; }
        }

        public SPListItem this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>
        /// A new item in the root folder; it is stored by its Update().
        /// </summary>
        public SPListItem Add()
        {
            return new SPListItem(list, list.RootFolder.ServerRelativeUrl);
        }

        /// <summary>
        /// A new item, or with SPFileSystemObjectType.Folder a new folder, in the folder of that
        /// URL.
        /// </summary>
        public SPListItem Add(string folderUrl, SPFileSystemObjectType underlyingObjectType, string leafName)
        {
            SPListItem item = new SPListItem(list, folderUrl);
            if (underlyingObjectType == SPFileSystemObjectType.Folder)
            {
                item.MakeFolder(folderUrl.TrimEnd('/') + "/" + leafName);
                item["Title"] = leafName;
            }
            return item;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class SPQuery
    {
        public SPQuery()
        {
            Query = "";
            ViewFields = "";
            ViewAttributes = "";
        }

        public string Query { get; set; }

        /// <summary>
        /// Caml.Run never reads ViewFields, so returned items keep every column, whereas SharePoint
        /// loads only the fields that ViewFields names.
        /// </summary>
        public string ViewFields { get; set; }

        public string ViewAttributes { get; set; }

        public SPFolder Folder { get; set; }

        public uint RowLimit { get; set; }
    }

    /// <summary>
    /// Evaluates the CAML of a query over a list's items.
    /// </summary>
    static class Caml
    {
        internal static IEnumerable<SPListItem> Run(SPList list, SPQuery query)
        {
            XElement root = XElement.Parse("<Root>" + query.Query + "</Root>");
            Match scopeMatch = Regex.Match(query.ViewAttributes ?? "", "Scope=\"(\\w+)\"");
            SPViewScope scope = scopeMatch.Success ? (SPViewScope)Enum.Parse(typeof(SPViewScope), scopeMatch.Groups[1].Value) : SPViewScope.Default;
            string folder = (query.Folder ?? list.RootFolder).ServerRelativeUrl;

            IEnumerable<SPListItem> items = list.items.Where(i =>
                (scope == SPViewScope.Default || scope == SPViewScope.FilesOnly ? i.FolderUrl == folder : i.FolderUrl.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                && (i.Folder == null || scope == SPViewScope.Default || scope == SPViewScope.RecursiveAll));
            XElement where = root.Descendants("Where").FirstOrDefault();
            if (where != null)
            {
                items = items.Where(i => where.Elements().All(condition => Matches(i, condition)));
            }
            IOrderedEnumerable<SPListItem> ordered = null;
            foreach (XElement order in root.Descendants("OrderBy").Elements("FieldRef"))
            {
                string name = (string)order.Attribute("Name");
                bool descending = string.Equals((string)order.Attribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase);
                Func<SPListItem, string> key = i => SortKey(i[name]);
                ordered = ordered == null
                    ? (descending ? items.OrderByDescending(key, StringComparer.OrdinalIgnoreCase) : items.OrderBy(key, StringComparer.OrdinalIgnoreCase))
                    : (descending ? ordered.ThenByDescending(key, StringComparer.OrdinalIgnoreCase) : ordered.ThenBy(key, StringComparer.OrdinalIgnoreCase));
            }
            items = ordered ?? items;
            return query.RowLimit > 0 ? items.Take((int)query.RowLimit) : items;
        }

        static bool Matches(SPListItem item, XElement condition)
        {
            switch (condition.Name.LocalName)
            {
                case "And":
                    return condition.Elements().All(c => Matches(item, c));
                case "Or":
                    return condition.Elements().Any(c => Matches(item, c));
            }
            XElement fieldRef = condition.Element("FieldRef");
            object value = item[(string)fieldRef.Attribute("Name")];
            bool byId = string.Equals((string)fieldRef.Attribute("LookupId"), "TRUE", StringComparison.OrdinalIgnoreCase);
            List<string> texts = new List<string>();
            if (value is SPFieldLookupValueCollection)
            {
                texts.AddRange(((SPFieldLookupValueCollection)value).Select(v => byId ? v.LookupId.ToString(CultureInfo.InvariantCulture) : v.LookupValue));
            }
            else if (value is SPFieldLookupValue)
            {
                SPFieldLookupValue lookupValue = (SPFieldLookupValue)value;
                texts.Add(byId ? lookupValue.LookupId.ToString(CultureInfo.InvariantCulture) : lookupValue.LookupValue);
            }
            else if (value is bool)
            {
                texts.Add((bool)value ? "1" : "0");
            }
            else if (value != null && Convert.ToString(value, CultureInfo.InvariantCulture).Length > 0)
            {
                texts.Add(Convert.ToString(value, CultureInfo.InvariantCulture));
            }

            XElement valueElement = condition.Element("Value");
            string wanted = valueElement == null ? null : valueElement.Value;
            // Only a Value typed Counter, Integer, Number or Currency, or a LookupId reference,
            // compares as a number. Any other Type, DateTime included, compares the item's
            // invariant text with the Value text, ignoring case. SharePoint instead compares by
            // the column's type.
            bool numeric = byId || (valueElement != null && new[] { "Counter", "Integer", "Number", "Currency" }.Contains((string)valueElement.Attribute("Type")));
            switch (condition.Name.LocalName)
            {
                case "IsNull":
                    return texts.Count == 0;
                case "IsNotNull":
                    return texts.Count > 0;
                case "Eq":
                    return texts.Any(t => Compare(t, wanted, numeric) == 0);
                case "Neq":
                    return !texts.Any(t => Compare(t, wanted, numeric) == 0);
                case "Lt":
                    return texts.Any(t => Compare(t, wanted, numeric) < 0);
                case "Gt":
                    return texts.Any(t => Compare(t, wanted, numeric) > 0);
                case "Leq":
                    return texts.Any(t => Compare(t, wanted, numeric) <= 0);
                case "Geq":
                    return texts.Any(t => Compare(t, wanted, numeric) >= 0);
                case "Contains":
                    return texts.Any(t => t.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0);
                case "BeginsWith":
                    return texts.Any(t => t.StartsWith(wanted, StringComparison.OrdinalIgnoreCase));
                // CAML elements that SharePoint evaluates, such as In, Includes or
                // DateRangesOverlap, throw here.
                default:
                    throw new SPException("The stand-in does not evaluate the CAML element " + condition.Name.LocalName + ".");
            }
        }

        static int Compare(string value, string wanted, bool numeric)
        {
            decimal a, b;
            if (numeric && decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out a) && decimal.TryParse(wanted, NumberStyles.Any, CultureInfo.InvariantCulture, out b))
            {
                return a.CompareTo(b);
            }
            return string.Compare(value, wanted, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sorting compares text here. Ints are padded to ten digits, so non-negative ones sort by
        /// value. Other numbers and dates sort as their invariant strings, so a decimal 10.5 comes
        /// before 9.5, while SharePoint sorts each column by its type.
        /// </summary>
        static string SortKey(object value)
        {
            if (value is int)
            {
                return ((int)value).ToString("D10", CultureInfo.InvariantCulture);
            }
            SPFieldLookupValue lookupValue = value as SPFieldLookupValue;
            return lookupValue != null ? lookupValue.LookupValue : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }
    }
}
