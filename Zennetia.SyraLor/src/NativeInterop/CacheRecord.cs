/*
 * Groups one record's fields (source span, key, address metadata, scores, owning street set), with
 * a cacheable flag that can override the span's own finality.
 */
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor.Internal;

namespace NativeInterop {
	class CacheRecord {
		
		public uint Revision;
		public AddressMatcher.NodeSpan Source;
		public uint Length;
		public string Key;
		public StreetAddress Metadata;
		public List<MatchScore> Items;
		public StreetSet Owner;
		public ushort Priority;
		private bool _isCacheableOverride;
		private bool _hasCacheableOverride;
		public bool IsEnabled = true;
		
		/// <summary>
		/// Returns Source.IsFinal until the setter first runs. After that the stored value wins,
		/// even false, because no code here clears _hasCacheableOverride.
		/// </summary>
		public bool IsCacheable {
			get { return _hasCacheableOverride ? _isCacheableOverride : Source.IsFinal; }
			set {
				_isCacheableOverride = value;
				_hasCacheableOverride = true;
			}
		}
		
	}
}
