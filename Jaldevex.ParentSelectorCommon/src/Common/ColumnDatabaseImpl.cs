using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint;

namespace Jaldevex.ParentSelectorCommon.Common
{
    /// <summary>
    /// Compatibility mode: switches the add-on columns of a web's lists to their database form,
    /// a standard type that other tools read, and back. A switched column keeps its own type,
    /// hidden and read-only flags in its schema; its settings and its items' values stay as they
    /// are.
    /// </summary>
    public abstract class ColumnDatabaseImpl
    {
        private const string OwnType = "JaldevexType";
        private const string OwnHidden = "JaldevexHidden";
        private const string OwnReadOnly = "JaldevexReadOnly";

        protected abstract string GetFieldTypeInDatabase(SPField field);

        protected abstract bool IsHiddenInDatabase(SPField field);

        protected abstract bool IsReadOnlyInDatabase(SPField field);

        protected internal abstract bool IsTargetJaldevexColumn(SPField field);

        /// <summary>
        /// Whether a column of the web's lists is in its database form.
        /// </summary>
        public bool IsCompatibilityMode(SPWeb web)
        {
            return Fields(web).Any(f => Schema(f).Attribute(OwnType) != null);
        }

        /// <summary>
        /// Switches each add-on column of the web's lists to its database form.
        /// </summary>
        public void SwitchToDatabase(SPWeb web)
        {
            foreach (SPField field in Fields(web).Where(f => IsTargetJaldevexColumn(f)))
            {
                XElement schema = Schema(field);
                schema.SetAttributeValue(OwnType, field.TypeAsString);
                schema.SetAttributeValue(OwnHidden, (string)schema.Attribute("Hidden"));
                schema.SetAttributeValue(OwnReadOnly, (string)schema.Attribute("ReadOnly"));
                schema.SetAttributeValue("Type", GetFieldTypeInDatabase(field));
                schema.SetAttributeValue("Hidden", IsHiddenInDatabase(field) ? "TRUE" : "FALSE");
                schema.SetAttributeValue("ReadOnly", IsReadOnlyInDatabase(field) ? "TRUE" : "FALSE");
                Store(field, schema);
            }
        }

        /// <summary>
        /// Gives each column in its database form back its own type and flags.
        /// </summary>
        public void SwitchFromDatabase(SPWeb web)
        {
            foreach (SPField field in Fields(web).Where(f => Schema(f).Attribute(OwnType) != null))
            {
                XElement schema = Schema(field);
                schema.SetAttributeValue("Type", (string)schema.Attribute(OwnType));
                schema.SetAttributeValue("Hidden", (string)schema.Attribute(OwnHidden));
                schema.SetAttributeValue("ReadOnly", (string)schema.Attribute(OwnReadOnly));
                schema.SetAttributeValue(OwnType, null);
                schema.SetAttributeValue(OwnHidden, null);
                schema.SetAttributeValue(OwnReadOnly, null);
                Store(field, schema);
            }
        }

        private static IEnumerable<SPField> Fields(SPWeb web)
        {
            return web.Lists.Cast<SPList>().SelectMany(l => l.Fields.Cast<SPField>()).ToList();
        }

        private static XElement Schema(SPField field)
        {
            return XElement.Parse(field.SchemaXml);
        }

        private static void Store(SPField field, XElement schema)
        {
            field.SchemaXml = schema.ToString(SaveOptions.DisableFormatting);
            field.Update();
        }
    }
}
