/*
 * Builds a style that takes its name, version and JSON from another vector style and serializes
 * under its own JSONName. It supports neither reading back from JSON nor combining with
 * supplements.
 */
using System;
using System.Collections.Generic;
using NativeInterop;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Serialization;

namespace Zennetia.SyraLor.Mapping.VectorStyles
{
	[Unobfuscated]
	internal class JsonFileStyleVersion : VectorStyleVersionBase
	{
		/// <summary>
		/// Json is assigned by reference, so this object and the source style share the same
		/// JSONObject instance.
		/// </summary>
		public JsonFileStyleVersion(VectorStyleVersionBase style) {
			Name = style.Name;
			Version = style.Version;
			Json = style.Json;
		}

		public override string JSONName {
			get { return "__JsonFileStyleVersion"; }
		}

		/// <summary>
		/// Writes three entries, name, version and the JSON definition, under the keys that the
		/// base classes define.
		/// </summary>
		public override JSONObject ToJSON() {
			return new JSONObject {
				{ NameKey, Name },
				{ VersionKey, Version },
				{ JsonKey, new JSONObject(Json)}
			};
		}

		public override void FromJSON(JSONObject source) {
			throw new NotImplementedException();
		}

	    /// <summary>
	    /// Rejects every supplement without checking it, and sets message for the caller to report.
	    /// </summary>
	    public override bool CanCombine(IStyleSupplement supplement, out string message)
	    {
	        message = "Cannot combine any supplements with deprecated JsonFileStyleVersion style";
	        return false;
	    }

	    public override IMapStyleSupplement Combine(List<IStyleSupplement> supplements)
	    {
	        throw new NotImplementedException();
	    }
	}
}
