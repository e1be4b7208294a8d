/*
 * Computes and checks SHA-1 or SHA-256 challenge digests through PCLCrypto. MakeSHA turns the
 * peer's random into hex and creates its own random of digest length. It hashes the joined hex of
 * both randoms, two caller strings and the hex password hash, then returns the new random and the
 * digest. EvalueteSHA rebuilds a digest from both randoms and the password hash and compares it.
 * Randoms and digests travel as decimal text where each hex digit becomes two decimal digits, so
 * byte 0xAF is written 1015.
 */
using System;
using System.Globalization;
using System.Text;

using PCLCrypto;

namespace OWN.Common
{
    public class cSHASupport
    {
        /// <summary>
        /// SHA256 is another name for SHA2; Undefined or any other value makes Hash_SHA throw
        /// ArgumentOutOfRangeException, which both public checks catch and report as false.
        /// </summary>
        public enum SupportedShaAlg
        {
            Undefined = -1,
            SHA1 = 1,
            SHA2 = 2,
            SHA256 = SHA2
        }

        public const string lccA_Str = "736F70653E";
        public const string lccB_Str = "636F70653E";

        public bool MakeSHA(SupportedShaAlg alg,
                            string PwdOpen, string A_Str, string B_Str,
                            string Ra_dec_chars, ref string Rb_dec_chars, ref string HashString)
        {
            try
            {
                string Ra_hex_chars = ToHexTextVersion(Ra_dec_chars);

                int numByte = 0;
                if (alg == SupportedShaAlg.SHA1)
                {
                    // numByte is one less than the digest length, so the random below is 20 bytes
                    // for SHA-1 and 32 for SHA-256, matching the digest size.
                    numByte = 19;
                }
                else if (alg == SupportedShaAlg.SHA2)
                {
                    numByte = 31;
                }

                //create random
                byte[] Rb_byte = GenerateRandom(numByte + 1);
                // Rb_dec_chars is set before hashing, so a later failure still leaves the new
                // random in the caller's variable; if GenerateRandom returned null, this
                // conversion throws and the method returns false with Rb unchanged.
                string Rb_hex_chars = ToHexTextVersion(Rb_byte);
                Rb_dec_chars = ToDecimalTextVersion(Rb_byte);

                //create hash
                string hashPwdOpen = Hash_SHA_ToStr(PwdOpen, alg);

                // A peer must join the same parts in this order: Ra hex, Rb hex, A_Str, B_Str,
                // then the lowercase hex password hash; hashing runs over the UTF-8 bytes of that
                // text.
                string[] valToHash = { Ra_hex_chars, Rb_hex_chars, A_Str, B_Str, hashPwdOpen };

                string concatenatoStr = string.Join("", valToHash);

                byte[] t_shaInput = new byte[numByte];
                t_shaInput = Hash_SHA(concatenatoStr, alg);

                HashString = ToDecimalTextVersion(t_shaInput);

                return true;
            }
            catch
            {
                return false;
            }
        }


        public bool EvalueteSHA(SupportedShaAlg alg,
                                string PwdOpen,
                                string Ra_dec_chars, string Rb_dec_chars, string Digest)
        {
            try
            {
                int numByte = 0;
                if (alg == SupportedShaAlg.SHA1)
                {
                    numByte = 19;
                }
                else if (alg == SupportedShaAlg.SHA2)
                {
                    numByte = 31;
                }


                var pwd_str = Hash_SHA_ToStr(PwdOpen, alg);
                string sRa = ToHexTextVersion(Ra_dec_chars);
                string sRb = ToHexTextVersion(Rb_dec_chars);

                // Only the two randoms and the password hash are joined here, without A_Str and
                // B_Str, so a digest that MakeSHA produced from the same values does not match.
                string[] valToHash = { sRa, sRb, pwd_str };

                string concatenatoStr = string.Join("", valToHash);

                byte[] t_shaInput = new byte[numByte];
                t_shaInput = Hash_SHA(concatenatoStr, alg);

                // Comparison is exact string equality on the decimal text, so Digest must keep its
                // leading zeros and full length: 80 digits for SHA-1 or 128 for SHA-256.
                if (ToDecimalTextVersion(t_shaInput) == Digest)
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        internal string ToHexTextVersion(byte[] input)
        {
            var hexTextString = new StringBuilder();

            for (int i = 0; i < input.Length; i++)
            {
                String hexa = input[i].ToString("x").PadLeft(2, '0');
                hexTextString.Append(hexa[0]);
                hexTextString.Append(hexa[1]);
            }
            return hexTextString.ToString();
        }

        internal string ToHexTextVersion(string input)
        {
            var hexTextString = new StringBuilder();

            int length = input.Length;
            for (int i = 0; i < length; i += 2)
            {
                // Each pair of decimal digits becomes one hex digit, so 1015 gives a then f, that
                // is af. Pairs above 15 yield two hex characters, and an odd length throws
                // IndexOutOfRangeException, which the public methods catch.
                int val = int.Parse(new string(new char[] { input[i], input[i + 1] }));
                string hexVal = val.ToString("x");

                hexTextString.Append(hexVal);
            }

            return hexTextString.ToString();
        }

        internal string ToDecimalTextVersion(byte[] input)
        {
            var hexTextString = new StringBuilder();

            for (int i = 0; i < input.Length; i++)
            {
                String hexa = input[i].ToString("x").PadLeft(2, '0');

                char c1 = hexa[0];
                char c2 = hexa[1];

                // Each hex character becomes its value 0 to 15 written as two decimal digits, so
                // one byte takes four characters.
                int numc1 = int.Parse(c1.ToString(), NumberStyles.HexNumber);
                int numc2 = int.Parse(c2.ToString(), NumberStyles.HexNumber);

                hexTextString.Append(numc1.ToString().PadLeft(2, '0'));
                hexTextString.Append(numc2.ToString().PadLeft(2, '0'));
            }

            return hexTextString.ToString();
        }

        internal byte[] ToBytesArray(string input)
        {
            byte[] output = new byte[input.Length / 4];
            int length = input.Length;
            int index = 0;

            // Reads four characters per byte, the reverse of ToDecimalTextVersion: 1015 gives x 10
            // and y 15, hex a and f, byte 0xAF. Input whose length is not a multiple of four
            // throws at the last group.
            for (int i = 0; i < length; i += 4)
            {
                int x = int.Parse(new string(new char[] { input[i], input[i + 1] }));
                string fSecondoByteStr = x.ToString("x");

                int y = int.Parse(new string(new char[] { input[i + 2], input[i + 3] }));
                string sSecondoByteStr = y.ToString("x");

                int out_val = int.Parse(fSecondoByteStr + sSecondoByteStr, NumberStyles.HexNumber);

                output[index] = (byte)out_val;

                index++;
            }
            return output;
        }

        internal byte[] Hash_SHA(string inputStr, SupportedShaAlg alg)
        {
            return Hash_SHA(UTF8Encoding.UTF8.GetBytes(inputStr), alg);
        }

        internal byte[] Hash_SHA(byte[] input, SupportedShaAlg alg)
        {
            byte[] buffer;

            switch (alg)
            {
                case SupportedShaAlg.SHA1:
                    {
                        var algoritmo = WinRTCrypto.HashAlgorithmProvider.OpenAlgorithm(HashAlgorithm.Sha1);
                        buffer = algoritmo.HashData(input);
                        break;
                    }
                case SupportedShaAlg.SHA2:
                    {
                        var algoritmo = WinRTCrypto.HashAlgorithmProvider.OpenAlgorithm(HashAlgorithm.Sha256);
                        buffer = algoritmo.HashData(input);
                        break;
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException("alg");
                    }
            }

            return buffer;
        }

        public string Hash_SHA_ToStr(string inputStr, SupportedShaAlg alg)
        {
            return Hash_SHA_ToStr(UTF8Encoding.UTF8.GetBytes(inputStr), alg);
        }

        internal string Hash_SHA_ToStr(byte[] input, SupportedShaAlg alg)
        {
            var hexTextString = new StringBuilder();

            byte[] res = Hash_SHA(input, alg);

            for (int i = 0; i < res.Length; i++)
            {
                // Lowercase hex, two characters per byte: 40 characters for SHA-1, 64 for SHA-256.
                String hexa = res[i].ToString("x").PadLeft(2, '0');
                hexTextString.Append(hexa);
            }

            return hexTextString.ToString();
        }

        internal byte[] GenerateRandom(int NumByte)
        {
            try
            {
                // Any failure becomes null; callers meet it as an exception in their next
                // conversion rather than here.
                return WinRTCrypto.CryptographicBuffer.GenerateRandom(NumByte);
            }
            catch
            {
                return null;
            }
        }
    }
}
