/*
 * Proxies address formatting calls to a remote service through a GeoStreamRepository. Each method
 * invokes the "Address.ashx" handler and sends its own method name, found by reflection, as the
 * operation, together with its arguments. Single results are turned into strings with ToString.
 * Sequences are cast to IEnumerable<object> and converted item by item. No formatting happens
 * locally.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor.Addresses
{
    public class RemoteAddressFormatter
    {
        private readonly GeoStreamRepository _remote;

        public RemoteAddressFormatter(GeoStreamRepository repository)
        {
            _remote = repository;
        }

        #region FullAddressFormatter

        public string GetLongLineForm(IAddressData address, string cultureName)
        {
            // The operation name is read at run time, so renaming a method changes what the server
            // is asked for. A null result would throw NullReferenceException at ToString.
            return _remote.Invoke("Address.ashx", MethodBase.GetCurrentMethod().Name, address, cultureName).ToString();
        }

        public string GetLongLineFormWithCountry(IAddressData address, string cultureName)
        {
            return _remote.Invoke("Address.ashx", MethodBase.GetCurrentMethod().Name, address, cultureName).ToString();
        }

        public string GetShortLineForm(IAddressData address, string cultureName)
        {
            return _remote.Invoke("Address.ashx", MethodBase.GetCurrentMethod().Name, address, cultureName).ToString();
        }

        public string GetShortLineFormWithCity(IAddressData address, string cultureName)
        {
            return _remote.Invoke("Address.ashx", MethodBase.GetCurrentMethod().Name, address, cultureName).ToString();
        }

        #endregion

        public IEnumerable<string> GetLines(IAddressData address, string cultureName)
        {
            var result = _remote.Invoke("Address.ashx", MethodBase.GetCurrentMethod().Name, address, cultureName);
            // The result must be an IEnumerable<object>, or the cast throws InvalidCastException.
            return ArrayUtils.ConvertAll((IEnumerable<object>) result, (item) => item.ToString());
        }

        public IEnumerable<string> GetLinesWithCountry(IAddressData address, string cultureName)
        {
            var result = _remote.Invoke("Address.ashx", MethodBase.GetCurrentMethod().Name, address, cultureName);
            return ArrayUtils.ConvertAll((IEnumerable<object>) result, (item) => item.ToString());
        }

        public string GetCountryString(Country country, string cultureName)
        {
            return _remote.Invoke("Address.ashx", MethodBase.GetCurrentMethod().Name, country, cultureName).ToString();
        }

        public string GetLocalizedUnitString(AddressUnit[] units, string cultureName)
        {
            return _remote.Invoke("Address.ashx", MethodBase.GetCurrentMethod().Name, units, cultureName).ToString();
        }

        /// <summary>
        /// Both overloads send the operation name GetLocalizedUnitString. Only the second argument,
        /// a culture name or a Country, tells them apart.
        /// </summary>
        public string GetLocalizedUnitString(AddressUnit[] units, Country country)
        {
            return _remote.Invoke("Address.ashx", MethodBase.GetCurrentMethod().Name, units, country).ToString();
        }

        public IDictionary<string, string> GetLabelNames(string cultureName)
        {
            IDictionary<string, string> names = new Dictionary<string, string>();

            // Makes two calls to the same operation. The first, with "en-US", fetches the field
            // keys, and the second, with cultureName, fetches the localized names, which are then
            // paired with the keys by position.
            var _fields = _remote.Invoke("Address.ashx", MethodBase.GetCurrentMethod().Name, "en-US");
            var fields = ArrayUtils.ConvertAll((IEnumerable<object>) _fields, (item) => item.ToString());

            var _cnames = _remote.Invoke("Address.ashx", MethodBase.GetCurrentMethod().Name, cultureName);
            var cnames = ArrayUtils.ConvertAll((IEnumerable<object>) _cnames, (item) => item.ToString());

            // Pairing by index needs equal lengths. Example: keys ["City", "State"] and names
            // ["Ville", "État"] give City→Ville and State→État.
            if (fields.Length != cnames.Length)
                throw new InvalidOperationException("GetLabelsNames is incorrectly configured on server.");

            // A repeated key keeps the name paired with its last occurrence.
            for (int i = 0; i < fields.Length; i++)
                names[fields[i]] = cnames[i];

            return names;
        }

        public IEnumerable<string> GetOrderedComponents(string cultureName)
        {
            var _fields = _remote.Invoke("Address.ashx", MethodBase.GetCurrentMethod().Name, cultureName);
            // Returns the server's component names for the culture, each item converted with
            // ToString, in the order received.
            return ArrayUtils.ConvertAll((IEnumerable<object>) _fields, (item) => item.ToString());
        }
    }
}
