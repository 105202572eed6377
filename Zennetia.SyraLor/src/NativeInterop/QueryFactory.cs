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
				AutocompleteGeocoderArgs freeTextArgs = args as AutocompleteGeocoderArgs;
				return new FreeTextAddressQuery(freeTextArgs.Query, freeTextArgs.ExcludedResultTypes);
			}
			else if (args is StructuredAutocompleteGeocoderArgs)
			{
				StructuredAutocompleteGeocoderArgs structuredArgs = args as StructuredAutocompleteGeocoderArgs;
				StructuredAddressComponents components = new StructuredAddressComponents(structuredArgs);
				return new StructuredAddressQuery(components, args.ExcludedResultTypes);
			}
			else
				throw new NotSupportedException();
		}
	}
}
