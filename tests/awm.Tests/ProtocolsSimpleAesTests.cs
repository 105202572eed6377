using System;
using System.Security.Cryptography;
using Xunit;
using zalnetec.awm.Protocols;

namespace awm.Tests
{
    public class ProtocolsSimpleAesTests
    {
        [Fact]
        public void StoredAccountPasswordDecryptsToWhatWasEntered()
        {
            // As the login window stores and restores a remembered password.
            var stored = Convert.ToBase64String(new SimpleAES().Encrypt("Geheim-äöü 123", SimpleAES.KEY));

            Assert.NotEqual("Geheim-äöü 123", stored);
            Assert.Equal("Geheim-äöü 123", new SimpleAES().Decrypt(Convert.FromBase64String(stored), SimpleAES.KEY));
        }

        [Fact]
        public void WrongKeyOrTamperedTextFails()
        {
            var encrypted = new SimpleAES().Encrypt("Geheim", SimpleAES.KEY);
            var otherKey = new byte[32];
            otherKey[0] = 1;
            Assert.Throws<CryptographicException>(() => new SimpleAES().Decrypt(encrypted, otherKey));

            encrypted[encrypted.Length - 1] ^= 0x55;
            Assert.Throws<CryptographicException>(() => new SimpleAES().Decrypt(encrypted, SimpleAES.KEY));
            Assert.Throws<CryptographicException>(() => new SimpleAES().Decrypt(new byte[5], SimpleAES.KEY));
        }
    }
}
