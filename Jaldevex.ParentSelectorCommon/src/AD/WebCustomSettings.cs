using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;

namespace Jaldevex.ParentSelectorCommon.AD
{
    /// <summary>
    /// Base class for web custome features 
    /// </summary>
    public abstract class WebCustomSettings
    {
        private Dictionary<string, string> _values;
        private SPWeb _web;

        /// <summary>
        /// Defines default values for webapp features.
        /// </summary>
        protected abstract Dictionary<string, string> DefaultValues { get; }
        
        /// <summary>
        /// Property keys in AllWeb.AllProperties to use
        /// </summary>
        protected abstract string KEY { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebCustomSettings"/> class.
        /// </summary>
        public WebCustomSettings()
        {
            // Outside a SharePoint request context Web stays null until LoadData supplies one.
            if (null != SPContext.Current)
            {
                _web = SPContext.Current.Web;
            }
        }

        private void EnsureDictionary()
        {
            if (null == _values)
            {
                _values = new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Gets bool property value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// Property value as bool.
        /// </returns>
        protected bool GetBoolPropertyValue(string key)
        {
            string value = GetPropertyValue(key);

            // Only the exact string "1" reads as true; anything else, including "true", is false.
            return (!string.IsNullOrEmpty(value) && (value == "1"));
        }

        /// <summary>
        /// Gets integer property value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// Property value as integer
        /// </returns>
        protected int GetIntPropertyValue(string key)
        {
            // Values that do not convert to an integer read as 0.
            return ConvertUtility.ConvertStringToInteger(this.GetPropertyValue(key), 0);
        }

        /// <summary>
        /// Gets property value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// Property value
        /// </returns>
        protected string GetPropertyValue(string key)
        {
            string value = "";
            this.EnsureDictionary();

            if (_values.ContainsKey(key))
            {
                value = _values[key];
            }
            // An empty stored value falls back to the default, so an empty string can never be
            // kept as a setting. A key absent from DefaultValues throws KeyNotFoundException.
            if (string.IsNullOrEmpty(value))
            {
                value = this.DefaultValues[key];
            }

            return value;
        }

        /// <summary>
        /// String representative.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// String representative.
        /// </returns>
        /// <exception cref="NotSupportedException">
        /// Occurs instead of invalidcast exception.
        /// </exception>
        protected string GetValueStringRepresentative(object value)
        {
            if (null == value)
            {
                return null;
            }

            if (value is bool)
            {
                return ((bool)value) ? "1" : "0";
            }

            // Only null, bool and int are accepted; any other type throws NotSupportedException.
            if (!(value is int))
            {
                throw new NotSupportedException();
            }

            return ConvertUtility.ConvertIntegerToString((int)value);
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        /// <param name="web">
        /// The web.
        /// </param>
        protected internal virtual void LoadData(SPWeb web)
        {
            EnsureDictionary();

            _web = web;

            // Only keys listed in DefaultValues are read, each from the web property named KEY
            // plus the key; empty saved values are skipped and so fall back to the defaults.
            foreach (var pair in DefaultValues)
            {
                string key = pair.Key;

                string savedString = web.Properties[KEY + key] ?? "";
                if (!string.IsNullOrEmpty(savedString))
                {
                    SetPropertyValue(key, savedString);
                }
            }
        }

        /// <summary>
        /// Saves the data into web.
        /// </summary>
        /// <param name="web">
        /// The web.
        /// </param>
        protected internal virtual void SaveData(SPWeb web)
        {
            if (null != _values)
            {
                foreach (var pair in DefaultValues)
                {
                    string key = pair.Key;
                    string defaultValue = pair.Value;

                    string stringToSave = GetPropertyValue(key);
                    // A value equal to its default is stored as null, so only non-default settings
                    // are written to the web properties.
                    web.Properties[KEY + key] = (((!string.IsNullOrEmpty(stringToSave)) && (stringToSave != defaultValue)) ? stringToSave : null);
                }
            }
        }

        /// <summary>
        /// Sets bool propetry value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        protected void SetBoolPropertyValue(string key, bool value)
        {
            string stringValue = GetValueStringRepresentative(value);
            SetPropertyValue(key, stringValue);
        }

        /// <summary>
        /// Sets integer property value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        protected void SetIntPropertyValue(string key, int value)
        {
            string stringValue = ConvertUtility.ConvertIntegerToString(value);
            SetPropertyValue(key, stringValue);
        }

        /// <summary>
        /// Sets property value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        protected void SetPropertyValue(string key, string value)
        {
            this.EnsureDictionary();

            if (_values.ContainsKey(key))
            {
                _values[key] = value;
            }
            else
            {
                _values.Add(key, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance holds no values.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance holds no values; otherwise, <c>false</c>.
        /// </value>
        public bool IsDefault
        {
            get
            {
                // True when nothing has been loaded or set; note that LoadData alone creates the
                // dictionary, so true also means no saved non-empty values were found.
                return (null != _values) ? 0 == _values.Count : true;
            }
        }

        /// <summary>
        /// Gets a reference to Web instance.
        /// </summary>
        /// <value>
        /// The web.
        /// </value>
        protected SPWeb Web
        {
            get
            {
                return _web;
            }

            private set
            {
                _web = value;
            }
        }
    }
}
