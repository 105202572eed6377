using System;
using Zennetia.SyraLor.Mapping.VectorStyles;
using Zennetia.SyraLor.Nii.JSON;

namespace NativeInterop
{
	/// <summary>
	/// One variant of a supplement in the Mapbox style format: the tile source (TileJSON), the
	/// layers drawn from it, the sprite, and the tokens a client must supply.
	/// </summary>
	internal class MapboxSupplement : StyleDocument, IStyleSupplement
	{
		public MapboxSupplement(string name, string description, string variant, JSONObject tileJson,
			JsonArray layers, VectorStyleVersion version, string sprite, JsonArray tokens)
		{
			Name = name;
			Description = description;
			Variant = variant;
			TileJson = tileJson;
			Layers = layers;
			Version = version;
			Sprite = sprite;
			Tokens = tokens;
		}

		public string Variant { get; private set; }

		public string Description { get; private set; }

		internal JSONObject TileJson { get; private set; }

		internal JsonArray Layers { get; private set; }

		internal string Sprite { get; private set; }

		internal JsonArray Tokens { get; private set; }

		public SupplementMetadata Metadata
		{
			get { return new SupplementMetadata(Name, Variant, Version, Description); }
		}

		public override string JSONName
		{
			get { return "__MapboxSupplement"; }
		}

		public override Zennetia.SyraLor.Serialization.JSONObject ToJSON()
		{
			return new Zennetia.SyraLor.Serialization.JSONObject
			{
				{ "name", Name },
				{ "variant", Variant },
				{ "version", Version },
				{ "description", Description },
				{ "tilejson", TileJson.ToString() },
				{ "layers", Layers.ToString() },
				{ "sprite", Sprite },
				{ "tokens", Tokens == null ? null : Tokens.ToString() }
			};
		}

		public override void FromJSON(Zennetia.SyraLor.Serialization.JSONObject source)
		{
			throw new NotSupportedException("Supplements are read from vectorsupplement.config.");
		}
	}
}
