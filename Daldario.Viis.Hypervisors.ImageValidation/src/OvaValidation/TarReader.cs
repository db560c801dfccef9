/*
 * Walks the headers of a tar archive such as an .ova package and yields, for each entry, its name
 * and a SubFileStream over its content bytes. The public static entry point opens the archive,
 * drains the lazy iterator into an array and then disposes the reader, so enumeration finishes
 * while the FileStream is still open. At each header offset the checksum and type flag are
 * validated before the name and octal size are parsed. The next header lies 512 bytes plus the
 * size rounded up to 512 further on. Format errors surface as OvaValidationException with
 * TarCorruption, or as EndOfStreamException from short reads.
 */
using Daldario.Viis.Hypervisors.ImageValidation.IntegrityValidation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Daldario.Viis.Hypervisors.ImageValidation.OvaValidation
{
    public sealed class TarReader : IDisposable
    {
        /// <summary>
        /// Extracts information about all contained files
        /// Throws an OvaValidationException on an invalid input file
        /// </summary>
        public static PackedFileInfo[] ExtractPackedFileDescriptors(string ovaFilePath)
        {
            using (var tarReader = new TarReader(ovaFilePath))
            {
                // ToArray must run inside the using block: the iterator is lazy and reads from
                // _packageFileStream, which is disposed when the block exits.
                return tarReader.ExtractPackedFileDescriptors().ToArray();
            }
        }

        private TarReader(string packageFilePath)
        {
            _packageFilePath = packageFilePath;
            // FileShare.ReadWrite allows other handles, including ones that write, to open the
            // same file while this stream is open.
            _packageFileStream = new FileStream(
                packageFilePath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.ReadWrite);
        }

        /// <summary>
        /// Reads and validates headers of tar archive files contained in the resulting .ova file
        /// Retrieves file name and file size from each header so we later can process each packed file
        /// Returns one PackedFileInfo instance per each contained file
        /// Throws a <see cref="EndOfStreamException"/>, <see cref="OvaValidationException"/> on format-related errors
        /// </summary>
        private IEnumerable<PackedFileInfo> ExtractPackedFileDescriptors()
        {
            long packedFileOffset = 0;
            while (!IsEndOfTar(packedFileOffset))
            {
                ValidateCheckSum(packedFileOffset);
                ValidateTypeFlag(packedFileOffset);

                var packedFileInfo = ReadPackedFileInfo(packedFileOffset);
                yield return packedFileInfo;

                // Entry content starts right after its 512-byte header and is padded to whole
                // 512-byte records, so the next header begins after the header plus the padded
                // size.
                packedFileOffset += TarRecordSize + MakeMultipleOf512(packedFileInfo.Size);
            }
        }

        private PackedFileInfo ReadPackedFileInfo(long packageFileOffset)
        {
            string fileName = ReadFileName(packageFileOffset);
            long fileSize = ReadFileSize(packageFileOffset);
            long fileContentOffset = packageFileOffset + HeaderLength;
            var fileStream = new SubFileStream(_packageFilePath, fileContentOffset, fileSize);
            return new PackedFileInfo(fileName, fileStream);
        }

        private bool IsEndOfTar(long headerOffset)
        {
            // Reaching exactly the end of file counts as end of archive. Otherwise the single byte
            // read at headerOffset is the first byte of the name field, and a zero there marks the
            // zero-filled end-of-archive block.
            if (_packageFileStream.Length == headerOffset) return true;

            var buffer = GetBuffer(TypeFlagFieldLength);
            Read(buffer, headerOffset, TypeFlagFieldLength);
            return buffer[0] == 0;
        }

        private void ValidateTypeFlag(long headerOffset)
        {
            if (ReadTypeFlag(headerOffset) != NormalTypeFlag)
            {
                throw new OvaValidationException(ValidationFailureType.TarCorruption);
            }
        }

        private void ValidateCheckSum(long headerOffset)
        {
            long recordedCheckSum = ReadCheckSum(headerOffset);
            int calculatedCheckSum = CalculateCheckSum(headerOffset);

            if (recordedCheckSum != calculatedCheckSum)
            {
                throw new OvaValidationException(ValidationFailureType.TarCorruption);
            }
        }

        private int CalculateCheckSum(long headerOffset)
        {
            byte[] tarHeader = GetBuffer(HeaderLength);
            Read(tarHeader, headerOffset, HeaderLength);

            for (int i = 0; i < CheckSumFieldLength; i++)
            {
                // According to the tape archive file-format standard, for calculation BlankSpaceChar is used in place of checksum value
                tarHeader[CheckSumFieldOffset + i] = BlankSpaceChar;
            }

            // Plain sum of all 512 header bytes; at most 512 * 255 = 130560, which fits easily in
            // an int.
            int checksum = 0;
            for (int i = 0; i < HeaderLength; ++i)
            {
                checksum += tarHeader[i];
            }

            return checksum;
        }

        private string ReadFileName(long headerOffset)
        {
            byte[] nameBytes = GetBuffer(FileNameFieldLength);
            Read(nameBytes, headerOffset + FileNameFieldOffset, FileNameFieldLength);
            return ConvertToString(nameBytes);
        }

        private long ReadFileSize(long headerOffset)
        {
            byte[] fileSizeBytes = GetBuffer(FileSizeFieldLength);
            Read(fileSizeBytes, headerOffset + FileSizeFieldOffset, FileSizeFieldLength);

            return StringToLongOfBase8(ConvertToString(fileSizeBytes));
        }

        private long ReadCheckSum(long headerOffset)
        {
            byte[] checkSumBytes = GetBuffer(CheckSumFieldLength);
            Read(checkSumBytes, headerOffset + CheckSumFieldOffset, CheckSumFieldLength);
            return StringToLongOfBase8(ConvertToString(checkSumBytes));
        }

        private int ReadTypeFlag(long headerOffset)
        {
            byte[] typeFlagBytes = GetBuffer(TypeFlagFieldLength);
            Read(typeFlagBytes, headerOffset + TypeFlagFieldOffset, TypeFlagFieldLength);
            // Parses the ASCII digit of the type flag, so '0' gives 0; a non-digit flag such as a
            // NUL byte makes int.Parse throw FormatException rather than OvaValidationException.
            return int.Parse(((char)typeFlagBytes[0]).ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        private void Read(byte[] buffer, long offset,  int count)
        {
            // Checks the remaining length first, so a truncated header raises EndOfStreamException
            // instead of ReadExactly attempting a partial read.
            if (_packageFileStream.Length - offset < count)
            {
                throw new EndOfStreamException();
            }

            _packageFileStream.Position = offset;

            _packageFileStream.ReadExactly(buffer, 0, count);
        }

        private static string ConvertToString(byte[] bytes)
        {
            // Fields are NUL-terminated. A field with no NUL (index -1) or with NUL as its first
            // byte is rejected, as is one that is empty after trimming whitespace.
            int endPos = Array.FindIndex(bytes, b => b == AsciiNullChar);
            if (endPos <= 0) throw new OvaValidationException(ValidationFailureType.TarCorruption);

            string result = Encoding.ASCII.GetString(bytes, 0, endPos).Trim();

            if (result == string.Empty) throw new OvaValidationException(ValidationFailureType.TarCorruption);

            return result;
        }

        private static long StringToLongOfBase8(string number)
        {
            try
            {
                // Parses tar's octal text; for example "00000001750" gives 1000.
                return Convert.ToInt64(number, 8);
            }
            catch (ArgumentException) when (number != null)
            {
                throw new OvaValidationException(ValidationFailureType.TarCorruption);
            }
            catch (FormatException)
            {
                throw new OvaValidationException(ValidationFailureType.TarCorruption);
            }
        }

        private static long MakeMultipleOf512(long number)
        {
            // Example: 1000 % 512 = 488, so 1000 + 512 - 488 = 1024; a size of 0 stays 0.
            long remainder = number % RecordSize;
            if (remainder == 0)
            {
                return number;
            }
            return number + RecordSize - remainder;
        }

        private byte[] GetBuffer(int length)
        {
            // Requests of up to 512 bytes reuse one shared, zeroed buffer, so a returned buffer is
            // only valid until the next GetBuffer call; larger requests get a fresh array.
            if (length <= _buffer.Length)
            {
                Array.Clear(_buffer, 0, _buffer.Length);
                return _buffer;
            }
            return new byte[length];
        }

        /// <summary>
        /// Sized to one header, the largest read this class makes.
        /// </summary>
        private readonly byte[] _buffer = new byte[HeaderLength];
        private readonly string _packageFilePath;
        private readonly FileStream _packageFileStream;

        const int HeaderLength = 512;

        const int FileNameFieldOffset = 0;
        const int FileSizeFieldOffset = 124;
        const int CheckSumFieldOffset = 148;
        const int TypeFlagFieldOffset = 156;

        const int FileNameFieldLength = 100;
        const int FileSizeFieldLength = 12;
        const int CheckSumFieldLength = 8;
        const int TypeFlagFieldLength = 1;


        const int TarRecordSize = 512;

        /// <summary>
        /// Compared with the parsed flag digit, so only entries whose flag is '0' pass
        /// ValidateTypeFlag.
        /// </summary>
        const int NormalTypeFlag = 0;

        //ASCII codes
        const byte AsciiNullChar = 0x00;
        const byte BlankSpaceChar = 0x20;
        const int RecordSize = 512;

        public void Dispose()
        {
            _packageFileStream.Dispose();
        }
    }
}
