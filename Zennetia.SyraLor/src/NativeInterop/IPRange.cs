/*
 * Holds an address with a prefix length and tests whether another address falls inside it by
 * comparing the leading prefix bits byte by byte. When one side is IPv4 and the other IPv6, the
 * IPv4 bytes are turned into the IPv4-mapped IPv6 form (ten zero bytes, two 0xff bytes, then the
 * address), so the comparison runs over 16 bytes.
 */
namespace NativeInterop {
    internal class IPRange {
        private System.Net.IPAddress address;
        private uint mask;

        public IPRange(System.Net.IPAddress address, uint mask) {
            this.address = address;
            this.mask = mask;
        }

        private static byte[] ToIPv6Bytes(byte[] ipv4Bytes) {
            byte[] result = new byte[16];
            for (int b = 0; b < 12; b++) {
                result[b] = (byte)(b < 10 ? 0 : 0xff);
            }
            for (int c = 0; c < 4; c++) {
                result[12 + c] = ipv4Bytes[c];
            }
            return result;
        }

        public bool Contains(System.Net.IPAddress other) {
            // A zero prefix matches every address of either family.
            if (mask == 0) {
                return true;
            }
            byte[] own = address.GetAddressBytes();
            uint effectiveMask = mask;
            byte[] theirs = other.GetAddressBytes();
            if (theirs.Length != own.Length) {
                // An IPv4 candidate against an IPv6 range keeps the range's own mask, which
                // already counts IPv6 bits.
                if (theirs.Length == 4 && own.Length == 16) {
                    theirs = ToIPv6Bytes(theirs);
                } else if (theirs.Length == 16 && own.Length == 4) {
                    own = ToIPv6Bytes(own);
                    // The prefix moves past the 12 mapping bytes, so a /24 IPv4 range becomes /120
                    // in IPv6 terms.
                    effectiveMask += 96;
                } else {
                    return false;
                }
            }
            for (int c = 0; c < own.Length; c++) {
                // Counts the prefix bits that fall in byte c, clamped to 0..8. With mask 20, bytes
                // 0 and 1 get 8 bits, byte 2 gets 4 and byte 3 gets 0, which ends the loop.
                int bits = System.Math.Min(System.Math.Max(0, (int)effectiveMask - c * 8), 8);
                if (bits == 0) {
                    break;
                }
                // Keeps the top bits of the byte: bits = 4 gives 0xF0.
                int byteMask = ((1 << bits) - 1) << (8 - bits);
                if ((own[c] & byteMask) != (theirs[c] & byteMask)) {
                    return false;
                }
            }
            return true;
        }

        public static IPRange Parse(string text) {
            string[] parts = text.Split("/".ToCharArray());
            System.Net.IPAddress parsedAddress = System.Net.IPAddress.Parse(parts[0]);
            // Without a "/" part the prefix defaults to the whole address, 32 for IPv4 or 128 for
            // IPv6, so the range is a single host.
            uint parsedMask = (uint)(parsedAddress.GetAddressBytes().Length * 8);
            if (parts.Length > 1) {
                parsedMask = uint.Parse(parts[1]);
            }
            return new IPRange(parsedAddress, parsedMask);
        }

        public System.Net.IPAddress Address {
            get {
                return address;
            }
        }

        public uint Mask {
            get {
                return mask;
            }
        }

        /// <summary>
        /// Formats as address/prefix, the same form Parse reads.
        /// </summary>
        public override string ToString() {
            return string.Format("{0}/{1}", address, mask);
        }
    }
}
