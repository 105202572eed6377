using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Serialization;

namespace Zennetia.SyraLor.Addresses
{
    /// <summary>
    /// One layout of an address: the raw layout text, the layout of the one-line forms (one
    /// segment per comma) and the layout of the multi-line forms (one list of segments a line).
    /// Segments hold {n} placeholders for the formatter's fields.
    /// </summary>
    [Unobfuscated]
    internal class AddressFormat
    {
        internal string RawFormat;
        internal List<string> LongLineFormat = new List<string>();
        internal List<List<string>> MultiLineFormat = new List<List<string>>();
    }

    /// <summary>
    /// The layouts, one per format type, shared by a group of countries and cultures.
    /// </summary>
    [Unobfuscated]
    [JSONSerializable]
    internal class AddressFormatGroup : FormattingGroup
    {
        Dictionary<AddressFormatType, AddressFormat> _formats;

        public AddressFormatGroup(string name, Dictionary<AddressFormatType, AddressFormat> formats)
            : base(name)
        {
            _formats = formats;
        }

        public AddressFormat this[AddressFormatType type]
        {
            get
            {
                // Throws when the group has no layout of this type.
                return _formats[type];
            }
            set
            {
                _formats[type] = value;
            }
        }

        [Serialize]
        internal Dictionary<string, string> Formats
        {
            get
            {
                var dict = new Dictionary<string, string>();
                foreach (var key in _formats.Keys)
                {
                    dict[Enum.GetName(typeof(AddressFormatType), key)] = _formats[key].RawFormat;
                }
                return dict;
            }
        }
    }

    /// <summary>
    /// Which address field a formatter's {n} placeholder stands for.
    /// </summary>
    internal class AddressFieldMapping
    {
        internal AddressFieldMapping(AddressField addressField, string fieldName, int formatIndex)
        {
            AddressField = addressField;
            FieldName = fieldName;
            FormatIndex = formatIndex;
        }

        internal AddressField AddressField { get; private set; }
        internal string FieldName { get; private set; }
        internal int FormatIndex { get; private set; }
    }
}
