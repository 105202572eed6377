using System;

namespace Zennetia.SyraLor
{
	/// <summary>
	/// The auxiliary map styles a basemap can be drawn in besides the flat one.
	/// </summary>
	public enum AuxiliaryMapStyle
	{
		Base,
		Labels,
		Roads,
	}

	/// <summary>
	/// One layer of a basemap: index 0 is the flat basemap, index i &gt; 0 the auxiliary style
	/// (AuxiliaryMapStyle)(i - 1). The default value is the flat layer.
	/// </summary>
	public struct BasemapLayer
	{
		readonly int index;

		BasemapLayer(int index)
		{
			this.index = index;
		}

		public static BasemapLayer FromIndex(int index)
		{
			if (index < 0) throw new ArgumentOutOfRangeException("index");
			return new BasemapLayer(index);
		}

		/// <summary>
		/// Reads an auxiliary style name (case ignored); null or empty gives the flat layer.
		/// </summary>
		public static BasemapLayer Parse(string auxiliaryStyle)
		{
			if (string.IsNullOrEmpty(auxiliaryStyle)) return new BasemapLayer();
			AuxiliaryMapStyle style;
			if (!Enum.TryParse(auxiliaryStyle, true, out style) || !Enum.IsDefined(typeof(AuxiliaryMapStyle), style))
				throw new ArgumentException("Unknown auxiliary layer: " + auxiliaryStyle, "auxlayer");
			return new BasemapLayer((int)style + 1);
		}

		public int Index { get { return index; } }

		public bool IsAuxiliaryLayer { get { return index > 0; } }

		public AuxiliaryMapStyle AuxiliaryLayer
		{
			get
			{
				if (!IsAuxiliaryLayer) throw new InvalidOperationException("The flat basemap layer has no auxiliary style.");
				return (AuxiliaryMapStyle)(index - 1);
			}
		}

		public override string ToString()
		{
			return IsAuxiliaryLayer ? AuxiliaryLayer.ToString() : "flat";
		}
	}
}
