/*
 * Looks up the records stored for a link ID in the "adas.gbd" index and turns each one into an
 * AdasInfo holding points and slope values. The BTree query calls the callback once for each
 * matching record. The callback appends to a list captured from QueryLink, which is returned as an
 * array.
 */
namespace Zennetia.SyraLor.Adas {
    public static class AdasQuery {
        public static AdasInfo[] QueryLink(ulong linkid) {
            System.Collections.Generic.List<AdasInfo> results = new System.Collections.Generic.List<AdasInfo>();
            Zennetia.SyraLor.Indexes.BTreeResult callback = new Zennetia.SyraLor.Indexes.BTreeResult(
                delegate(System.IntPtr key, System.IntPtr record, object state) {
                    // The record holds a 16-bit point count followed by 12 bytes per point: an
                    // 8-byte coordinate and a 4-byte slope. Point i therefore starts at offset 2 +
                    // 12·i.
                    ushort count = (ushort)
                        System.Runtime.InteropServices.Marshal.ReadInt16(record);
                    ulong[] coordinates = new ulong[count];
                    float[] slopes = new float[count];
                    for (int i = 0; i < count; i++) {
                        coordinates[i] = (ulong)
                            System.Runtime.InteropServices.Marshal.ReadInt64(record, 2 + 12 * i);
                        int slope = System.Runtime.InteropServices.Marshal.ReadInt32(record,
                            10 + 12 * i);
                        // Slopes are stored as thousandths offset by 180. A raw value of 180000
                        // decodes to 0, and a raw 0 decodes to −180.
                        slopes[i] = slope / 1000f - 180;
                    }
                    results.Add(new AdasInfo(linkid, coordinates, slopes));
                });

            Zennetia.SyraLor.Indexes.BTree tree = new Zennetia.SyraLor.Indexes.BTree("adas.gbd");
            tree.Query(linkid, callback, null);
            // Returns an empty array when no record matches the link ID.
            return results.ToArray();
        }
    }

    public class AdasInfo {
        private ulong linkId;
        private float[] slopes;
        private LatLon[] points;

        internal AdasInfo(ulong linkId, ulong[] coordinates, float[] slopes) {
            LinkID = linkId;
            // Each packed coordinate becomes a LatLon, and Points and Slopes share the same
            // indices.
            Points = new LatLon[coordinates.Length];
            for (int i = 0; i < coordinates.Length; i++) {
                Points[i] = new LatLon(coordinates[i]);
            }
            Slopes = slopes;
        }

        public ulong LinkID {
            get {
                return linkId;
            }

            private set {
                linkId = value;
            }
        }

        public float[] Slopes {
            get {
                return slopes;
            }

            private set {
                slopes = value;
            }
        }

        public LatLon[] Points {
            get {
                return points;
            }

            private set {
                points = value;
            }
        }
    }
}
