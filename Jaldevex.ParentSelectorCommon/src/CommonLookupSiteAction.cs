/*
 * Plugs a CommonLookupField-specific database implementation into ColumnSiteAction through the
 * CreateDataBaseImpl factory; the implementation maps each field to a lookup type name and to its
 * read-only and hidden flags.
 */
using Microsoft.SharePoint;
using Jaldevex.ParentSelectorCommon.Common;

namespace Jaldevex.ParentSelectorCommon
{
    public class CommonLookupSiteAction : ColumnSiteAction
    {
        public class CommonLookupDatabaseImpl : ColumnDatabaseImpl
        {
            protected override string GetFieldTypeInDatabase(SPField field)
            {
                CommonLookupField commonLookupField = (CommonLookupField)field;
                // The cast assumes a CommonLookupField; a multi-value field maps to LookupMulti
                // and any other to Lookup.
                return (!commonLookupField.AllowMultipleValues) ? "Lookup" : "LookupMulti";
            }

            protected override bool IsHiddenInDatabase(SPField field)
            {
                return false;
            }

            protected override bool IsReadOnlyInDatabase(SPField field)
            {
                // Read-only only when the field's DatabaseMode is ReadOnly.
                return ((CommonLookupField)field).DatabaseMode == DatabaseMode.ReadOnly;
            }

            protected internal override bool IsTargetJaldevexColumn(SPField field)
            {
                return field is CommonLookupField;
            }
        }

        protected override ColumnDatabaseImpl CreateDataBaseImpl()
        {
            return new CommonLookupDatabaseImpl();
        }
    }
}
