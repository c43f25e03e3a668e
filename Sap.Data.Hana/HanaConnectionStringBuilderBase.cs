using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;

namespace Sap.Data.Hana
{
    /// <summary>
    /// Base of the connection string builders. A derived builder hands in its table of known
    /// options; keywords and their aliases are then stored under the option's own key, and the
    /// values are read back with the option's type, or its default when they are not set.
    /// </summary>
    public class HanaConnectionStringBuilderBase : DbConnectionStringBuilder
    {
        private Dictionary<string, ConnectionOptions> _connOptions = new Dictionary<string, ConnectionOptions>();

        internal void SetConnectionOptions(Dictionary<string, ConnectionOptions> options)
        {
            _connOptions = options;
        }

        /// <summary>
        /// Gets or sets the value of a keyword; an alias reaches the same entry as its keyword.
        /// </summary>
        public override object this[string keyword]
        {
            get { return GetPropertyValue(GetKeyword(keyword)); }
            set { base[GetKeyword(keyword)] = value; }
        }

        /// <summary>
        /// Returns the keyword an option is stored under for a keyword or one of its aliases,
        /// compared without case; an unknown keyword is returned as it is.
        /// </summary>
        public string GetKeyword(string keyword)
        {
            foreach (ConnectionOptions option in _connOptions.Values)
            {
                if (string.Equals(keyword, option.Key, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(keyword, option.Alias1, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(keyword, option.Alias2, StringComparison.OrdinalIgnoreCase))
                {
                    return option.Key;
                }
            }
            return keyword;
        }

        public override bool ContainsKey(string keyword)
        {
            return base.ContainsKey(GetKeyword(keyword));
        }

        public override bool Remove(string keyword)
        {
            return base.Remove(GetKeyword(keyword));
        }

        /// <summary>
        /// The value of an option converted to its type; the option's default when it is not set,
        /// and null for a keyword with neither a value nor an option.
        /// </summary>
        internal object GetPropertyValue(string key)
        {
            ConnectionOptions option;
            _connOptions.TryGetValue(key, out option);
            object value;
            if (!TryGetValue(key, out value))
            {
                if (option == null)
                {
                    return null;
                }
                value = option.DefaultValue;
            }
            return option == null ? value : ConvertValue(key, value, option.Type);
        }

        /// <summary> Convert the argument form string to the given type. </summary>
        internal virtual object ConvertValue(string key, object value, ConnectionOptionType type)
        {
            switch (type)
            {
                case ConnectionOptionType.Bool:
                    return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                case ConnectionOptionType.Int32:
                    return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case ConnectionOptionType.UInt16:
                    return Convert.ToUInt16(value, CultureInfo.InvariantCulture);
                case ConnectionOptionType.UInt32:
                    return Convert.ToUInt32(value, CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
