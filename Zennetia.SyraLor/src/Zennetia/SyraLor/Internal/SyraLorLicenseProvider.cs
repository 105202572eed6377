// Stand-in for the Elrora licence server / licence provider (not available here): it always refuses.
using System;
using System.ComponentModel;

namespace Zennetia.SyraLor.Internal
{
    /// <summary>
    /// Stand-in of the licence provider of the SDK's licensing service (Elrora), which is not
    /// available here. It grants no licence: every request is refused, so the licence check of
    /// <see cref="SyraLorLicense"/> stays in force and licensed features stay locked.
    /// </summary>
    internal class SyraLorLicenseProvider : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            if (allowExceptions)
                throw new LicenseException(type, instance, "No licence is available for " + type.Name + ".");
            return null;
        }
    }
}
