/*
 * Implements the RC4 stream cipher plus a decimal text encoding for its bytes. EncryptInitialize
 * builds a 256-byte permutation from the key, and EncryptOutput XORs each data byte with the next
 * keystream byte. XOR with the same keystream undoes itself, so Encrypt and Decrypt run the same
 * code. The string overloads carry text as UTF-16 and ciphertext as Base64, while Encode and
 * Decode write or read each byte as three decimal digits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace TALLENEX.Wiz.Encryption
{
    public static class RC4
    {
        public static string Encrypt(string key, string data)
        {
            Encoding unicode = Encoding.Unicode;

            return Convert.ToBase64String(Encrypt(unicode.GetBytes(key), unicode.GetBytes(data)));
        }

        public static string Decrypt(string key, string data)
        {
            Encoding unicode = Encoding.Unicode;

            // Reuses Encrypt, since the cipher is symmetric. The data must be Base64 produced by
            // Encrypt(string, string) with the same key.
            return unicode.GetString(Encrypt(unicode.GetBytes(key), Convert.FromBase64String(data)));
        }

        public static byte[] Encrypt(byte[] key, byte[] data)
        {
            return EncryptOutput(key, data).ToArray();
        }

        public static byte[] Decrypt(byte[] key, byte[] data)
        {
            return EncryptOutput(key, data).ToArray();
        }

        private static byte[] EncryptInitialize(byte[] key)
        {
            byte[] s = Enumerable.Range(0, 256)
              .Select(i => (byte)i)
              .ToArray();

            // The key repeats over the 256 steps, so an empty key throws DivideByZeroException at
            // i % key.Length.
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + key[i % key.Length] + s[i]) & 255;

                Swap(s, i, j);
            }

            return s;
        }

        private static IEnumerable<byte> EncryptOutput(byte[] key, IEnumerable<byte> data)
        {
            byte[] s = EncryptInitialize(key);

            int i = 0;
            int j = 0;

            // Select is lazy and the closure carries s, i and j from byte to byte, so the sequence
            // must be enumerated once; ToArray in the callers does that.
            return data.Select((b) =>
            {
                i = (i + 1) & 255;
                j = (j + s[i]) & 255;

                Swap(s, i, j);

                return (byte)(b ^ s[(s[i] + s[j]) & 255]);
            });
        }

        private static void Swap(byte[] s, int i, int j)
        {
            byte c = s[i];

            s[i] = s[j];
            s[j] = c;
        }

        public static byte[] Encode(string strInput)
        {
            System.Collections.Generic.List<byte> output = new System.Collections.Generic.List<byte>();
            for (int index = 0; index < strInput.Length; index++)
            {
                // Turns each character code into a byte, so 'A' becomes "065" and then 65. A code
                // above 255 throws OverflowException in Convert.ToByte.
                output.Add(Convert.ToByte(((int)strInput[index]).ToString("000")));
            }
            return output.ToArray();
        }

        public static string Encode(byte[] strInput)
        {
            string output = "";
            for (int index = 0; index < strInput.Length; index++)
            {
                // Each byte becomes exactly three digits, so {7, 200} gives "007200" and
                // Decode(string) can split at fixed widths.
                output = output + strInput[index].ToString("000");
            }
            return output;
        }

        public static string Decode(byte[] strInput)
        {            
            string outputStr = "";
            for (int index = 0; index < strInput.Length; index++)
            {
                // Each byte maps to the character with the same code.
                outputStr = outputStr + Convert.ToChar(strInput[index]).ToString();
            }
            return outputStr;
        }

        public static byte[] Decode(string strInput)
        {
            System.Collections.Generic.List<byte> output = new System.Collections.Generic.List<byte>();

            // Reads three-digit groups. A length that isn't a multiple of three throws
            // ArgumentOutOfRangeException from Substring, and a group above 255 throws
            // OverflowException.
            for (int index = 0; index < strInput.Length; index += 3)
            {
                output.Add(Convert.ToByte(int.Parse(Mid(strInput, index, 3))));
            }
            return output.ToArray();
        }

        private static string Mid(string source, int startIndex, int length)
        {
            return source.Substring(startIndex, length);
        }
    }
}
