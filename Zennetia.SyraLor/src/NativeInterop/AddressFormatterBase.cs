/*
 * Formats address data as single-line strings or as lists of lines, using templates read from an
 * XML document. Loading builds one set of lookup maps per fallback version plus a default set,
 * copies every format group and unit-name group into each set, and then registers each country
 * under its code and name, taking a version-specific country element where a fallback supplies
 * one. Field names in the templates are rewritten to {n} placeholders, where n is the field's
 * position in FormatFields; formatting fills a value array in that same order and runs
 * string.Format over each template item. Lookup goes by culture code, shortened at hyphens, or by
 * country, with en-US as the last resort. Area fields that are empty or absent from a template are
 * filled from, or inserted next to, the next larger area.
 */
using System;
using System.Xml;
using System.Text;
using System.Web;
using System.Web.Caching;

using Zennetia.SyraLor;
using Zennetia.SyraLor.Util;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Addresses;
using System.Collections;
using System.Collections.Generic;


namespace NativeInterop
{
    /// <summary>
    /// Derived classes supply the field list, raw field values, label names, line output and the
    /// XML loading steps through the abstract members. The shared code here works only through
    /// FormatFields, FieldFormats and the per-version map sets.
    /// </summary>
    internal abstract class AddressFormatterBase : IAddressFormatter
    {
        #region Constants
        private const string MAX_VERSION = "9999.9999.9999.9999";
        /// <summary>
        /// Culture tried when the requested culture or country finds no format, and the last
        /// fallback for unit names.
        /// </summary>
        private const string DEFAULT_CULTURE_NAME = "en-US";
        #endregion

        #region Abstract Members
        /// <summary>
        /// Runs first inside Initialize, before FieldFormats is built from FormatFields.
        /// </summary>
        protected abstract void LoadDefinitions();

        public abstract IEnumerable<string> GetLines(IAddressData address, string cultureName);

        public abstract IEnumerable<string> GetLinesWithCountry(IAddressData address, string cultureName);

        public abstract IDictionary<string, string> GetLabelNames(string cultureName);

        protected abstract void LoadFormatGroups(XmlDocument xmldocument);

        protected abstract void LoadCountries(XmlDocument xmldocument);

        /// <summary>
        /// Receives the AddressField stored in the field's mapping, not the requested field, so a
        /// Region request arrives here as State.
        /// </summary>
        protected abstract string GetAddressValue(IAddressData addressData, AddressField fieldType);
        #endregion

        #region Private Fields
        /// <summary>
        /// Holds every version's map set, including DefaultFormats, sorted by ascending Version
        /// once ProcessFormatXml has run. VersionedFormats is a struct, so the list holds copies,
        /// but those copies share the same dictionaries because dictionaries are reference types.
        /// </summary>
        protected List<VersionedFormats> FormatVersions = new List<VersionedFormats>();
        /// <summary>
        /// The newest map set. Its version 9999.9999.9999.9999 sorts after any lower fallback
        /// version, and all culture and country lookups made while formatting read only this set.
        /// </summary>
        protected VersionedFormats DefaultFormats = new VersionedFormats(new Version(MAX_VERSION));
        /// <summary>
        /// Fallbacks ordered by ascending before-version, so LoadCountries takes the lowest
        /// fallback that still applies to a given version.
        /// </summary>
        private List<VersionFallback> m_fallbackList = new List<VersionFallback>();
        /// <summary>
        /// Maps each field to its placeholder index and to the field whose value is actually read;
        /// filled by InitFieldMap.
        /// </summary>
        protected Dictionary<AddressField, AddressFieldMapping> FieldFormats = new Dictionary<AddressField, AddressFieldMapping>();
        /// <summary>
        /// Field order defines placeholder numbering: the field at position i becomes {i} in parsed
        /// templates and fills slot i of the value array built by GetFormatParams.
        /// </summary>
        protected List<AddressField> FormatFields = new List<AddressField>();
        /// <summary>
        /// Area fields from smallest to largest. An empty area value is filled from the entries
        /// after it, and a missing area token is inserted before the next entry that the template
        /// shows.
        /// </summary>
        private static readonly AddressField[] s_XmlTagOrderedFields = new AddressField[] { AddressField.Suburb, AddressField.City, AddressField.County, AddressField.State, AddressField.Country };
        #endregion


        #region Properties
        /// <summary>
        /// These maps all belong to DefaultFormats; older version sets are reached only through
        /// GetFormatGroups and GetUnitNameGroups.
        /// </summary>
        internal Dictionary<string, AddressFormatGroup> FormatGroupsByCulture
        {
            get { return DefaultFormats.FormatGroupsByCulture; }
        }

        internal Dictionary<string, AddressFormatGroup> FormatGroupsByCountry
        {
            get { return DefaultFormats.FormatGroupsByCountry; }
        }

        #region Protected Implementation
        protected Dictionary<string, AddressFormatGroup> FormatGroups
        {
            get { return DefaultFormats.FormatGroups; }
        }

        protected Dictionary<string, UnitNameGroup> UnitNameGroupsByCulture
        {
            get { return DefaultFormats.UnitNameGroupsByCulture; }
        }

        protected Dictionary<string, UnitNameGroup> UnitNameGroupsByCountry
        {
            get { return DefaultFormats.UnitNameGroupsByCountry; }
        }

        protected Dictionary<string, UnitNameGroup> UnitNameGroups
        {
            get { return DefaultFormats.UnitNameGroups; }
        }
        #endregion

        #endregion

        #region Protected Implementation

        /// <summary>
        /// LoadDefinitions runs before InitFieldMap, so FormatFields must be complete when it
        /// returns. Template parsing and formatting both look fields up in FieldFormats and throw
        /// KeyNotFoundException for any field it lacks.
        /// </summary>
        protected void Initialize()
        {
            LoadDefinitions();
            InitFieldMap();
        }

        /// <summary>
        /// Example: FormatFields [Number, Street, City] gives Number {0}, Street {1} and City {2}.
        /// A field listed twice is written again at the later index, except State and Region, which
        /// keep their first index.
        /// </summary>
        private void InitFieldMap()
        {
            for (int fieldIndex = 0; fieldIndex < FormatFields.Count; fieldIndex++)
            {
                FieldFormats[FormatFields[fieldIndex]] = GetGenericAddressField(FormatFields[fieldIndex], fieldIndex);
            }
        }

        /// <summary>
        /// State and Region both end up with a mapping whose AddressField and FieldName are State,
        /// so a Region placeholder is filled with the address's State value. The lookup key equals
        /// the incoming field, so the existing-entry check matters only when that same field is
        /// already mapped.
        /// </summary>
        private AddressFieldMapping GetGenericAddressField(AddressField fieldType, int formatIndex)
        {
            if ( ( fieldType == AddressField.State || fieldType == AddressField.Region ) )
            {
                AddressField originalField = fieldType == AddressField.Region ? AddressField.Region : AddressField.State;
                if (FieldFormats.ContainsKey(originalField))
                {
                    formatIndex = FieldFormats[originalField].FormatIndex;
                }
                fieldType = AddressField.State;
            }

            return new AddressFieldMapping(fieldType, fieldType.ToString(), formatIndex);
        }


        /// <summary>
        /// Selects FormatGroup and UnitNameGroup.
        /// </summary>
        /// <param name="address">The street address being formatted.</param>
        /// <param name="cultureName">Culture name.</param>
        /// <param name="type">Formatting type.</param>
        /// <param name="format">The selected address format.</param>
        /// <param name="unitNames">Localized unit names.</param>
        /// <returns>Returns true is format was found, otherwise false.</returns>
        private bool TryGetFormat(IAddressData address, string cultureName, AddressFormatType type, out AddressFormat format, out UnitNameGroup unitNames)
        {
            // Only the exact empty string selects the country path. A null name takes the culture
            // branch, where Dictionary.TryGetValue throws ArgumentNullException for a null key.
            bool retVal = cultureName != String.Empty
                ? TryGetFormat(cultureName, type, out format, out unitNames)
                : TryGetFormat(address.Country, type, out format, out unitNames);

            // If either lookup fails, en-US is tried next; when en-US itself has no entry, it is
            // shortened to "US" the same way as any culture.
            if (!retVal)
            {
                retVal = TryGetFormat(DEFAULT_CULTURE_NAME, type, out format, out unitNames);
            }

            IStructuredAddressData structuredAddress = address as IStructuredAddressData;
            if (retVal && structuredAddress != null)
            {
                // When the address has no street name and no building, the format is replaced by a
                // copy that also carries the smallest non-empty area field, if the template lacks
                // it. A null StreetNames is swapped for an empty array before the check.
                if (ArrayUtils.All<string>(structuredAddress.StreetNames ?? new string[0], string.IsNullOrEmpty) && string.IsNullOrEmpty(structuredAddress.Building))
                {
                    StructuredAddressData structuredAddressData = structuredAddress as StructuredAddressData;
                    // IStructuredAddressData implementations other than StructuredAddressData
                    // always take this path; a StructuredAddressData with ShowVersion9Style set
                    // keeps the stored format unchanged.
                    if (structuredAddressData == null || !structuredAddressData.ShowVersion9Style)
                    {
                        format = InsertMissingAreaField(address, format);
                    }
                }
            }

            return retVal;
        }

        
        /// <summary>
        /// Tries the name as given, then repeatedly drops the text up to and including the first
        /// hyphen. Example: "zh-Hant-TW" tries "zh-Hant-TW", then "Hant-TW", then "TW". There is no
        /// en-US fallback at this level.
        /// </summary>
        protected bool TryGetFormat(String lang, AddressFormatType type, out AddressFormat format, out UnitNameGroup unitNames)
        {
            if (TrySelectFormatWithSubLang(lang, type, out format, out unitNames))
            {
                return true;
            }

            string rootLang;
            return TryGetRootLanguage(lang, out rootLang) && TryGetFormat(rootLang, type, out format, out unitNames);
        }
        
        /// <summary>
        /// Selects FormatGroup and UnitNameGroup.
        /// </summary>
        /// <param name="cultureName">Culture name.</param>
        /// <param name="type">Formatting type.</param>
        /// <param name="format">The selected address format.</param>
        /// <param name="unitNames">Localized unit names.</param>
        /// <returns>Returns true is format was found, otherwise false.</returns>
        private bool TrySelectFormatWithSubLang(String cultureName, AddressFormatType type, out AddressFormat format, out UnitNameGroup unitNames)
        {
            AddressFormatGroup group;
            // Succeeds only if the culture has both a format group and a unit-name group;
            // otherwise both outputs are null.
            if (FormatGroupsByCulture.TryGetValue(cultureName, out group) && UnitNameGroupsByCulture.TryGetValue(cultureName, out unitNames))
            {
                format = group[type];
                return true;
            }

            format = null;
            unitNames = null;
            return false;
        }

        
        /// <summary>
        /// Selects FormatGroup and UnitNameGroup.
        /// </summary>
        /// <param name="country">Known country.</param>
        /// <param name="type">Formatting type.</param>
        /// <param name="format">The selected address format.</param>
        /// <param name="unitNames">Localized unit names.</param>
        /// <returns>Returns true is format was found, otherwise false.</returns>
        protected bool TryGetFormat(Country country, AddressFormatType type, out AddressFormat format, out UnitNameGroup unitNames)
        {
            AddressFormatGroup group;
            // The format map is keyed by CountryToString.GetRawName while the unit map is keyed by
            // the enum name. InitializeFormatter fills both maps under the country element's name
            // attribute.
            if (FormatGroupsByCountry.TryGetValue(CountryToString.GetRawName(country), out group) && UnitNameGroupsByCountry.TryGetValue(country.ToString(), out unitNames))
            {
                format = group[type];
                return true;
            }

            format = null;
            unitNames = null;
            return false;
        }

        /// <summary>
        /// Select the unit name group for a country.
        /// </summary>
        /// <param name="lang">The ISO code of the country to check the unit names for.</param>
        /// <param name="unitNames">The location where the the UnitNameGroup should be written to.</param>
        /// <returns>Returns true if the supplied country has a UnitNameGroup defined, otherwise false.</returns>
        private bool TrySelectUnitNameGroup(String lang, out UnitNameGroup unitNames)
        {
            // Uses the same shortening as TryGetFormat, but once no hyphen is left it falls back
            // to en-US. Example: "xx-YY" tries "xx-YY", then "YY", then "en-US"; the result is
            // false only when en-US is missing too.
            if (UnitNameGroupsByCulture.TryGetValue(lang, out unitNames))
            {
                return true;
            }

            string rootLang;
            if (TryGetRootLanguage(lang, out rootLang))
            {
                return TrySelectUnitNameGroup(rootLang, out unitNames);
            }

            return UnitNameGroupsByCulture.TryGetValue(DEFAULT_CULTURE_NAME, out unitNames);
        }

        private bool TryGetRootLanguage(string cultureName, out string root)
        {
            // Returns the text after the first hyphen. It fails when there is no hyphen, when the
            // hyphen comes first, or when nothing follows it. Example: "en-US" yields "US", while
            // "en", "-US" and "en-" yield false.
            int index = cultureName.IndexOf('-');

            if (index > 0 && index + 1 < cultureName.Length)
            {
                root = cultureName.Substring(index + 1);
                return true;
            }

            root = String.Empty;
            return false;
        }

        /// <summary>
        /// Select the unit name group for a country.
        /// </summary>
        /// <param name="country">The country to check the unit names for.</param>
        /// <param name="unitNames">The location where the the UnitNameGroup should be written to.</param>
        /// <returns>Returns true if the supplied country has a UnitNameGroup defined, otherwise false.</returns>
        private bool TrySelectUnitNameGroup(Country country, out UnitNameGroup unitNames)
        {
            // Keyed by the enum name, the same key InitializeFormatter takes from the name
            // attribute.
            if (UnitNameGroupsByCountry.TryGetValue(country.ToString(), out unitNames))
            {
                return true;
            }

            return UnitNameGroupsByCulture.TryGetValue(DEFAULT_CULTURE_NAME, out unitNames);
        }

        /// <summary>
        /// Returns the format unchanged when the address has no area value or the template already
        /// shows the first one found; otherwise it returns a copy with that field inserted.
        /// </summary>
        private AddressFormat InsertMissingAreaField(IAddressData address, AddressFormat format)
        {
            int index = GetFirstAreaFieldIndex(address);
            if (index >= 0 && !IfExistsInLongLineForm(format, s_XmlTagOrderedFields[index]))
            {
                return InsertAreaField(index, format);
            }
            return format;
        }

        /// <summary>
        /// Returns the position in s_XmlTagOrderedFields of the smallest area field with a
        /// non-empty value, or -1 if there is none. A KeyNotFoundException from Get counts as an
        /// empty value, so the scan continues.
        /// </summary>
        private int GetFirstAreaFieldIndex(IAddressData address)
        {
            for (int fieldIndex = 0; fieldIndex < s_XmlTagOrderedFields.Length; fieldIndex++)
            {
                AddressField currentField = s_XmlTagOrderedFields[fieldIndex];
                try
                {
                    string property = address.Get<String>(currentField.ToString());
                    if (!String.IsNullOrEmpty(property))
                    {
                        return fieldIndex;
                    }
                }
                catch (KeyNotFoundException)
                {
                }
            }

            return -1;
        }

        /// <summary>
        /// Inserts the token before the next larger area field that the template shows. Example:
        /// City is the first filled field, and the template shows State but not County, so the City
        /// token goes in before the State item. With no larger area in the template, the token is
        /// appended at the end.
        /// </summary>
        private AddressFormat InsertAreaField(int index, AddressFormat format)
        {
            AddressField field = s_XmlTagOrderedFields[index];
            while (++index < s_XmlTagOrderedFields.Length)
            {
                if (IfExistsInLongLineForm(format, s_XmlTagOrderedFields[index]))
                {
                    return CopyFormatWithField(format, field, s_XmlTagOrderedFields[index]);
                }
            }

            return CopyFormatWithField(format, field, AddressField.NotSet);
        }

        private AddressFormat CopyFormatWithField(AddressFormat format, AddressField field, AddressField followingField)
        {
            // Copies both lists and every inner line, so the insertion below does not change the
            // AddressFormat held by the loaded format group, which later calls reuse.
            AddressFormat result = new AddressFormat
            {
                LongLineFormat = new List<string>(format.LongLineFormat),
                MultiLineFormat = new List<List<string>>(ArrayUtils.ConvertAll<List<string>, List<string>>(format.MultiLineFormat, delegate(List<string> line)
                {
                    return new List<string>(line);
                }))
            };

            string token = GetAddressFieldNameForFormat(field);
            // The anchor is the first long-line item containing the next field's placeholder.
            // Multi-line insertion reuses it and looks for an equal item there; both layouts come
            // from splitting the same rewritten text at the same separators.
            string anchor = followingField == AddressField.NotSet ? null : result.LongLineFormat.Find(delegate(string item)
            {
                return item.Contains(GetAddressFieldNameForFormat(followingField));
            });

            // The single long line is wrapped in a one-line list so the same helpers handle both
            // layouts. With singleLine set, items go into that line rather than into new lines.
            InsertFieldToken(new List<List<string>>(new List<string>[] { result.LongLineFormat }), true, token, anchor);
            InsertFieldToken(result.MultiLineFormat, false, token, anchor);

            return result;
        }

        private void InsertFieldToken(List<List<string>> lines, bool singleLine, string token, string anchor)
        {
            if (string.IsNullOrEmpty(anchor))
            {
                AppendFieldToken(lines, singleLine, token);
                return;
            }

            InsertFieldTokenBefore(lines, singleLine, token, anchor);
        }

        private void AppendFieldToken(List<List<string>> lines, bool singleLine, string token)
        {
            // The leading space matches items that follow a comma in the parsed text.
            // GetParsedString trims each formatted item, so the space never reaches the output.
            string item = " " + token;
            if (singleLine)
            {
                lines[0].Add(item);
                return;
            }

            // In multi-line form, an appended area token gets a line of its own at the end.
            lines.Add(new List<string>(new string[] { item }));
        }

        private void InsertFieldTokenBefore(List<List<string>> lines, bool singleLine, string token, string anchor)
        {
            // Inserts before the first item exactly equal to the anchor. In multi-line form, an
            // anchor that starts a line gets the token on a new line just above it; anywhere else,
            // the token joins the anchor's line. If no item matches, nothing is inserted.
            for (int lineIndex = 0; lineIndex < lines.Count; lineIndex++)
            {
                List<string> line = lines[lineIndex];
                for (int itemIndex = 0; itemIndex < line.Count; itemIndex++)
                {
                    if (line[itemIndex] == anchor)
                    {
                        string item = " " + token;
                        if (itemIndex == 0 && !singleLine)
                        {
                            lines.Insert(lineIndex, new List<string>(new string[] { item }));
                            return;
                        }

                        line.Insert(itemIndex, item);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Apply standard formatting.
        /// </summary>
        /// <param name="address">The address being formatted.</param>
        /// <param name="cultureName">Culture name.</param>
        /// <param name="type">Format to be used.</param>
        /// <returns>Returns formatted street address.</returns>
        private string GetStandardFormat(IAddressData address, string cultureName, AddressFormatType type)
        {
            AddressFormat format;
            UnitNameGroup unitNames;
            
            // The format may be a modified copy (see TryGetFormat). An empty string comes back
            // when no culture, country or en-US format exists.
            if (TryGetFormat(address, cultureName, type, out format, out unitNames))
            {
                string[] paramString = GetFormatParams(address, unitNames, format);
                List<string> formatString = format.LongLineFormat;

                return GetParsedString(paramString, formatString);
            }

            return String.Empty;
        }

        protected List<string> FormatAddressLines(IAddressData address, string cultureName, AddressFormatType type)
        {
            List<string> retVal = new List<string>();
            AddressFormat format;
            UnitNameGroup unitNames;

            if (TryGetFormat(address, cultureName, type, out format, out unitNames))
            {
                string[] paramString = GetFormatParams(address, unitNames, format);
                List<List<string>> multiFormat = format.MultiLineFormat;

                // Each template line becomes one output line. Lines whose items all format to
                // empty text are left out, so the result can be shorter than the template, or
                // empty.
                foreach (List<string> formatStrings in multiFormat)
                {
                    string addressLine = GetParsedString(paramString, formatStrings);
                    if (!string.IsNullOrEmpty(addressLine))
                    {
                        retVal.Add(addressLine);
                    }

                }
            }

            return retVal;
            
        }

        #region IAddressFormatter

        /// <summary>
        /// Returns a full single line style address.
        /// </summary>
        /// <param name="address">Address being formatted.</param>
        /// <param name="cultureName">Culture Name.</param>
        /// <returns>Full single line style address.</returns>
        public string GetLongLineForm(IAddressData address, string cultureName)
        {
            return GetStandardFormat(address, cultureName, AddressFormatType.LongLine);
        }

        public string GetCountryString(Country country, string cultureName)
        {
            // cultureName is not used; the text comes from CountryToString alone.
            return CountryToString.ToString(country);
        }

        /// <summary>
        /// Returns a full single line style address including the country.
        /// </summary>
        /// <param name="address">Address being formatted.</param>
        /// <param name="cultureName">Culture Name.</param>
        /// <returns>Full single line style address including the country.</returns>
        public string GetLongLineFormWithCountry(IAddressData address, string cultureName)
        {
            return GetStandardFormat(address, cultureName, AddressFormatType.LongLineWithCountry);
        }

        public string GetShortLineForm(IAddressData address, string cultureName)
        {
            return GetStandardFormat(address, cultureName, AddressFormatType.ShortLine);
        }

        public string GetShortLineFormWithCity(IAddressData address, string cultureName)
        {
            return GetStandardFormat(address, cultureName, AddressFormatType.ShortLineWithCity);
        }

        public string GetLocalizedUnitString(AddressUnit[] units, string cultureName)
        {
            UnitNameGroup unitNames;
            // Returns an empty string only when even the en-US unit group is missing.
            if (!TrySelectUnitNameGroup(cultureName, out unitNames))
            {
                return String.Empty;
            }

            return GetLocalizedUnitString(units, unitNames);
        }

        public string GetLocalizedUnitString(AddressUnit[] units, Country country)
        {
            UnitNameGroup unitNames;
            if (!TrySelectUnitNameGroup(country, out unitNames))
            {
                return String.Empty;
            }

            return GetLocalizedUnitString(units, unitNames);
        }

        private string GetLocalizedUnitString(AddressUnit[] units, UnitNameGroup unitNames)
        {
            // units must not be null, because its Length is read first. Non-empty arrays are
            // localized one by one and joined with ", " in input order.
            if (units.Length == 0)
            {
                return string.Empty;
            }

            string[] localizedUnits = ArrayUtils.ConvertAll(units, delegate(AddressUnit unit)
            {
                return unit.ToLocalizedString(unitNames);
            });

            return string.Join(", ", localizedUnits);
        }

        #endregion

        #endregion

        #region Dynamic formatting.

        internal AddressFormatGroup[] GetFormatGroups(Version version)
        {
            // FormatVersions is sorted ascending, so this returns the first set whose version is
            // strictly greater than the request. Example with fallbacks 2.0 and 3.0: a request for
            // 1.5 gets the 2.0 set, 2.0 gets the 3.0 set, and 5.0 gets DefaultFormats from the
            // list. The line after the loop is reached only for versions at or above
            // 9999.9999.9999.9999.
            foreach (VersionedFormats formatter in FormatVersions)
            {
                if (version < formatter.Version)
                {
                    return new List<AddressFormatGroup>(formatter.FormatGroups.Values).ToArray();
                }
            }

            return new List<AddressFormatGroup>(FormatGroups.Values).ToArray();
        }

        /// <summary>
        /// Uses the same version selection as GetFormatGroups, applied to unit-name groups.
        /// </summary>
        internal UnitNameGroup[] GetUnitNameGroups(Version version)
        {
            foreach (VersionedFormats formatter in FormatVersions)
            {
                if (version < formatter.Version)
                {
                    return new List<UnitNameGroup>(formatter.UnitNameGroups.Values).ToArray();
                }
            }

            return new List<UnitNameGroup>(UnitNameGroups.Values).ToArray();
        }

        internal string[] GetFieldNames()
        {
            // Returns names in FormatFields order, so entry i names the field behind placeholder
            // {i} when each field appears once.
            return ArrayUtils.ConvertAll(FormatFields, delegate(AddressField field)
            {
                return Enum.GetName(typeof(AddressField), field);
            });
        }

        public IEnumerable<string> GetOrderedComponents(string cultureName)
        {            
            AddressFormat format;
            UnitNameGroup unitNames;
            // Looks up the culture with hyphen shortening but without the en-US fallback; an
            // unknown culture gives an empty array.
            if (TryGetFormat(cultureName, AddressFormatType.LongLineWithCountry, out format, out unitNames))
            {
                List<string> orderedComponents = new List<string>();
                // Each placeholder slot is filled with its field's name rather than a value, so
                // formatting the template yields field names. A slot left unset stays null, which
                // String.Format renders as empty text.
                object[] paramString = new object[FieldFormats.Count];

                foreach (AddressFieldMapping formatField in FieldFormats.Values)
                {
                    paramString[formatField.FormatIndex] = formatField.FieldName;
                }

                List<string> formatString = format.LongLineFormat;

                foreach (string item in formatString)
                {
                    // Splitting each item at spaces and commas gives one placeholder per piece.
                    // Example: " {3} {4}" is trimmed and split into "{3}" and "{4}", which become
                    // "State" and "PostCode" when those fields sit at 3 and 4. Any literal text in
                    // the item comes through as its own piece.
                    string[] items = item.Trim().Split(' ', ',');

                    foreach (string s in items)
                    {
                        orderedComponents.Add(String.Format(s, paramString));
                    }
                }
                
                return orderedComponents;
            }

            return new string[0];
        }

        /// <summary>
        /// The order matters. ProcessFormatXml must first put every version into FormatVersions so
        /// the group loaders copy into all of them, and groups must exist before LoadCountries
        /// looks them up by name. Each call adds DefaultFormats to FormatVersions again.
        /// </summary>
        protected void LoadAddressFormats(XmlDocument xmldocument)
        {
            ProcessFormatXml(xmldocument);
            LoadFormatGroups(xmldocument);
            LoadUnitNameGroups(xmldocument);
            LoadCountries(xmldocument);
        }

        protected void LoadFromXml(string xmlText)
        {
            try
            {
                XmlDocument xmldocument = new XmlDocument();
                // With no resolver, external resources such as DTDs or external entities
                // referenced from the text are not fetched.
                xmldocument.XmlResolver = null;
                xmldocument.LoadXml(xmlText);

                LoadAddressFormats(xmldocument);
            }
            catch
            {
                // Any failure while parsing or loading, including missing elements or attributes,
                // surfaces as this one exception; the caught exception is not passed on.
                throw new ConfigurationException("The Address Formatter configuration is invalid.");
            }
        }

        private void ProcessFormatXml(XmlDocument xmldocument)
        {
            // DefaultFormats enters the list here so that it receives the same group copies and
            // country registrations as the fallback versions.
            FormatVersions.Add(DefaultFormats);
            SetupFallbackVersions(xmldocument);

            // After sorting, DefaultFormats comes last unless a fallback declares an equal or
            // higher version.
            FormatVersions.Sort(delegate(VersionedFormats first, VersionedFormats second)
            {
                return first.Version.CompareTo(second.Version);
            });
        }

        private void SetupFallbackVersions(XmlDocument xmldocument)
        {
            XmlNode fallbackNode;
            // The VersionFallbacks element is optional; without it, only DefaultFormats exists.
            // AddressFormats itself must be present, or indexing it throws NullReferenceException.
            if ((fallbackNode = xmldocument["AddressFormats"]["VersionFallbacks"]) != null)
            {
                foreach (XmlElement fallbacks in fallbackNode.ChildNodes)
                {
                    // Every child of VersionFallbacks must be an element with a before-version
                    // attribute in a form the Version constructor accepts.
                    string version = fallbacks.Attributes["before-version"].Value;
                    VersionFallback fallback = new VersionFallback
                    {
                        Version = new Version(version),
                        ElementsByCode = new Dictionary<string, XmlElement>()
                    };

                    // Each fallback gets its own empty map set, which the group and country
                    // loaders fill later.
                    VersionedFormats formatterVersion = new VersionedFormats(fallback.Version);
                    FormatVersions.Add(formatterVersion);

                    foreach (XmlElement countryPair in fallbacks.ChildNodes)
                    {                        
                        // Children are keyed by their code attribute; when a code repeats, the
                        // last element wins.
                        string code = countryPair.Attributes["code"].Value;
                        fallback.ElementsByCode[code] = countryPair;
                    }

                    m_fallbackList.Add(fallback);
                }

                // Ascending order lets LoadCountries stop at the lowest applicable fallback.
                m_fallbackList.Sort(delegate(VersionFallback fbacka, VersionFallback fbackb)
                {
                    return fbacka.Version.CompareTo(fbackb.Version);
                });
            }
        }

        protected void LoadFormatGroups(XmlDocument xmldocument, string type)
        {
            // For each group element, reads its name and the child Format element whose type
            // attribute equals the given type. That element must exist.
            foreach (XmlElement formatGroups in xmldocument["AddressFormats"]["FormatGroups"].ChildNodes)
            {
                string formatterName = formatGroups.Attributes["name"].Value;
                Dictionary<AddressFormatType, AddressFormat> formats = new Dictionary<AddressFormatType, AddressFormat>();
                XmlNode formatTypeNode = formatGroups.SelectSingleNode("Format[@type='" + type + "']");
              
                foreach (AddressFormatType formatType in Enum.GetValues(typeof(AddressFormatType)))
                {
                    // Each AddressFormatType is looked up as a child element named after the enum
                    // value; absent ones are left out of the group.
                    XmlElement node = formatTypeNode[Enum.GetName(typeof(AddressFormatType), formatType)];
                    if (node != null)
                    {
                        string rawString = node.InnerText.Trim();
                        // The raw text is parsed twice: once into a flat item list with '|'
                        // treated as ',', and once into lines split at '|'.
                        AddressFormat format = new AddressFormat
                        {
                            RawFormat = rawString,
                            LongLineFormat = ParseLongLineFormat(rawString),
                            MultiLineFormat = ParseMultiLineFormat(rawString)
                        };
                        formats[formatType] = format;
                    }
                }
                
                // Each version gets its own group object, because InitializeFormatter adds
                // cultures and countries to it per version, while all of them are given the same
                // formats dictionary. A later group with the same name replaces an earlier one.
                foreach (VersionedFormats formatter in FormatVersions)
                {
                    AddressFormatGroup group = new AddressFormatGroup(formatterName, formats);
                    formatter.FormatGroups[formatterName] = group;
                }
            }
        }

        protected void LoadUnitNameGroups(XmlDocument xmldocument)
        {
            foreach (XmlElement unitNames in xmldocument["AddressFormats"]["UnitNameGroups"].ChildNodes)
            {
                string name = unitNames.Attributes["name"].Value;
                Dictionary<UnitType, string> unitDictionary = new Dictionary<UnitType, string>();
                foreach (XmlElement unit in unitNames.ChildNodes)
                {
                    // Child element names are parsed to UnitType ignoring case; an unknown name
                    // throws ArgumentException. A repeated unit keeps the last text.
                    UnitType unitType = (UnitType)Enum.Parse(typeof(UnitType), unit.Name, true);

                    string localizedString = unit.InnerText;
                    unitDictionary[unitType] = localizedString;
                }
                // As with format groups, each version gets one group object wrapping the same unit
                // dictionary.
                foreach (VersionedFormats formatter in FormatVersions)
                {
                    UnitNameGroup unitNameGroup = new UnitNameGroup(name, unitDictionary);

                    formatter.UnitNameGroups[name] = unitNameGroup;
                }
            }
        }

        protected void LoadCountries(XmlDocument xmldocument, string type)
        {
            // Add all country elements to the databsase.            
            foreach (XmlElement countryPair in xmldocument["AddressFormats"]["Countries"].ChildNodes)
            {
                // Each country is registered in every version set. Only codes listed under
                // Countries are registered, so a fallback code with no entry there is never used.
                string code = countryPair.Attributes["code"].Value;
                foreach (VersionedFormats formatter in FormatVersions)
                {
                    XmlElement country = countryPair;

                    // Takes the element from the lowest fallback whose before-version is at or
                    // above the set's version and that lists the code. Example: fallbacks 2.0 and
                    // 3.0 both list "de"; the 2.0 set uses the 2.0 element, the 3.0 set uses the
                    // 3.0 element, and DefaultFormats uses the plain one.
                    foreach (VersionFallback fallback in m_fallbackList)
                    {
                        if (formatter.Version <= fallback.Version
                         && fallback.ElementsByCode.ContainsKey(code))
                        {
                            country = fallback.ElementsByCode[code];
                            break;
                        }
                    }

                    InitializeFormatter(country, formatter);
                }
            }    
        }

        /// <summary>
        /// Links one country element to its format group and unit-name group within one version
        /// set, under both the code and the name.
        /// </summary>
        private void InitializeFormatter(XmlElement countryElement, VersionedFormats formatter)
        {
            String code = countryElement.Attributes["code"].Value;
            String name = countryElement.Attributes["name"].Value;
            // Missing format-group or unit-name-group attributes fall back to "simple" and "en".
            // The named group must already be loaded, or the indexer throws KeyNotFoundException.
            String formatGroup = countryElement.Attributes["format-group"] != null ? countryElement.Attributes["format-group"].Value : "simple";
            String unitNameGroup = countryElement.Attributes["unit-name-group"] != null ? countryElement.Attributes["unit-name-group"].Value : "en";

            // The name attribute must parse as a Country member (case-sensitive), or Enum.Parse
            // throws ArgumentException.
            Country country = (Country)Enum.Parse(typeof(Country), name);

            // Add to formatter database.
            formatter.FormatGroups[formatGroup].AddCulture(code);
            formatter.FormatGroups[formatGroup].AddCountry(country);
            // Country maps are keyed by the name text and culture maps by the code. A later
            // country with the same code replaces the culture entry.
            formatter.FormatGroupsByCountry[name] = formatter.FormatGroups[formatGroup];
            formatter.FormatGroupsByCulture[code] = formatter.FormatGroups[formatGroup];

            // Add to unit name database.
            formatter.UnitNameGroups[unitNameGroup].AddCulture(code);
            formatter.UnitNameGroups[unitNameGroup].AddCountry(country);
            formatter.UnitNameGroupsByCountry[name] = formatter.UnitNameGroups[unitNameGroup];
            formatter.UnitNameGroupsByCulture[code] = formatter.UnitNameGroups[unitNameGroup];
        }

        /// <summary>
        /// Example: with FormatFields [Number, Street, City, State, PostCode], "Number Street|City,
        /// State PostCode" becomes "{0} {1},{2}, {3} {4}" and splits into "{0} {1}", "{2}" and "
        /// {3} {4}".
        /// </summary>
        protected List<string> ParseLongLineFormat(String formatString)
        {
            StringBuilder unconvertedFormat = new StringBuilder(formatString);

            // Convert old "|" delimiter
            unconvertedFormat.Replace('|', ',');
            List<string> convertedFormat = new List<string>();

            convertedFormat.AddRange(ReplaceFieldTokens(unconvertedFormat).Split(','));

            return convertedFormat;
        }

        protected List<List<string>> ParseMultiLineFormat(String formatString)
        {
            List<List<string>> result = new List<List<string>>();
            StringBuilder unconvertedFormat = new StringBuilder(formatString);
            // The same example gives two lines: ["{0} {1}"] and ["{2}", " {3} {4}"].
            string[] multilines = ReplaceFieldTokens(unconvertedFormat).Split('|');
            foreach (String multiLine in multilines)
            {
                List<string> formatList = new List<string>();
                formatList.AddRange(multiLine.Split(','));
                result.Add(formatList);
            }

            return result;
        }

        protected string ReplaceFieldTokens(StringBuilder unconvertedFormat)
        {
            foreach (AddressField formatField in FormatFields)
            {
                // This is plain substring replacement in FormatFields order, so a field name that
                // occurs inside a longer field name must come after the longer one; otherwise the
                // longer name is partly replaced first.
                unconvertedFormat = unconvertedFormat.Replace(formatField.ToString(), GetAddressFieldNameForFormat(formatField));
            }

            return unconvertedFormat.ToString();
        }

        private string GetAddressFieldNameForFormat(AddressField fieldType)
        {
            // Throws KeyNotFoundException for a field that FieldFormats does not map.
            return "{" + FieldFormats[fieldType].FormatIndex + "}";
        }

        #endregion

        #region GetFormatParams

        /// <summary>
        /// Produces one value per FormatFields entry in list order, so slot i matches placeholder
        /// {i}.
        /// </summary>
        private string[] GetFormatParams(IAddressData address, UnitNameGroup unitNames, AddressFormat format)
        {
            List<string> formattedParams = new List<string>();
            foreach (var formatField in FormatFields)
            {
                var currentParam = GetFieldValue(address, formatField, unitNames, format);
                formattedParams.Add(currentParam);
            }

            return formattedParams.ToArray();
        }

        /// <summary>
        /// Returns the formatted value of an address field.
        /// </summary>
        /// <param name="addressData">Address being formatted.</param>
        /// <param name="fieldType">Input address field.</param>
        /// <param name="unitNames">Localized unit names.</param>
        /// <param name="format">The address format being applied.</param>
        /// <returns>Formatted value of the address field.</returns>
        protected string GetFieldValue(IAddressData addressData, AddressField fieldType, UnitNameGroup unitNames, AddressFormat format)
        {
            // For a StructuredAddressData, Units uses its LocalizedUnits text when set, and
            // otherwise its units joined through the selected unit-name group. Other address types
            // read Units like any other field.
            if (fieldType == AddressField.Units)
            {
                StructuredAddressData sad = addressData as StructuredAddressData;
                if (sad != null)
                {
                    if (!string.IsNullOrEmpty(sad.LocalizedUnits))
                    {
                        return sad.LocalizedUnits;
                    }
                    return GetLocalizedUnitString(sad.Units, unitNames);
                }
            }

            // Reads through the mapping's AddressField, so Region reads the State value.
            string cString = GetAddressValue(addressData, FieldFormats[fieldType].AddressField);

            // A number of "0" or "-1" and a postcode of "00000" become empty text. An item holding
            // only that placeholder then formats to empty and drops out of the output.
            if (fieldType == AddressField.Number && ( cString == "0" || cString == "-1" ) )
            {
                cString = String.Empty;
            }

            if (fieldType == AddressField.PostCode && cString == "00000")
            {
                cString = String.Empty;
            }

            // An empty area field that the template shows is filled from the next larger area
            // field instead. Example: the template shows City and State, City is empty and County
            // is "Kent", so the City slot gets "Kent". If County is empty too, the walk reaches
            // State, which the template shows, and returns empty text so State is not printed
            // twice.
            int index = Array.IndexOf(s_XmlTagOrderedFields, fieldType);

            if (index >= 0 && String.IsNullOrEmpty(cString) && IfExistsInLongLineForm(format, fieldType))
            {
                ++index;
                return GetAndFormatAddressXmlTag(addressData, index, format);
            }

            return cString;
        }

        private string GetAndFormatAddressXmlTag(IAddressData addressData, int index, AddressFormat format)
        {
            for (int lowerLevelIndex = index; lowerLevelIndex < s_XmlTagOrderedFields.Length; lowerLevelIndex++)
            {
                // The walk stops at the first larger area field the template already shows, so
                // that field's value is not repeated. Fields whose lookup throws
                // KeyNotFoundException are skipped.
                AddressField currentField = s_XmlTagOrderedFields[lowerLevelIndex];

                // If we have already got this XmlTag variable then we need to escape this loop
                if (IfExistsInLongLineForm(format, currentField))
                {
                    return String.Empty;
                }
                try
                {
                    string property = addressData.Get<String>(currentField.ToString());

                    if (!String.IsNullOrEmpty(property))
                    {
                        return property;
                    }
                }
                catch (KeyNotFoundException)
                {
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Fields absent from FieldFormats count as not shown. Otherwise, the field counts as shown
        /// when any long-line item contains its "{n}" text, found by ordinal search.
        /// </summary>
        private bool IfExistsInLongLineForm(AddressFormat format, AddressField fieldType)
        {
            if (FieldFormats.ContainsKey(fieldType))
            {
                string label = GetAddressFieldNameForFormat(fieldType);
                return format.LongLineFormat.Exists(
                    delegate(string test) { return test.IndexOf(label, StringComparison.Ordinal) >= 0; }
                );
            }

            return false;
        }

        #endregion

        #region GetParsedString

        /// <summary>
        /// Formats each non-empty item with the shared value array and trims it, passes the list
        /// through StringUtil.DistinctConsecutive, drops empty results and joins the rest with ",
        /// ". Example: items "{0} {1}", "{2}" and " {3} {4}" with the values 12, High St, empty, CA
        /// and empty give "12 High St, CA". A placeholder at or above the array length makes
        /// String.Format throw FormatException.
        /// </summary>
        private string GetParsedString(object[] stringParams, List<string> format)
        {
            List<string> stringList = new List<string>();

            for (int i = 0; i < format.Count; i++)
            {
                string currentString = format[i];

                if (!String.IsNullOrEmpty(currentString))
                {
                    stringList.Add(String.Format(currentString, stringParams).Trim());
                }
            }

            IEnumerable<string> dedupedStrs = StringUtil.DistinctConsecutive(stringList, false);

            dedupedStrs = ArrayUtils.FindAll(dedupedStrs, delegate (string s) 
            {
                return !String.IsNullOrEmpty(s);
            });               
                     
            return string.Join(", ", new List<string>(dedupedStrs).ToArray());
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// One complete set of lookup maps for a version. FormatGroups and UnitNameGroups are keyed
        /// by group name, the ByCountry maps by country name, and the ByCulture maps by culture
        /// code.
        /// </summary>
        protected struct VersionedFormats
        {
            internal Version Version;
            internal Dictionary<string, AddressFormatGroup> FormatGroups;
            internal Dictionary<string, AddressFormatGroup> FormatGroupsByCountry;
            internal Dictionary<string, AddressFormatGroup> FormatGroupsByCulture;
            internal Dictionary<string, UnitNameGroup> UnitNameGroups;
            internal Dictionary<string, UnitNameGroup> UnitNameGroupsByCountry;
            internal Dictionary<string, UnitNameGroup> UnitNameGroupsByCulture;

            /// <summary>
            /// Every map starts empty; as this is a struct, copies made from it share these
            /// dictionaries.
            /// </summary>
            public VersionedFormats(Version version)
            {
                Version = version;
                FormatGroups = new Dictionary<string, AddressFormatGroup>();
                FormatGroupsByCountry = new Dictionary<string, AddressFormatGroup>();
                FormatGroupsByCulture = new Dictionary<string, AddressFormatGroup>();
                UnitNameGroups = new Dictionary<string, UnitNameGroup>();
                UnitNameGroupsByCountry = new Dictionary<string, UnitNameGroup>();
                UnitNameGroupsByCulture = new Dictionary<string, UnitNameGroup>();
            }
        }

        /// <summary>
        /// Represents one VersionFallback element: Version is its before-version, and
        /// ElementsByCode holds its country elements by code.
        /// </summary>
        private struct VersionFallback
        {
            internal Version Version;
            internal Dictionary<string, XmlElement> ElementsByCode;
        }

        #endregion

    }
}
