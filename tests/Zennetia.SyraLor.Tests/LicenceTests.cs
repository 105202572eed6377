using System;
using Xunit;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Tests
{
    /// <summary>
    /// The licence check stays in force: the licence provider is a stand-in that grants nothing,
    /// so every licensed feature is refused. The tests of the jobs begin behind it.
    /// </summary>
    public class LicenceTests
    {
        [Fact]
        public void LicensedCallIsRefusedAndReportedThroughTheExceptionEvent()
        {
            Exception reported = null;
            ExceptionHandler handler = e => reported = e;
            SyraLorLicense.Exception += handler;
            try
            {
                // awm's SyralorHelper.GetAddressesInRange: one reverse geocode per coordinate.
                var refused = Assert.Throws<InvalidLicenseException>(() => GeoCoder.ReverseGeoCode(new LatLon(48.2085, 16.3731)));
                Assert.Equal("Failed to validate license", refused.Message);
                Assert.IsType<InvalidLicenseException>(reported);
                // Validation is retried on every call and refused again.
                Assert.Throws<InvalidLicenseException>(() => GeoCoder.ReverseGeoCode(new LatLon(48.2085, 16.3731)));
            }
            finally
            {
                SyraLorLicense.Exception -= handler;
            }
        }

        internal static Exception Innermost(Exception e)
        {
            while (e.InnerException != null)
                e = e.InnerException;
            return e;
        }
    }
}
