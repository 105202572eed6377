using System;
using Zennetia.SyraLor.Geocoding;

namespace NativeInterop
{
	/// <summary>
	/// This class creates the query matching the given autocomplete geocoder arguments: a free text query for
	/// unstructured arguments and a structured address query for structured arguments.
	/// </summary>
	internal static class QueryFactory
	{
		public static AutocompleteQuery Create(AutocompleteGeocoderBaseArgs args)
		{
			// Plain arguments give a free text query. Structured arguments are first converted
			// into address components. Any other argument type is not supported.
			if(args is AutocompleteGeocoderArgs)
			{
				AutocompleteGeocoderArgs args1 = args as AutocompleteGeocoderArgs;
				return new FreeTextAddressQuery(args1.Query, args1.ExcludedResultTypes);
			}
			else if (args is StructuredAutocompleteGeocoderArgs)
			{
				StructuredAutocompleteGeocoderArgs args1 = args as StructuredAutocompleteGeocoderArgs;
				StructuredAddressComponents components = new StructuredAddressComponents(args1);
				return new StructuredAddressQuery(components, args.ExcludedResultTypes);
			}
			else
				throw new NotSupportedException();
		}
	}
}
