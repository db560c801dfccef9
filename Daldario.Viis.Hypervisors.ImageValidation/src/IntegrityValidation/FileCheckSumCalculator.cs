/*
 * Computes the lowercase hex SHA-256 digest of a file by reading it in 4096-byte chunks. After
 * each chunk it reports a whole-number percentage, and before hashing each chunk it polls a
 * cancellation callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Daldario.Viis.Hypervisors.ImageValidation.IntegrityValidation
{
    public static class FileCheckSumCalculator
    {
        public static string Calculate(string filePath, Action<int> reportProgress, Func<bool> cancellationHasBeenRequested)
        {
            using (var stream = File.OpenRead(filePath))
            {
                long size = stream.Length;
                long bytesRead = 0;

                byte[] buffer = new byte[HashAlgorithmBlockSize];

                using (var hashAlgorithm = SHA256.Create())
                {
                    int count;
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Cancellation is checked after each read; returning null tells the caller
                        // that no hash was produced, so callers must handle null.
                        if (cancellationHasBeenRequested())
                        {
                            return null;
                        }

                        hashAlgorithm.TransformBlock(buffer, 0, count, null, 0);
                        bytesRead += count;

                        // Example: 2048 of 8192 bytes read gives 0.25 * 100 = 25. An empty file
                        // never enters the loop, so there is no division by a zero size.
                        int percentOfFileRead = (int)((float)bytesRead / size * 100f);
                        reportProgress(percentOfFileRead);
                    }
                    // Finalizes with zero bytes because all data already went through
                    // TransformBlock; Hash is only available after this call.
                    hashAlgorithm.TransformFinalBlock(buffer, 0, 0);

                    return ConvertHashToString(hashAlgorithm.Hash);
                }
            }
        }

        private static string ConvertHashToString(IReadOnlyCollection<byte> hashValue)
        {
            StringBuilder stringBuilder = new StringBuilder(hashValue.Count * 2);
            foreach (var b in hashValue)
            {
                // "x2" gives two lowercase hex digits per byte, so the 32-byte SHA-256 hash
                // becomes 64 characters.
                stringBuilder.Append(b.ToString("x2"));
            }

            return stringBuilder.ToString();
        }

        private static readonly int HashAlgorithmBlockSize = 4096;
    }
}
