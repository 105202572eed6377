using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Mapping.VectorStyles
{
	/// <summary>
	/// What a client is told about one supplement variant: which supplement, variant and version
	/// it is, and its description.
	/// </summary>
	[JSONSerializable]
	public class SupplementMetadata
	{
		[Serialize]
		public string Name;

		[Serialize]
		public string Variant;

		[Serialize]
		public VectorStyleVersion Version;

		[Serialize]
		public string Description;

		public SupplementMetadata()
		{
		}

		internal SupplementMetadata(string name, string variant, VectorStyleVersion version, string description)
		{
			Name = name;
			Variant = variant;
			Version = version;
			Description = description;
		}
	}
}
