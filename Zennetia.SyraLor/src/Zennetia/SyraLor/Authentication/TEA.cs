/*
 * Takes its 16-byte key from a Guid and passes data arrays with that key to EncryptData or
 * DecryptData. AuthTokenCodec reads the array back after the call, so it relies on the array being
 * changed in place. Both directions must use the same Guid.
 */
namespace Zennetia.SyraLor.Authentication {
    public partial class TEA {
        private byte[] key;

        public TEA(System.Guid Password) {
            key = Password.ToByteArray();
        }

        /// <summary>
        /// Copies count bytes forward from source to destination, and a count of zero copies
        /// nothing.
        /// </summary>
        private unsafe void CopyBytes(byte* destination, byte* source, int count) {
            while (count-- != 0) {
                *destination++ = *source++;
            }
        }

        private unsafe void FillBytes(byte* destination, byte value, int count) {
            while (count-- != 0) {
                *destination++ = value;
            }
        }

        public void Encrypt(byte[] data) {
            EncryptData(data, key);
        }

        public void Decrypt(byte[] data) {
            DecryptData(data, key);
        }
    }
}
