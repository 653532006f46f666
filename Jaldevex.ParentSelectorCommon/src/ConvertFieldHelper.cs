/*
 * Decides which list columns a column converter can offer and switches a lookup column between the
 * standard Lookup and LookupMulti types and two type names that a subclass supplies.
 * ConvertFieldHelper keeps the column and list it was given, leaves the texts and both conversions
 * to subclasses, and filters candidate columns with CanFieldBeConvertedToJaldevexColumn.
 * CommonLookupConvertFieldHelper picks each text by whether Field is null and does both
 * conversions through ChangeFieldType. ChangeFieldType rewrites only the Type attribute of the
 * column's schema XML, so every other setting of the column is kept.
 */
using System;
using System.Xml.Linq;
using Microsoft.SharePoint;

namespace Jaldevex.ParentSelectorCommon
{
    /// <summary>
    /// What the field converter needs: the column to convert back (none on a new column), the
    /// list, the texts, which columns can be converted, and the two conversions.
    /// </summary>
    public abstract class ConvertFieldHelper
    {
        protected ConvertFieldHelper(SPField field, SPList list)
        {
            Field = field;
            List = list;
        }

        public SPField Field { get; private set; }

        public SPList List { get; private set; }

        protected internal abstract string Convert_ListColumns_SelectColumn { get; }

        protected internal abstract string Convert_ButtonText { get; }

        protected internal abstract string Convert_ConfirmMessage { get; }

        /// <summary>
        /// A column of the list that is a standard lookup, and neither dependent, hidden nor
        /// read-only.
        /// </summary>
        protected internal virtual bool CanFieldBeConvertedToJaldevexColumn(SPField field)
        {
            // The `as` cast gives null for any column that is not a lookup, so such a column
            // returns false instead of throwing. The type-name test then turns away any column
            // whose type is neither "Lookup" nor "LookupMulti", even when its class derives from
            // SPFieldLookup.
            SPFieldLookup lookup = field as SPFieldLookup;
            return lookup != null && !lookup.IsDependentLookup && !lookup.Hidden && !lookup.ReadOnlyField
                && (lookup.TypeAsString == "Lookup" || lookup.TypeAsString == "LookupMulti");
        }

        protected internal abstract void ConvertToJaldevexColumn(SPField field);

        protected internal abstract void ConvertToCustomColumn(SPField field);

        /// <summary>
        /// Gives the column another type in its schema; its items' values stay.
        /// </summary>
        protected static void ChangeFieldType(SPField field, string typeName)
        {
            // The schema is parsed, changed and written back as a whole, so the list reference,
            // the shown column and the Mult flag reach the new type unchanged. DisableFormatting
            // writes the XML on one line, without added indentation.
            XElement schema = XElement.Parse(field.SchemaXml);
            schema.SetAttributeValue("Type", typeName);
            field.SchemaXml = schema.ToString(SaveOptions.DisableFormatting);
            field.Update();
        }
    }

    /// <summary>
    /// Converts a standard lookup into a lookup column of this type, and back.
    /// </summary>
    public abstract class CommonLookupConvertFieldHelper : ConvertFieldHelper
    {
        /// <summary>
        /// The column is stored as an SPField in the base class. Both conversions below cast the
        /// column they are given, not Field, to SPFieldLookup, so a column whose object is not a
        /// lookup throws InvalidCastException there.
        /// </summary>
        protected CommonLookupConvertFieldHelper(CommonLookupField field, SPList list)
            : base(field, list)
        {
        }

        protected abstract string ConvertFrom_ButtonText { get; }
        protected abstract string ConvertFrom_ConfirmMessage { get; }
        protected abstract string ConvertFrom_FormControlTitle { get; }
        protected abstract string ConvertFrom_FormSectionDescription { get; }
        protected abstract string ConvertFrom_FormSectionTitle { get; }
        protected abstract string ConvertTo_ButtonText { get; }
        protected abstract string ConvertTo_ConfirmMessage { get; }
        protected abstract string ConvertTo_FormControlTitle { get; }
        protected abstract string ConvertTo_FormSectionDescription { get; }
        protected abstract string ConvertTo_FormSectionTitle { get; }
        /// <summary>
        /// These two names are the target types of ConvertToJaldevexColumn: one for single-valued
        /// columns and one for multi-valued columns.
        /// </summary>
        protected abstract string LookupFieldTypeName { get; }
        protected abstract string LookupMultiFieldTypeName { get; }

        /// <summary>
        /// This text and the four below follow one rule: a null Field gives the ConvertFrom text
        /// and a set Field gives the ConvertTo text.
        /// </summary>
        protected internal override string Convert_ButtonText
        {
            get { return Field == null ? ConvertFrom_ButtonText : ConvertTo_ButtonText; }
        }

        protected internal override string Convert_ConfirmMessage
        {
            get { return Field == null ? ConvertFrom_ConfirmMessage : ConvertTo_ConfirmMessage; }
        }

        internal string Convert_FormControlTitle
        {
            get { return Field == null ? ConvertFrom_FormControlTitle : ConvertTo_FormControlTitle; }
        }

        internal string Convert_FormSectionDescription
        {
            get { return Field == null ? ConvertFrom_FormSectionDescription : ConvertTo_FormSectionDescription; }
        }

        internal string Convert_FormSectionTitle
        {
            get { return Field == null ? ConvertFrom_FormSectionTitle : ConvertTo_FormSectionTitle; }
        }

        protected internal override void ConvertToJaldevexColumn(SPField field)
        {
            // The target is chosen by AllowMultipleValues. For example, a column of type
            // "LookupMulti" that allows several values gets LookupMultiFieldTypeName, and a
            // single-valued "Lookup" column gets LookupFieldTypeName.
            ChangeFieldType(field, ((SPFieldLookup)field).AllowMultipleValues ? LookupMultiFieldTypeName : LookupFieldTypeName);
        }

        protected internal override void ConvertToCustomColumn(SPField field)
        {
            // The way back is also chosen by AllowMultipleValues and not by the current type name.
            // A multi-valued column therefore returns to "LookupMulti", whatever custom name it
            // had.
            ChangeFieldType(field, ((SPFieldLookup)field).AllowMultipleValues ? "LookupMulti" : "Lookup");
        }
    }
}
