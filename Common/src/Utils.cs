/*
 * Static helpers for SHA-256 and FNV-1a hashing, PBKDF2 key derivation, AES string encryption
 * through two named providers, version packing, random version-4 GUIDs, nullable defaults and
 * exception-swallowing wrappers. Private routines rebuild strings from paired byte tables.
 * GetEncodingTable interleaves and XORs two tables, then mixes in a SHA-256 hash of a phrase.
 * DecodeFromSecrete XORs that same hash in again and reads the bytes as Base64 text. The
 * machine-id reader is a settable delegate, and the SID method falls back to a table-built value
 * when that reader fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Diagnostics;
using Common.Exceptions;

namespace Common
{
    public static class Utils
    {
        public static byte[] GetSha256HashAsBytes(byte[] subject)
        {
            using (var hasher = SHA256.Create())
            {
                var result = hasher.ComputeHash(subject);
                return result;
            }
        }

        public static byte[] GetSha256HashAsBytes(string subject)
        {
            return GetSha256HashAsBytes(Encoding.UTF8.GetBytes(subject));
        }

        public static string GetSha256Hash(byte[] subject)
        {
            // BitConverter.ToString gives uppercase pairs joined by dashes, so removing the dashes
            // leaves 64 uppercase hex characters for the 32-byte digest.
            return BitConverter.ToString(GetSha256HashAsBytes(subject)).Replace("-", string.Empty);
        }

        public static string GetSha256Hash(string subject)
        {
            return GetSha256Hash(Encoding.UTF8.GetBytes(subject));
        }

        /// <summary>
        /// The default reads the one file whose name starts with "machine-id-" in a fixed directory
        /// and trims the surrounding whitespace and newlines. Single throws when there are zero or
        /// several such files.
        /// </summary>
        public static Func<string> GetLinuxComputerId { get; set; } = () =>
        {
            string content;
            using (var streamReader = File.OpenText(Directory.GetFiles("/home/viis", "machine-id-*").Single()))
            {
                content = streamReader.ReadToEnd();
            }

            content = content.Trim();
            return content;
        };

        /// <summary>
        /// Each call makes a new random phrase and passes it to both GetEncodingTable and
        /// DecodeFromSecrete, which XOR in the same hash of it.
        /// </summary>
        public static string GetDistributedEncryptorSeed()
        {
            var secretPhrase = Guid.NewGuid().ToString();

            var table = new byte[26];

            var encodingTable = GetEncodingTable(secretPhrase, table, EncodingTables.EncodingTable3.ToArray());

            return DecodeFromSecrete(secretPhrase, encodingTable);
        }

        public static string GetDistributedEncryptorSalt()
        {
            var secretPhrase = Guid.NewGuid().ToString();

            var table = new byte[26];

            var encodingTable = GetEncodingTable(secretPhrase, table, EncodingTables.EncodingTable4.ToArray());

            return DecodeFromSecrete(secretPhrase, encodingTable);
        }

        /// <summary>
        /// UnsupportedOSException goes through to the caller. Any other failure, such as a missing
        /// or ambiguous id file, yields a table-built value keyed by a fresh random phrase instead.
        /// </summary>
        public static string GetRealOrFakeComputerSid()
        {
            try
            {
                return GetLinuxComputerId();
            }
            catch (UnsupportedOSException)
            {
                throw;
            }
            catch (Exception)
            {
                return GenerateFakeSid(Guid.NewGuid().ToString());
            }
        }

        /// <summary>
        /// Runs PBKDF2 with 1000 iterations and an ASCII salt. The 23 derived bytes become 32
        /// Base64 characters: seven full groups plus one two-byte group with one '=' pad. As UTF-8
        /// that is the 32-byte key the AES methods below need for KeySize 256.
        /// </summary>
        public static string GenerateAPassKeyEx(string passPhrase, string salt)
        {
            byte[] saltBytes = Encoding.ASCII.GetBytes(salt);
            byte[] hash;
            using (var keyDerivationOutput = new Rfc2898DeriveBytes(passPhrase, saltBytes, 1000))
            {
                hash = keyDerivationOutput.GetBytes(23);
            }

            return Convert.ToBase64String(hash);
        }

        /// <summary>
        /// ECB with ISO10126 padding fills to a 16-byte multiple with random bytes, so the same
        /// input gives different output on each call. For example, 5 UTF-8 bytes become one 16-byte
        /// block and 24 Base64 characters. The key string must come to 32 UTF-8 bytes, or setting
        /// Key throws.
        /// </summary>
        public static string EncryptFips(string plainStr, string keyString)
        {
            byte[] inbuf;
            ICryptoTransform encryptor;
            using (Aes aesManaged = Aes.Create("AesCryptoServiceProvider"))
            {
                aesManaged.KeySize = 256;
                aesManaged.BlockSize = 128;
                aesManaged.Mode = CipherMode.ECB;
                aesManaged.Padding = PaddingMode.ISO10126;

                var keyBytes = System.Text.Encoding.UTF8.GetBytes(keyString);
                aesManaged.Key = keyBytes;

                inbuf = Encoding.UTF8.GetBytes(plainStr);
                encryptor = aesManaged.CreateEncryptor();
            }

            var result = encryptor.TransformFinalBlock(inbuf, 0, inbuf.Length);
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// Reverses EncryptFips: the text is Base64-decoded, decrypted with the same key and
        /// settings, stripped of padding and read as UTF-8.
        /// </summary>
        public static string DecryptFips(string encryptedText, string keyString)
        {
            ICryptoTransform decryptor;
            using (Aes aesManaged = Aes.Create("AesCryptoServiceProvider"))
            {
                aesManaged.KeySize = 256;
                aesManaged.BlockSize = 128;
                aesManaged.Mode = CipherMode.ECB;
                aesManaged.Padding = PaddingMode.ISO10126;

                var keyBytes = System.Text.Encoding.UTF8.GetBytes(keyString);
                aesManaged.Key = keyBytes;

                decryptor = (aesManaged.CreateDecryptor());
            }

            var encryptedTextBytes = Convert.FromBase64CharArray(encryptedText.ToCharArray(), 0, encryptedText.Length);
            var result = decryptor.TransformFinalBlock(encryptedTextBytes, 0, encryptedTextBytes.Length);
            return Encoding.UTF8.GetString(result);
        }

        /// <summary>
        /// Uses the same steps and cipher settings as EncryptFips; only the name passed to
        /// Aes.Create differs.
        /// </summary>
        public static string EncryptLegacy(string plainStr, string keyString)
        {
            byte[] inbuf;
            ICryptoTransform encryptor;
            using (Aes aesManaged = Aes.Create("AesManaged"))
            {
                aesManaged.KeySize = 256;
                aesManaged.BlockSize = 128;
                aesManaged.Mode = CipherMode.ECB;
                aesManaged.Padding = PaddingMode.ISO10126;

                var keyBytes = System.Text.Encoding.UTF8.GetBytes(keyString);
                aesManaged.Key = keyBytes;

                inbuf = Encoding.UTF8.GetBytes(plainStr);
                encryptor = aesManaged.CreateEncryptor();
            }

            var result = encryptor.TransformFinalBlock(inbuf, 0, inbuf.Length);
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// Counterpart of EncryptLegacy, with the same steps as DecryptFips.
        /// </summary>
        public static string DecryptLegacy(string encryptedText, string keyString)
        {
            ICryptoTransform decryptor;
            using (Aes aesManaged = Aes.Create("AesManaged"))
            {
                aesManaged.KeySize = 256;
                aesManaged.BlockSize = 128;
                aesManaged.Mode = CipherMode.ECB;
                aesManaged.Padding = PaddingMode.ISO10126;

                var keyBytes = System.Text.Encoding.UTF8.GetBytes(keyString);
                aesManaged.Key = keyBytes;

                decryptor = (aesManaged.CreateDecryptor());
            }

            var encryptedTextBytes = Convert.FromBase64CharArray(encryptedText.ToCharArray(), 0, encryptedText.Length);
            var result = decryptor.TransformFinalBlock(encryptedTextBytes, 0, encryptedTextBytes.Length);
            return Encoding.UTF8.GetString(result);
        }

        /// <summary>
        /// Packs the first three dot-separated parts into 16-bit slots from the top and leaves the
        /// low 16 bits zero, so "1.2.3" gives 0x0001000200030000. Fewer than three parts throws
        /// IndexOutOfRangeException, and extra parts are ignored.
        /// </summary>
        public static ulong GetServiceFlatVersion(string serviceVersion)
        {
            var version = serviceVersion.Split('.');
            return (Convert.ToUInt64(version[0]) << 48) | (Convert.ToUInt64(version[1]) << 32) | (Convert.ToUInt64(version[2]) << 16);
        }

        public static Guid MakeCryptoGuid()
        {
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] randomBytes = new byte[16];
                rng.GetBytes(randomBytes);

                // source: https://en.wikipedia.org/wiki/Universally_unique_identifier#Version_4_(random)
                // on zeroth byte set 0000 at the end and then set xxxx to 0100
                randomBytes[7] = (byte)((randomBytes[7] | 0b0100_0000) & 0b0100_1111);
                // on first byte set 00 at the end and then set xx to 10
                randomBytes[8] = (byte)((randomBytes[8] | 0b1000_0000) & 0b1011_1111);

                // The Guid byte constructor reads bytes 6–7 little-endian, so byte 7 is the high
                // byte of the third group, which holds the version nibble. Byte 8 opens the fourth
                // group and carries the variant bits. For example, 0xFF in both becomes 0x4F and
                // 0xBF.
                return new Guid(randomBytes);
            }
        }

        /// <summary>
        /// Builds the fallback SID from a fixed byte table paired with EncodingTable2, keyed by the
        /// given phrase.
        /// </summary>
        static string GenerateFakeSid(string secretPhrase)
        {
            var table = new byte[] { 85, 51, 8, 2, 6, 118, 24, 97, 24, 57, 10, 21, 13, 4, 26, 61, 24, 102, 126, 100, 26, 12, 59, 46, 7, 13 };

            var encodingTable = GetEncodingTable(secretPhrase, table, EncodingTables.EncodingTable2.ToArray());

            return DecodeFromSecrete(secretPhrase, encodingTable);
        }

        static string DecodeFromSecrete(string secretPhrase, byte[] encodingTable)
        {
            // BigInteger reads bytes little-endian as two's complement, so the XOR below treats
            // the whole table as one number. ToByteArray then returns the minimal byte form, whose
            // length can differ from the input.
            var encodingIntegerTable = new BigInteger(encodingTable);

            var secretPhraseHash = GetSha256HashAsBytes(secretPhrase);
            var secretPhraseIntegerHash = new BigInteger(secretPhraseHash);

            // XOR is its own inverse, so XORing the same phrase hash that GetEncodingTable mixed
            // in undoes that step.
            encodingIntegerTable ^= secretPhraseIntegerHash;

            // undo Twisting of string
            var supposedBase64EncodedString = encodingIntegerTable.ToByteArray();
            // The recovered bytes must be UTF-8 Base64 text, or FromBase64String throws
            // FormatException.
            var supposedStringAsBase64 = Convert.FromBase64String(Encoding.UTF8.GetString(supposedBase64EncodedString));
            return Encoding.UTF8.GetString(supposedStringAsBase64);
        }

        static byte[] GetEncodingTable(string secretPhrase, byte[] table, byte[] encodingTable)
        {
            // The two tables are walked in step, so they must be the same length.
            if (encodingTable.Length != table.Length)
            {
                throw new InvalidOperationException("Invalid data in encoding tables");
            }

            // Each index i writes two bytes: the XOR of the pair at 2i and the EncodingTables byte
            // at 2i+1, so 26 entries give 52 bytes.
            var knockTable = new byte[encodingTable.Length * 2];

            for (var i = 0; i < encodingTable.Length; ++i)
            {
                knockTable[i * 2 + 1] = encodingTable[i];
                knockTable[i * 2] = (byte)(encodingTable[i] ^ table[i]);
            }

            var knockTableAsIngeter = new BigInteger(knockTable);

            var secretPharesHash = GetSha256HashAsBytes(secretPhrase);

            var secretPharesHashAsInteger = new BigInteger(secretPharesHash);

            var encodingBigInteger = knockTableAsIngeter ^ secretPharesHashAsInteger;

            return encodingBigInteger.ToByteArray();
        }

        /// <summary>
        /// Computes 64-bit FNV-1a: each byte is XORed in before the multiply by the prime. The
        /// ulong product wraps modulo 2^64 in the default unchecked context. An empty array returns
        /// the offset basis.
        /// </summary>
        public static ulong HashFnv1A(byte[] bytes)
        {
            const ulong fnv64Offset = 0xcbf29ce484222325;
            const ulong fnv64Prime = 0x00000100000001B3;

            var result = fnv64Offset;
            foreach (var bt in bytes)
            {
                result ^= bt;
                result *= fnv64Prime;
            }

            return result;
        }

        public static ulong HashFnv1A(string data)
        {
            return HashFnv1A(Encoding.UTF8.GetBytes(data));
        }

        public static Version GetProductVersion()
        {
            // Reads the ProductVersion of the executing assembly file. new Version throws if that
            // string is not numeric major.minor[.build[.revision]], such as "1.2.3-beta".
            var fileVersion = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            return new Version(fileVersion.ProductVersion);
        }

        #region Value Utils

        /// <summary>
        /// Returns the value unless it is null or below minValue. With minValue 0, null and -1 give
        /// defaultValue while 0 and 5 are returned. Because the test is written as !(x &lt; min),
        /// NaN is returned as is.
        /// </summary>
        public static double GetPositiveValueOrDefault(this double? number, double defaultValue = 0, double minValue = 0)
        {
            if (number != null && !(number.Value < minValue))
            {
                return number.Value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Follows the same rule as the double overload: null or anything under minValue yields
        /// defaultValue, and minValue itself is kept.
        /// </summary>
        public static int GetPositiveValueOrDefault(this int? number, int defaultValue = 0, int minValue = 0)
        {
            if (number != null && number.Value >= minValue)
            { 
                return number.Value;
            }

            return defaultValue;
        }

        public static long GetPositiveValueOrDefault(this long? number, long defaultValue = 0, long minValue = 0)
        {
            if (number != null && number.Value >= minValue)
            {
                return number.Value;
            }

            return defaultValue;
        }

        #endregion

        /// <summary>
        /// Any exception goes to the optional handler instead of being rethrown; with no handler it
        /// is discarded.
        /// </summary>
        public static void CallNoThrow(Action action, Action<Exception> onExceptionFunc = null)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                onExceptionFunc?.Invoke(e);
            }
        }

        /// <summary>
        /// On an exception the handler runs and default(T) is returned, so a failure looks the same
        /// as a real null or 0 result.
        /// </summary>
        public static T CallNoThrow<T>(Func<T> func, Action<Exception> onExceptionFunc = null)
        {
            try
            {
                return func();
            }
            catch (Exception e)
            {
                onExceptionFunc?.Invoke(e);
            }

            return default;
        }
    }
}
