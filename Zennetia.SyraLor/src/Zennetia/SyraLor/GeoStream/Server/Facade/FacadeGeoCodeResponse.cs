/*
 * Defines the data the facade returns. ValidationProblemDetails builds a bad-request problem body
 * from a FacadeValidationException and carries its Type and per-field error list.
 * FacadeGeoCodeResponse pairs a reverse-geocoding status with an address. FacadeLatLon copies a
 * LatLon's coordinates into Latitude and Longitude properties.
 */
using System;
using System.Collections.Generic;

namespace Zennetia.SyraLor.GeoStream.Server.Facade {
    /// <summary>
    /// One field-level failure: the key of the offending input and the message shown for it.
    /// </summary>
    public class ValidationError {
        public string Name;
        public string Description;
    }

    public class ValidationProblemDetails : ProblemDetails {

        private List<ValidationError> validationErrors;
        private string type;

        /// <summary>
        /// Title and Status come from the exception, the detail text is fixed, and "badrequest" is
        /// passed alongside the correlation value. The error list and Type are then taken from the
        /// same exception.
        /// </summary>
        public ValidationProblemDetails( FacadeValidationException exception, string correlation ) : base(exception.Title, exception.Status, "See validation errors for details", correlation, "badrequest") {
            Type = exception.Type;
            ValidationErrors = exception.ValidationErrors;
        }

        public List<ValidationError> ValidationErrors {
            get { return validationErrors; }
            set { validationErrors = value; }
        }

        public string Type {
            get { return type; }
            set { type = value; }
        }
    }

    public class FacadeGeoCodeResponse {
        private ReverseGeoCodingStatus status;
        private FacadeAddress address;

        public FacadeGeoCodeResponse() {

        }

        public ReverseGeoCodingStatus Status {
            get { return status; }
            set { status = value; }
        }

        public FacadeAddress Address {
            get { return address; }
            set { address = value; }
        }
    }

    public class FacadeLatLon {
        private double lat;
        private double lon;

        /// <summary>
        /// Copies both coordinates once, so later changes to latLon are not reflected here.
        /// </summary>
        public FacadeLatLon( LatLon latLon ) {

            Latitude = latLon.Lat;
            Longitude = latLon.Lon;

        }

        public double Latitude {
            get { return lat; }
            set { lat = value; }
        }

        public double Longitude {
            get { return lon; }
            set { lon = value; }
        }
    }
}
