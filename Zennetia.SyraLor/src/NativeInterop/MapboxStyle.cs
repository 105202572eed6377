using System;
using System.Collections.Generic;
using System.IO;
using Zennetia.SyraLor.Mapping.VectorStyles;
using Zennetia.SyraLor.Nii.JSON;

namespace NativeInterop
{
	/// <summary>
	/// A vector style in the Mapbox style format, read from a file named by its version
	/// ("2.1.0.json"). Supplements made for this style add their tile source under their own name
	/// to "sources" and their layers to the end of "layers".
	/// </summary>
	internal class MapboxStyle : VectorStyleVersionBase
	{
		const string SourcesKey = "sources";
		const string LayersKey = "layers";

		public MapboxStyle(string name, string path)
			: base(name, path)
		{
			Version = VectorStyleVersion.Parse(Path.GetFileNameWithoutExtension(path));
		}

		MapboxStyle(MapboxStyle style, JSONObject json)
		{
			Name = style.Name;
			Version = style.Version;
			Json = json;
			serializationStrategy = new JsonSerializationStrategy(Json);
		}

		public override bool CanCombine(IStyleSupplement supplement, out string message)
		{
			if (!(supplement is MapboxSupplement))
			{
				message = string.Format("Supplement '{0}' is not a Mapbox supplement", supplement.Name);
				return false;
			}
			if (supplement.Variant != Name)
			{
				message = string.Format("Supplement '{0}' is made for style '{1}', not '{2}'", supplement.Name, supplement.Variant, Name);
				return false;
			}
			message = null;
			return true;
		}

		public override IMapStyleSupplement Combine(List<IStyleSupplement> supplements)
		{
			var json = new JSONObject(Json.ToString());
			var sources = json.has(SourcesKey) ? (JSONObject)json[SourcesKey] : new JSONObject();
			var layers = json.has(LayersKey) ? (JsonArray)json[LayersKey] : new JsonArray();
			foreach (IStyleSupplement supplement in supplements)
			{
				string message;
				if (!CanCombine(supplement, out message)) throw new InvalidOperationException(message);
				var mapbox = (MapboxSupplement)supplement;
				sources.put(mapbox.Name, mapbox.TileJson);
				foreach (object layer in mapbox.Layers.Values) layers.Add(layer);
			}
			json.put(SourcesKey, sources);
			json.put(LayersKey, layers);
			return new MapboxStyle(this, json);
		}

		public override Zennetia.SyraLor.Serialization.JSONObject ToJSON()
		{
			return new Zennetia.SyraLor.Serialization.JSONObject
			{
				{ StyleNameKey, Name },
				{ JsonKey, Json.ToString() }
			};
		}

		public override void FromJSON(Zennetia.SyraLor.Serialization.JSONObject source)
		{
			throw new NotSupportedException("Mapbox styles are read from their files.");
		}
	}
}
