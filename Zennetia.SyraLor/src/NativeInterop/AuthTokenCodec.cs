/*
 * Packs a user ID, an IPv4 range and an expiry time into 16 bytes, encrypts them with a Guid key
 * through TEA and returns the result as a Guid token, and DecryptToken reverses the same layout.
 * Bytes 0–3 hold minutes since the epoch (little-endian), bytes 4–7 the address, byte 8 the mask
 * and bytes 9–15 the user ID. Encoder and decoder must keep this layout in step and use the same
 * key.
 */
namespace NativeInterop {
    internal class AuthTokenCodec {
        private System.Guid key;
        /// <summary>
        /// Expiry is stored relative to this epoch, and a record timestamped before it is rejected.
        /// </summary>
        private System.DateTime epoch = new System.DateTime(2008, 1, 1);
        /// <summary>
        /// 600,000,000 ticks of 100 ns make one minute, so expiry is kept in whole minutes,
        /// truncated toward the epoch.
        /// </summary>
        private long ticksPerUnit = 600000000L;

        public AuthTokenCodec(string key) {
            this.key = new System.Guid(key);
        }

        public AuthTokenCodec(System.Guid key) {
            this.key = key;
        }

        /// <summary>
        /// This is 2^56 − 1, the largest ID that fits the seven bytes reserved for it in the token.
        /// </summary>
        public static ulong MaxUserId {
            get {
                return 72057594037927935ul;
            }
        }

        public static System.Guid NewKey() {
            return System.Guid.NewGuid();
        }

        public System.Guid EncryptToken(ActivityRecord record) {
            if (record.Id > 72057594037927935ul) {
                throw new Zennetia.SyraLor.GeoStream.Authentication.AuthenticationException("Username must be less than 0x100000000000000");
            }
            if (record.Kind.Mask > 32) {
                throw new Zennetia.SyraLor.GeoStream.Authentication.AuthenticationException("IPRange.Mask must be less or equal to 32");
            }
            byte[] data = new byte[16];
            // Integer division drops the remainder. For example, a timestamp one day and 30
            // seconds after the epoch gives 1440 units.
            long units = (record.Timestamp - epoch).Ticks / ticksPerUnit;
            if (units < 0) {
                throw new Zennetia.SyraLor.GeoStream.Authentication.AuthenticationException(string.Format("auth.ValidTill ({0}) is before the epoch ({1})", record.Timestamp, epoch));
            }
            // Clamped so the value fits the four bytes it is written into, which is about 8,000
            // years of minutes.
            if (units > 4294967295) {
                units = 4294967295;
            }
            for (int f = 0; f < 4; f++) {
                int shift = 8 * f;
                data[f] = (byte)((units & (255 << shift)) >> shift);
            }
            // Only the first four address bytes are stored, which is a whole IPv4 address.
            byte[] addressBytes = record.Kind.Address.GetAddressBytes();
            for (int h = 0; h < 4; h++) {
                data[4 + h] = addressBytes[h];
            }
            data[8] = (byte)record.Kind.Mask;
            for (int i = 0; i < 7; i++) {
                int shift = 8 * i;
                data[9 + i] = (byte)((record.Id & (255ul << shift)) >> shift);
            }
            Zennetia.SyraLor.Authentication.TEA tea = new Zennetia.SyraLor.Authentication.TEA(key);
            tea.Encrypt(data);
            // Guid(byte[]) needs exactly 16 bytes, which the layout fills completely.
            return new System.Guid(data);
        }

        public ActivityRecord DecryptToken(System.Guid token) {
            byte[] data = new byte[16];
            // ToByteArray gives back bytes in the same order that Guid(byte[]) took them in
            // EncryptToken, so the layout round-trips.
            token.ToByteArray().CopyTo(data, 0);
            Zennetia.SyraLor.Authentication.TEA tea = new Zennetia.SyraLor.Authentication.TEA(key);
            tea.Decrypt(data);
            long units = 0;
            for (int i = 0; i < 4; i++) {
                units |= (long)data[i] << 8 * i;
            }
            // Seconds lost to truncation when the token was encoded are not restored.
            System.DateTime validTill = epoch + new System.TimeSpan(units * ticksPerUnit);
            byte[] addressBytes = new byte[4];
            for (int l = 0; l < 4; l++) {
                addressBytes[l] = data[4 + l];
            }
            // Only the low six bits of byte 8 are kept as the mask.
            uint mask = data[8] & 63u;
            ulong userId = 0;
            for (int m = 0; m < 7; m++) {
                userId |= (ulong)data[9 + m] << 8 * m;
            }
            // The decoded address is always IPv4, because only four bytes were stored.
            NativeInterop.IPRange range = new NativeInterop.IPRange(new System.Net.IPAddress(addressBytes), mask);
            return new ActivityRecord(userId, range, validTill);
        }
    }
}
