/*
 * Wraps remote calls to the "Geocoder.ashx" handler of a GeoStreamRepository in typed static
 * helpers for forward and reverse geocoding. Each single-request method passes its arguments to
 * repository.Invoke under a remote method name and converts the untyped result. Forward calls copy
 * an object[] into a GeocodeAddress[], and reverse calls cast with "as". Bulk methods pass an
 * argument array, a batch size and a background flag to BatchInvoke, then build a BulkResponse
 * through a delegate that converts each payload. The class holds no state, so calls need no order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor.Repositories;

namespace NativeInterop
{
	/// <summary>
	/// The abstract modifier and protected constructor block direct instances, so only the static
	/// members are usable.
	/// </summary>
	internal abstract class GeocodeRequests
	{
		protected GeocodeRequests()
		{
		}

		#region one Line Geocode

		public static GeocodeAddress[] GeoCodeOneLine(GeoStreamRepository repository, OneLineGeoCodeArgs args)
		{
			// Array.CopyTo checks each element's type as it copies into the typed array, so an
			// element that is not a GeocodeAddress makes it throw.
			object[] retVal = (object[])repository.Invoke("Geocoder.ashx", "GeoCode", new object[] { args });
			GeocodeAddress[] ret = new GeocodeAddress[retVal.Length];
			retVal.CopyTo(ret, 0);
			return ret;
		}

		/// <summary>
		/// Same request path as GeoCodeOneLine; only the type of the single args object sent to the
		/// remote "GeoCode" method differs.
		/// </summary>
		public static GeocodeAddress[] GeoCodeStructured(GeoStreamRepository repository, StructuredGeoCodeArgs args)
		{
			object[] retVal = (object[])repository.Invoke("Geocoder.ashx", "GeoCode", new object[] { args });
			GeocodeAddress[] ret = new GeocodeAddress[retVal.Length];
			retVal.CopyTo(ret, 0);
			return ret;
		}

		public static GeocodeAddress[] GeoCodeExtendedStructured(GeoStreamRepository repository, ExtendedStructuredGeoCodeArgs args)
		{
			// Unlike the two methods above, the result goes through ConvertAddresses, so a null or
			// empty response becomes an empty array.
			object[] response = (object[])repository.Invoke("Geocoder.ashx", "GeoCode", new object[] { args });
			return ConvertAddresses(response);
		}

		internal static GeocodeAddress[][] BulkGeoCode(GeoStreamRepository repository, GeoCodeArgs[] args)
		{
			// Sends every request in one batch, since batchSize equals args.Length, in background
			// mode, and returns only the converted per-request results.
			return BulkGeoCodeResponses(repository, args, args.Length, true).Responses;
		}

		internal static BulkResponse<GeocodeAddress[]> BulkGeoCodeResponses(GeoStreamRepository repository, GeoCodeArgs[] args, int batchSize, bool background)
		{
			// args is the only element of the object[][]; GeoCodeArgs[] is accepted there as
			// object[] through array covariance.
			Zennetia.SyraLor.GeoStream.JSONResponse[] responses = repository.BatchInvoke("Geocoder.ashx", "GeoCode", batchSize, background, new object[][] { args });

			return BulkResponse<GeocodeAddress[]>.Create(responses, delegate(object o)
			{
				// Each payload goes through ConvertAddresses, so a null or empty payload yields an
				// empty address array, not null.
				return ConvertAddresses((object[])o);
			});
		}

		[Obsolete("Please use Zennetia.SyraLor.GeoCoder")]
		public static GeocodeAddress[] GeoCodeExtended(GeoStreamRepository repository,
			string town,
			string state,
			string postcode,
			string streetnumber,
			Country country)
		{
			// The values are passed positionally, so their order must match the remote
			// GeoCodeExtended parameters.
			object[] retVal = (object[])repository.Invoke("Geocoder.ashx", "GeoCodeExtended", 
				                                        town, state, postcode, streetnumber, country);
			GeocodeAddress[] ret = new GeocodeAddress[retVal.Length];
			retVal.CopyTo(ret, 0);
			return ret;
		}

		[Obsolete("Please use Zennetia.SyraLor.GeoCoder")]
		public static GeocodeAddress[] GeoCodeExtendedTruncate(GeoStreamRepository repository,
			string addressLine,
			string town,
			string state,
			string postcode,
			Country country,
			int streetLimit)
		{
			object[] retVal = (object[])repository.Invoke("Geocoder.ashx", "GeoCodeExtendedTruncate", 
																	addressLine, town, state, postcode, country, streetLimit);
			GeocodeAddress[] ret = new GeocodeAddress[retVal.Length];
			retVal.CopyTo(ret, 0);
			return ret;
		}

		[Obsolete("Please use Zennetia.SyraLor.GeoCoder")]
		public static GeocodeAddress[] GeoCodeByCountry(GeoStreamRepository repository,
			string addressLine, Country country)
		{
			// Reuses the remote "GeoCode" name but with positional address and country values
			// instead of an args object.
			object[] retVal = (object[])repository.Invoke("Geocoder.ashx", "GeoCode", 
																	addressLine, country);
			GeocodeAddress[] ret = new GeocodeAddress[retVal.Length];
			retVal.CopyTo(ret, 0);
			return ret;

		}

		internal static GeocodeAddress[] GeoCodeWithMode(GeoStreamRepository repository,
			string addressLine, Country country, ExternalGeoCodeMode mode)
		{
			// Adds the mode as a third positional value; ConvertAddresses turns a null or empty
			// result into an empty array.
			object[] retVal = (object[])repository.Invoke("Geocoder.ashx", "GeoCode", 
																	addressLine, country, mode);
			return ConvertAddresses(retVal);
		}

		internal static GeocodeAddress[] StructuredGeoCodeFull(GeoStreamRepository repository,
				int geoCodeRevision,
				string streetName,
				string streetType,
				string streetDirectional,
				string streetnumber,
				string unitNumber,
				string town,
				string state,
				string postcode,
				Country country,
				int streetLimit)
		{
			// The eleven values are sent in this fixed order, starting with the revision number;
			// reordering them changes which remote parameter each one fills.
			object[] retVal = (object[])repository.Invoke("Geocoder.ashx", "StructuredGeoCode",
				geoCodeRevision, streetName, streetType, streetDirectional, streetnumber, unitNumber, town, state, postcode, country, streetLimit);
			return ConvertAddresses(retVal);
		}

		/// <summary>
		/// Returns a new zero-length array for null or empty input so callers can iterate without a
		/// null check. Otherwise it copies with a per-element type check: a 3-element object[] of
		/// GeocodeAddress gives a 3-element GeocodeAddress[].
		/// </summary>
		private static GeocodeAddress[] ConvertAddresses(object[] retVal)
		{
			if (retVal == null || retVal.Length == 0)
				return new GeocodeAddress[0];

			GeocodeAddress[] ret = new GeocodeAddress[retVal.Length];
			retVal.CopyTo(ret, 0);
			return ret;
		}

		[Obsolete("Please use Zennetia.SyraLor.GeoCoder")]
		public static GeocodeAddress[] GeoCodeTruncate(GeoStreamRepository repository,
				string addressLine,
				Country country,
				int streetLimit)
		{
			object[] retVal = (object[]) repository.Invoke("Geocoder.ashx", "GeoCodeTruncate", 
																	addressLine, country, streetLimit);
			GeocodeAddress[] ret = new GeocodeAddress[retVal.Length];
			retVal.CopyTo(ret, 0);

			return ret;
		}
		#endregion
		#region Reverse Geocode
		internal static Address ReverseGeoCode(GeoStreamRepository repository, LatLon point)
		{
			// "as" yields null instead of throwing when the result is not an Address.
			return repository.Invoke("Geocoder.ashx", "ReverseGeoCode", new object[] { point }) as Address;
		}

		internal static Address[] BulkReverseGeoCode(GeoStreamRepository repository, LatLon[] point)
		{
			// Sends all points as one batch in background mode.
			return BulkReverseGeoCodeResponses(repository, point, point.Length, true).Responses;
		}

		internal static BulkResponse<Address> BulkReverseGeoCodeResponses(GeoStreamRepository repository,
			LatLon[] point, int batchSize, bool background)
		{
			// Copies the points element by element into a new object[] to form the batch argument
			// array; BulkReverseGeoCodeFullResponses instead passes its array directly.
			object[] args = new object[point.Length];
			point.CopyTo(args, 0);

			Zennetia.SyraLor.GeoStream.JSONResponse[] response = repository.BatchInvoke("Geocoder.ashx", "ReverseGeoCode", batchSize, background, new object[][] { args });
			return BulkResponse<Address>.Create(response, delegate(object o)
			{
				// A direct cast, unlike the "as" in ReverseGeoCode: a non-null payload that is not
				// an Address throws InvalidCastException.
				return (Address)o;
			});
		}

		internal static GeoCodeFull ReverseGeoCodeFull(GeoStreamRepository repository, ReverseGeoCodeArgs point)
		{
			return repository.Invoke("Geocoder.ashx", "ReverseGeoCodeFull", new object[] { point }) as GeoCodeFull;
		}

		internal static GeoCodeFull[] BulkReverseGeoCodeFull(GeoStreamRepository repository, ReverseGeoCodeArgs[] point)
		{
			return BulkReverseGeoCodeFullResponses(repository, point, point.Length, true).Responses;
		}

		internal static BulkResponse<GeoCodeFull> BulkReverseGeoCodeFullResponses(GeoStreamRepository repository, ReverseGeoCodeArgs[] point, int batchSize, bool background)
		{
			// point is used as object[] through array covariance, which requires
			// ReverseGeoCodeArgs to be a reference type.
			Zennetia.SyraLor.GeoStream.JSONResponse[] response = repository.BatchInvoke("Geocoder.ashx", "ReverseGeoCodeFull",  batchSize, background, new object[][] { point });
			return BulkResponse<GeoCodeFull>.Create(response, delegate(object o)
			{
				return (GeoCodeFull)o;
			});
		}

		internal static LogicalStreetLink ReverseGeoCodeToLink(GeoStreamRepository repository, ReverseGeoCodeArgs point)
		{
			// "as" yields null when the result is not a LogicalStreetLink.
			return repository.Invoke("Geocoder.ashx", "ReverseGeoCodeToLink", new object[] { point }) as LogicalStreetLink;
		}
		#endregion
	}
}
