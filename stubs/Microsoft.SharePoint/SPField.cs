// Stand-in for SharePoint's columns (Microsoft.SharePoint.SPField and its kin), not the real
// product. A column is its schema XML, held by the list's field collection; each read makes a new
// object of the class that the type's definition names (the hive's XML/fldtypes_*.xml for custom
// types), and Update() stores the object's schema back. Custom properties live in the schema.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// This enum has only some of SharePoint's types, and from Computed on its numbers differ from
    /// SharePoint's: here Computed is 11, Calculated 12 and User 13, where SharePoint has 12, 17
    /// and 20.
    /// </summary>
    public enum SPFieldType
    {
        Invalid, Integer, Text, Note, DateTime, Counter, Choice, Lookup, Boolean, Number, Currency, Computed, Calculated, User
    }

    public enum SPAddFieldOptions
    {
        /// <summary>
        /// Only Default exists here; SharePoint's options also cover adding the column to content
        /// types and to the default view.
        /// </summary>
        Default
    }

    public class SPField
    {
        XElement schema;
        readonly SPFieldCollection fields;

        public SPField(SPFieldCollection fields, string fieldName)
        {
            this.fields = fields;
            schema = new XElement(fields.SchemaOf(fieldName));
        }

        public SPField(SPFieldCollection fields, string typeName, string displayName)
        {
            this.fields = fields;
            schema = new XElement("Field", new XAttribute("Type", typeName), new XAttribute("DisplayName", displayName));
        }

        internal XElement Schema
        {
            get { return schema; }
        }

        public string SchemaXml
        {
            get { return schema.ToString(SaveOptions.DisableFormatting); }
            set { schema = XElement.Parse(value); }
        }

        public Guid Id
        {
            get { return schema.Attribute("ID") == null ? Guid.Empty : new Guid((string)schema.Attribute("ID")); }
        }

        public string InternalName
        {
            get { return (string)schema.Attribute("Name"); }
        }

        public string Title
        {
            get { return (string)schema.Attribute("DisplayName"); }
            set { schema.SetAttributeValue("DisplayName", value); }
        }

        public string TypeAsString
        {
            get { return (string)schema.Attribute("Type"); }
        }

        /// <summary>
        /// The built-in type, or for a custom type the built-in type it derives from.
        /// </summary>
        public SPFieldType Type
        {
            get
            {
                string type = TypeAsString;
                XElement definition;
                if (SPFarm.Local.FieldTypes.TryGetValue(type, out definition))
                {
                    type = FieldTypeValue(definition, "ParentType");
                }
                if (type == "LookupMulti")
                {
                    type = "Lookup";
                }
                SPFieldType result;
                return Enum.TryParse(type, out result) ? result : SPFieldType.Invalid;
            }
        }

        public bool Hidden
        {
            get { return GetBool("Hidden"); }
        }

        public bool ReadOnlyField
        {
            get { return GetBool("ReadOnly"); }
        }

        public bool Indexed
        {
            get { return GetBool("Indexed"); }
            set { SetBool("Indexed", value); }
        }

        /// <summary>
        /// The value a new item starts with.
        /// </summary>
        public string DefaultValue
        {
            get { return (string)schema.Element("Default"); }
            set { schema.SetElementValue("Default", string.IsNullOrEmpty(value) ? null : value); }
        }

        public string ValidationFormula
        {
            get { return (string)schema.Element("Validation"); }
        }

        public string ValidationMessage
        {
            get { return (string)schema.Elements("Validation").Attributes("Message").FirstOrDefault(); }
        }

        public bool Required
        {
            get { return GetBool("Required"); }
            set { SetBool("Required", value); }
        }

        public SPList ParentList
        {
            get { return fields.List; }
        }

        public object GetCustomProperty(string propertyName)
        {
            XElement property = CustomProperties(false).Elements("Property").FirstOrDefault(p => (string)p.Element("Name") == propertyName);
            return property == null ? null : (string)property.Element("Value");
        }

        /// <summary>
        /// Every value is stored as invariant text, and GetCustomProperty returns that text. A
        /// number or bool set here therefore reads back as a string, whereas SharePoint returns the
        /// property with its type.
        /// </summary>
        public void SetCustomProperty(string propertyName, object propertyValue)
        {
            XElement properties = CustomProperties(true);
            properties.Elements("Property").Where(p => (string)p.Element("Name") == propertyName).Remove();
            properties.Add(new XElement("Property", new XElement("Name", propertyName), new XElement("Value", Convert.ToString(propertyValue, System.Globalization.CultureInfo.InvariantCulture))));
        }

        /// <summary>
        /// The control of the item forms; a text box here, the types with their own control
        /// override it.
        /// </summary>
        public virtual BaseFieldControl FieldRenderingControl
        {
            // Every class that does not override this property gets a text box here, including
            // SPFieldNumber, dates and choices; SharePoint gives each built-in type its own
            // control, such as a NumberField for numbers.
            get
            {
                TextField control = new TextField();
                control.FieldName = InternalName;
                return control;
            }
        }

        /// <summary>
        /// The typed value of a stored text: the text itself for the plain types.
        /// </summary>
        public virtual object GetFieldValue(string value)
        {
            return value;
        }

        public virtual void OnAdded(SPAddFieldOptions op)
        {
        }

        /// <summary>
        /// Stores this object's schema as the column's definition.
        /// </summary>
        public virtual void Update()
        {
            fields.Store(schema);
        }

        internal bool GetBool(string attribute)
        {
            return string.Equals((string)schema.Attribute(attribute), "TRUE", StringComparison.OrdinalIgnoreCase);
        }

        internal void SetBool(string attribute, bool value)
        {
            schema.SetAttributeValue(attribute, value ? "TRUE" : "FALSE");
        }

        XElement CustomProperties(bool create)
        {
            XElement properties = schema.Elements("Customization").Elements("ArrayOfProperty").FirstOrDefault();
            if (properties == null)
            {
                properties = new XElement("ArrayOfProperty");
                if (create)
                {
                    schema.Add(new XElement("Customization", properties));
                }
            }
            return properties;
        }

        internal static string FieldTypeValue(XElement definition, string name)
        {
            return definition.Elements("Field").Where(f => (string)f.Attribute("Name") == name).Select(f => f.Value).FirstOrDefault();
        }
    }

    public class SPFieldNumber : SPField
    {
        public SPFieldNumber(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public bool ShowAsPercentage
        {
            get { return GetBool("Percentage"); }
        }
    }

    public class SPFieldLookup : SPField
    {
        public SPFieldLookup(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public SPFieldLookup(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        /// <summary>
        /// The id of the list that the column looks up, as a string.
        /// </summary>
        public string LookupList
        {
            get { return (string)Schema.Attribute("List"); }
            // This setter accepts a new list at any time, whereas SharePoint refuses to change the
            // looked-up list of a column once it has been set.
            set { Schema.SetAttributeValue("List", value); }
        }

        public Guid LookupWebId
        {
            get { return Schema.Attribute("WebId") != null ? new Guid((string)Schema.Attribute("WebId")) : ParentList == null ? Guid.Empty : ParentList.ParentWeb.ID; }
            set { Schema.SetAttributeValue("WebId", value); }
        }

        /// <summary>
        /// The internal name of the looked-up list's column that is shown.
        /// </summary>
        public string LookupField
        {
            get { return (string)Schema.Attribute("ShowField") ?? "Title"; }
            set { Schema.SetAttributeValue("ShowField", value); }
        }

        public virtual bool AllowMultipleValues
        {
            get { return GetBool("Mult"); }
            set { SetBool("Mult", value); }
        }

        public bool UnlimitedLengthInDocumentLibrary
        {
            get { return GetBool("UnlimitedLengthInDocumentLibrary"); }
            set { SetBool("UnlimitedLengthInDocumentLibrary", value); }
        }

        public SPRelationshipDeleteBehavior RelationshipDeleteBehavior
        {
            get { return Schema.Attribute("RelationshipDeleteBehavior") == null ? SPRelationshipDeleteBehavior.None : (SPRelationshipDeleteBehavior)Enum.Parse(typeof(SPRelationshipDeleteBehavior), (string)Schema.Attribute("RelationshipDeleteBehavior")); }
            set { Schema.SetAttributeValue("RelationshipDeleteBehavior", value); }
        }

        public bool IsRelationship
        {
            get { return GetBool("IsRelationship"); }
            set { SetBool("IsRelationship", value); }
        }

        public bool CountRelated
        {
            get { return GetBool("CountRelated"); }
        }

        /// <summary>
        /// A dependent lookup shows another column of the items that its primary lookup holds.
        /// </summary>
        public bool IsDependentLookup
        {
            get { return Schema.Attribute("FieldRef") != null; }
        }

        public string PrimaryFieldId
        {
            get { return (string)Schema.Attribute("FieldRef"); }
        }

        public override BaseFieldControl FieldRenderingControl
        {
            get
            {
                LookupField control = new LookupField();
                control.FieldName = InternalName;
                return control;
            }
        }

        public override object GetFieldValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            return AllowMultipleValues ? (object)new SPFieldLookupValueCollection(value) : new SPFieldLookupValue(value);
        }
    }

    /// <summary>
    /// A lookup value, written "id;#text".
    /// </summary>
    public class SPFieldLookupValue
    {
        public SPFieldLookupValue()
        {
        }

        public SPFieldLookupValue(int lookupId, string lookupValue)
        {
            LookupId = lookupId;
            LookupValue = lookupValue;
        }

        public SPFieldLookupValue(string fieldValue)
        {
            string[] parts = fieldValue.Split(new string[] { ";#" }, 2, StringSplitOptions.None);
            LookupId = int.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
            LookupValue = parts.Length > 1 ? parts[1] : "";
        }

        public int LookupId { get; set; }

        public string LookupValue { get; set; }

        public override string ToString()
        {
            return LookupId + ";#" + LookupValue;
        }
    }

    public class SPFieldLookupValueCollection : List<SPFieldLookupValue>
    {
        public SPFieldLookupValueCollection()
        {
        }

        /// <summary>
        /// Reads "id;#text;#id;#text".
        /// </summary>
        public SPFieldLookupValueCollection(string fieldValue)
        {
            string[] parts = fieldValue.Split(new string[] { ";#" }, StringSplitOptions.None);
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                Add(new SPFieldLookupValue(parts[i] + ";#" + parts[i + 1]));
            }
        }

        public override string ToString()
        {
            return string.Join(";#", this.Select(v => v.ToString()).ToArray());
        }
    }

    /// <summary>
    /// A value of several choices, written ";#a;#b;#".
    /// </summary>
    public class SPFieldMultiChoiceValue
    {
        readonly string[] choices;

        public SPFieldMultiChoiceValue(string fieldValue)
        {
            // The value is split as it stands, so ";#a;#b;#" gives the four parts "", "a", "b" and
            // "", and Count is 4; SharePoint drops the empty ends and counts 2.
            choices = fieldValue.Split(new string[] { ";#" }, StringSplitOptions.None);
        }

        public int Count
        {
            get { return choices.Length; }
        }

        public string this[int index]
        {
            get { return choices[index]; }
        }
    }

    public enum SPRelationshipDeleteBehavior
    {
        None, Cascade, Restrict
    }

    public static class SPFieldIndexCollection
    {
        /// <summary>
        /// The most columns of a list that can be indexed.
        /// </summary>
        public const int Capacity = 20;
    }

    public class SPUser
    {
        internal SPUser(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string LoginName { get; internal set; }

        public bool IsSiteAdmin { get; internal set; }

        public bool IsDomainGroup { get; internal set; }
    }

    public class SPUserCollection : List<SPUser>
    {
    }

    /// <summary>
    /// A person value, "id;#name"; the stand-in's user is the one that the value names.
    /// </summary>
    public class SPFieldUserValue : SPFieldLookupValue
    {
        /// <summary>
        /// The web is ignored here.
        /// </summary>
        public SPFieldUserValue(SPWeb web, string fieldValue)
            : base(fieldValue)
        {
        }

        public SPUser User
        {
            // A new SPUser is made from the value's text alone, so its login name is null and it
            // is never a site admin. SharePoint instead reads the user of that id from the web.
            get { return new SPUser(LookupValue); }
        }
    }

    /// <summary>
    /// The columns of a list, kept as schema XML.
    /// </summary>
    public class SPFieldCollection : IEnumerable
    {
        readonly List<XElement> schemas = new List<XElement>();
        readonly SPList list;

        internal SPFieldCollection()
        {
        }

        internal SPFieldCollection(SPList list)
        {
            this.list = list;
        }

        public SPList List
        {
            get { return list; }
        }

        /// <summary>
        /// The column of that display name or internal name.
        /// </summary>
        public SPField this[string displayName]
        {
            get { return GetField(displayName); }
        }

        public SPField this[Guid id]
        {
            get
            {
                XElement schema = schemas.FirstOrDefault(s => new Guid((string)s.Attribute("ID")) == id);
                if (schema == null)
                {
                    throw new ArgumentException("No column has the id " + id);
                }
                return Create(schema);
            }
        }

        public SPField GetField(string strName)
        {
            XElement schema = Find(strName, true);
            if (schema == null)
            {
                throw new ArgumentException("No column is named " + strName);
            }
            return Create(schema);
        }

        public SPField GetFieldByInternalName(string strName)
        {
            XElement schema = Find(strName, false);
            if (schema == null)
            {
                throw new ArgumentException("No column has the internal name " + strName);
            }
            return Create(schema);
        }

        public bool ContainsField(string strName)
        {
            return Find(strName, true) != null;
        }

        /// <summary>
        /// Adds a standard lookup column to a list of the same web.
        /// </summary>
        public string AddLookup(string displayName, Guid lookupListId, bool bRequired)
        {
            SPFieldLookup field = (SPFieldLookup)CreateNewField("Lookup", displayName);
            field.LookupList = lookupListId.ToString("B");
            field.LookupWebId = list.ParentWeb.ID;
            field.Required = bRequired;
            return Add(field);
        }

        /// <summary>
        /// Adds a read-only lookup that shows another column of the items that a lookup holds.
        /// </summary>
        public string AddDependentLookup(string displayName, Guid primaryLookupFieldId)
        {
            SPFieldLookup primary = (SPFieldLookup)this[primaryLookupFieldId];
            SPFieldLookup field = (SPFieldLookup)CreateNewField(primary.AllowMultipleValues ? "LookupMulti" : "Lookup", displayName);
            field.LookupList = primary.LookupList;
            field.LookupWebId = primary.LookupWebId;
            field.AllowMultipleValues = primary.AllowMultipleValues;
            field.Schema.SetAttributeValue("FieldRef", primaryLookupFieldId.ToString("B"));
            field.SetBool("ReadOnly", true);
            return Add(field);
        }

        public void Delete(string strName)
        {
            // Any column is removed here, built-in ones included, whereas SharePoint refuses to
            // delete a column that does not allow deletion.
            schemas.Remove(SchemaOf(strName));
        }

        /// <summary>
        /// A new column object of a type, not yet in the list.
        /// </summary>
        public SPField CreateNewField(string typeName, string displayName)
        {
            return (SPField)Activator.CreateInstance(ClassOf(typeName), this, typeName, displayName);
        }

        /// <summary>
        /// Adds a column made by CreateNewField: names it from its title and stores its schema.
        /// </summary>
        public string Add(SPField field)
        {
            string name = XmlConvert.EncodeLocalName(field.Title);
            string unique = name;
            for (int i = 0; Find(unique, false) != null; i++)
            {
                unique = name + i;
            }
            field.Schema.SetAttributeValue("Name", unique);
            field.Schema.SetAttributeValue("StaticName", unique);
            field.Schema.SetAttributeValue("ID", Guid.NewGuid().ToString("B"));
            schemas.Add(new XElement(field.Schema));
            field.OnAdded(SPAddFieldOptions.Default);
            return unique;
        }

        public IEnumerator GetEnumerator()
        {
            return schemas.ToList().Select(s => Create(s)).GetEnumerator();
        }

        internal void AddBuiltIn(string name, string type, Guid id, string attributes)
        {
            schemas.Add(XElement.Parse(string.Format("<Field Type='{0}' Name='{1}' StaticName='{1}' DisplayName='{1}' ID='{2}' {3}/>", type, name, id.ToString("B"), attributes)));
        }

        internal XElement SchemaOf(string internalName)
        {
            XElement schema = Find(internalName, false);
            if (schema == null)
            {
                throw new ArgumentException("No column has the internal name " + internalName);
            }
            return schema;
        }

        internal void Store(XElement schema)
        {
            int index = schemas.FindIndex(s => (string)s.Attribute("Name") == (string)schema.Attribute("Name"));
            if (index < 0)
            {
                throw new InvalidOperationException("A column must be added before it is updated.");
            }
            schemas[index] = new XElement(schema);
        }

        XElement Find(string name, bool orTitle)
        {
            return schemas.FirstOrDefault(s => (string)s.Attribute("Name") == name)
                ?? (orTitle ? schemas.FirstOrDefault(s => (string)s.Attribute("DisplayName") == name) : null);
        }

        SPField Create(XElement schema)
        {
            return (SPField)Activator.CreateInstance(ClassOf((string)schema.Attribute("Type")), this, (string)schema.Attribute("Name"));
        }

        static Type ClassOf(string typeName)
        {
            XElement definition;
            if (SPFarm.Local.FieldTypes.TryGetValue(typeName, out definition))
            {
                return System.Type.GetType(SPField.FieldTypeValue(definition, "FieldTypeClass"), true);
            }
            // Built-in types other than lookups and numbers all get plain SPField here, whereas
            // SharePoint gives them their own classes, such as SPFieldUser for User and
            // SPFieldChoice for Choice.
            switch (typeName)
            {
                case "Lookup":
                case "LookupMulti":
                    return typeof(SPFieldLookup);
                case "Number":
                    return typeof(SPFieldNumber);
                default:
                    return typeof(SPField);
            }
        }
    }
}
