using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.SharePoint;

namespace Jaldevex.ParentSelectorCommon
{
    /// <summary>
    /// Reads and writes a column's settings in its schema: custom properties, or attributes for
    /// the properties registered as such.
    /// </summary>
    public class CommonFieldHelper
    {
        private readonly SPField _field;
        private readonly Dictionary<string, bool> _isAttribute = new Dictionary<string, bool>();
        private readonly Dictionary<string, object> _newFieldValues = new Dictionary<string, object>();

        public CommonFieldHelper(SPField field)
        {
            _field = field;
        }

        public void RegisterFieldProperty(string name, bool isAttribute, object defaultValue)
        {
            _isAttribute[name] = isAttribute;
        }

        /// <summary>
        /// The stored value typed like the default, or the default when nothing is stored.
        /// </summary>
        public object GetPropertyValue(string name, object defaultValue)
        {
            object value;
            if (_newFieldValues.TryGetValue(name, out value))
            {
                return value;
            }
            string stored = IsAttribute(name) ? (string)XElement.Parse(_field.SchemaXml).Attribute(name) : _field.GetCustomProperty(name) as string;
            if (stored == null || defaultValue == null)
            {
                return stored ?? defaultValue;
            }
            Type type = defaultValue.GetType();
            if (type.IsEnum)
            {
                return Enum.Parse(type, stored);
            }
            return Convert.ChangeType(stored, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Stores a value; a new field keeps it until the field is added.
        /// </summary>
        public void SetPropertyValue(string name, object value, bool isNewField)
        {
            if (isNewField)
            {
                _newFieldValues[name] = value;
                return;
            }
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (IsAttribute(name))
            {
                SetFieldAttributeValue(name, text);
            }
            else
            {
                _field.SetCustomProperty(name, text);
            }
        }

        public void SetFieldAttributeValue(string name, string value)
        {
            XElement schema = XElement.Parse(_field.SchemaXml);
            schema.SetAttributeValue(name, value);
            _field.SchemaXml = schema.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Sets the column's validation formula and the message shown when an item fails it.
        /// </summary>
        public void SetFieldValidationValue(string formula, string message)
        {
            XElement schema = XElement.Parse(_field.SchemaXml);
            schema.SetElementValue("Validation", string.IsNullOrEmpty(formula) ? null : formula);
            if (schema.Element("Validation") != null)
            {
                schema.Element("Validation").SetAttributeValue("Message", message);
            }
            _field.SchemaXml = schema.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Stores the values kept for a new field; true when there were any.
        /// </summary>
        internal bool StoreNewFieldValues()
        {
            Dictionary<string, object> values = new Dictionary<string, object>(_newFieldValues);
            _newFieldValues.Clear();
            foreach (KeyValuePair<string, object> value in values)
            {
                SetPropertyValue(value.Key, value.Value, false);
            }
            return values.Count > 0;
        }

        private bool IsAttribute(string name)
        {
            bool isAttribute;
            return _isAttribute.TryGetValue(name, out isAttribute) && isAttribute;
        }
    }
}
