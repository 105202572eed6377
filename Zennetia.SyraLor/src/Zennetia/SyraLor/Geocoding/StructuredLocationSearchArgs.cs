/*
 * Carries the fields of a structured location search on top of the shared base arguments, each
 * field optional and marked for serialization; ToString gives a compact listing of whichever
 * fields are filled in.
 */
namespace Zennetia.SyraLor.Geocoding {
	using System.Collections.Generic;
	using Zennetia.SyraLor.Internal;

	[JSONSerializable]
	public class StructuredLocationSearchArgs : LocationSearchBaseArgs {
		[Serialize, OptionalMember]
		public string Units { get; set; }
		[Serialize, OptionalMember]
		public string StreetNumber { get; set; }
		[Serialize, OptionalMember]
		public string CrossStreet { get; set; }
		[Serialize, OptionalMember]
		public string StreetName { get; set; }
		[Serialize, OptionalMember]
		public string[] Subregions { get; set; }
		[Serialize, OptionalMember]
		public string[] Regions { get; set; }
		[Serialize, OptionalMember]
		public string Postcode { get; set; }
		public StructuredLocationSearchArgs() {
		}
		/// <summary>
		/// Skips null or empty fields and arrays, joins array items with spaces and entries with
		/// commas, so StreetName X plus Postcode Y gives [StreetName: X, Postcode: Y]; with nothing
		/// set the result is [].
		/// </summary>
		public override string ToString() {
			List<string> list = new List<string>();
			if (!string.IsNullOrEmpty(this.Units)) {
				list.Add("Units: " + this.Units);
			}
			if (!string.IsNullOrEmpty(this.StreetNumber)) {
				list.Add("StreetNumber: " + this.StreetNumber);
			}
			if (!string.IsNullOrEmpty(this.CrossStreet)) {
				list.Add("CrossStreet: " + this.CrossStreet);
			}
			if (!string.IsNullOrEmpty(this.StreetName)) {
				list.Add("StreetName: " + this.StreetName);
			}
			if (!ArrayUtils.IsNullOrEmpty(this.Subregions)) {
				list.Add("Subregions: " + string.Join(" ", this.Subregions));
			}
			if (!ArrayUtils.IsNullOrEmpty(this.Regions)) {
				list.Add("Regions: " + string.Join(" ", this.Regions));
			}
			if (!string.IsNullOrEmpty(this.Postcode)) {
				list.Add("Postcode: " + this.Postcode);
			}
			return "[" + string.Join(", ", list.ToArray()) + "]";
		}
	}
}
