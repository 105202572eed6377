/*
 * Answers whether a named feature is licensed, and loads values either from a license values
 * collection or as a named NameValueCollection.
 */
using System.Collections.Specialized;
using Elrora.Licensing;

namespace NativeInterop
{
    internal interface ILicenseChecker
    {
        bool IsLicensed(string feature);
        void LoadValues(LicenseValuesCollection values);
        void LoadNameValues(string name, NameValueCollection values);
    }
}
