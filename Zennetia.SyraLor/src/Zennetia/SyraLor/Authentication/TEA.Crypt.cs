namespace Zennetia.SyraLor.Authentication {
    // The cipher itself: TEA (Tiny Encryption Algorithm, 32 cycles) on each whole 8-byte block
    // of the data, in place, with the 16-byte key as four little-endian words. Bytes after the
    // last whole block are left as they are.
    public partial class TEA {
        private const uint Delta = 0x9E3779B9;
        private const int Cycles = 32;

        private static unsafe void EncryptData(byte[] data, byte[] key) {
            fixed (byte* d = data)
            fixed (byte* k = key) {
                uint* kw = (uint*)k;
                for (int block = 0; block + 8 <= data.Length; block += 8) {
                    uint* v = (uint*)(d + block);
                    uint v0 = v[0], v1 = v[1], sum = 0;
                    for (int i = 0; i < Cycles; i++) {
                        sum += Delta;
                        v0 += ((v1 << 4) + kw[0]) ^ (v1 + sum) ^ ((v1 >> 5) + kw[1]);
                        v1 += ((v0 << 4) + kw[2]) ^ (v0 + sum) ^ ((v0 >> 5) + kw[3]);
                    }
                    v[0] = v0;
                    v[1] = v1;
                }
            }
        }

        private static unsafe void DecryptData(byte[] data, byte[] key) {
            fixed (byte* d = data)
            fixed (byte* k = key) {
                uint* kw = (uint*)k;
                for (int block = 0; block + 8 <= data.Length; block += 8) {
                    uint* v = (uint*)(d + block);
                    uint v0 = v[0], v1 = v[1], sum = unchecked(Delta * Cycles);
                    for (int i = 0; i < Cycles; i++) {
                        v1 -= ((v0 << 4) + kw[2]) ^ (v0 + sum) ^ ((v0 >> 5) + kw[3]);
                        v0 -= ((v1 << 4) + kw[0]) ^ (v1 + sum) ^ ((v1 >> 5) + kw[1]);
                        sum -= Delta;
                    }
                    v[0] = v0;
                    v[1] = v1;
                }
            }
        }
    }
}
