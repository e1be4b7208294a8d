using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using OWN.Common;
using Xunit;

namespace Galsarel.Tests
{
    public class OWNCommonTests
    {
        // The handshake writes bytes as decimal text: each hex digit as two decimal digits.
        static string DecimalText(byte[] bytes) => string.Concat(bytes.Select(b => $"{b >> 4:00}{b & 15:00}"));
        static string HexOfDecimalText(string text) => string.Concat(Enumerable.Range(0, text.Length / 2).Select(i => int.Parse(text.Substring(i * 2, 2)).ToString("x")));
        static string Hex(byte[] bytes) => Convert.ToHexString(bytes).ToLowerInvariant();

        // A thermostat that hands a 20-byte Ra (SHA1; the job tests' thermostat uses SHA256), and one that
        // cannot prove the password.
        [Fact]
        public void ClientDigestAndServerProofFollowTheHandshake()
        {
            var alg = cSHASupport.SupportedShaAlg.SHA1;
            Func<string, byte[]> sha = s => SHA1.HashData(Encoding.UTF8.GetBytes(s));
            var support = new cSHASupport();
            string ra = DecimalText(RandomNumberGenerator.GetBytes(20));
            string rb = "", digest = "";

            Assert.True(support.MakeSHA(alg, "12345", cSHASupport.lccA_Str, cSHASupport.lccB_Str, ra, ref rb, ref digest));

            string pwdHash = Hex(sha("12345"));
            string rbHex = HexOfDecimalText(rb);
            Assert.Equal(DecimalText(sha(HexOfDecimalText(ra) + rbHex + cSHASupport.lccA_Str + cSHASupport.lccB_Str + pwdHash)), digest);

            string serverProof = DecimalText(sha(HexOfDecimalText(ra) + rbHex + pwdHash));
            Assert.True(support.EvalueteSHA(alg, "12345", ra, rb, serverProof));
            Assert.False(support.EvalueteSHA(alg, "54321", ra, rb, serverProof));
        }

        // The older login, a welcome that carries a nonce's operation (the job tests' thermostat asks for the HMAC one).
        [Fact]
        public void NoncePasswordAppliesEachStepOfTheOperation()
        {
            var crypt = new cCrypt();
            Assert.Equal("4244438895", crypt.BuildCrypt("1234567890", "12345"));
            Assert.Equal("4291821510", crypt.BuildCrypt("0987", "12345"));
        }
    }
}
