using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CertificateGeneratorLib.Extensions;

/// <summary>
/// Builds an authority key identifier extension holding key identifier, issuer name and issuer
/// serial number.
/// </summary>
public class X509AuthorityKeyIdentifierExtension : X509Extension
{
    public static X509AuthorityKeyIdentifierExtension Create(
        string subjectKeyIdentifierString,
        X500DistinguishedName issuerName,
        ReadOnlySpan<byte> serialNumber)
    {
        ArgumentNullException.ThrowIfNull(issuerName);

        var writer = new AsnWriter(AsnEncodingRules.DER);

        using (writer.PushSequence())
        {
            // The hex string becomes the raw key identifier bytes under context tag 0.
            writer.WriteOctetString(
                HexStringUtils.DecodeHexString(subjectKeyIdentifierString),
                new Asn1Tag(TagClass.ContextSpecific, 0));

            using (writer.PushSequence(new Asn1Tag(TagClass.ContextSpecific, 1)))
            using (writer.PushSequence(new Asn1Tag(TagClass.ContextSpecific, 4)))
            {
                // This should be the encoded hash, not an encoded sequence, but working
                // with X500DistinguishedName gives us the entire rawData in .NET, so
                // we can't fish just the bytes we need out a layer.
                //
                // .NET Framework would want us to also encode the writing of
                // Sequence-OfDirectoryName tag bytes here.
                writer.WriteEncodedValue(issuerName.RawData);
            }

            // Without normalization a serial whose top bit is set would be read as a negative
            // integer.
            serialNumber = NormalizeSerialNumber(serialNumber);

            writer.WriteInteger(serialNumber, new Asn1Tag(TagClass.ContextSpecific, 2));
        }

        byte[] key = writer.Encode();
        return new X509AuthorityKeyIdentifierExtension(key);
    }

    private X509AuthorityKeyIdentifierExtension(byte[] rawData)
        : base(new Oid("2.5.29.35"), rawData, critical: false)
    {
    }

    /// <summary>
    /// Returns the shortest positive two's-complement form, e.g. 80 01 becomes 00 80 01, and 00 00
    /// 7F becomes 7F. An empty span throws at the first index.
    /// </summary>
    private static byte[] NormalizeSerialNumber(ReadOnlySpan<byte> serialNumber)
    {
        // ASN.1 integers use two's complement, so prepend a 0x00 byte if the first bit
        // of the input value is set.
        // Additionally, prepending a 0x00 byte to the value pushes the value closer to int.MaxValue,
        // ensuring that it re-encodes back into ourselves.

        // Prepend 0x00
        byte[] newVal;

        if (serialNumber[0] >= 0x80)
        {
            newVal = new byte[serialNumber.Length + 1];
            newVal[0] = 0x00;
            serialNumber.CopyTo(newVal.AsSpan(1));
            return newVal;
        }

        // If the number had been encoded as -1, rather than 00 80 00 ..., strip that leading 00 now.
        int start = 0;

        // A leading zero is dropped only while the next byte stays below 0x80, so 00 80 keeps its
        // zero and a single 00 byte survives.
        while (start < serialNumber.Length - 1 &&
               serialNumber[start] == 0x00 &&
               serialNumber[start + 1] < 0x80)
        {
            start++;
        }

        newVal = new byte[serialNumber.Length - start];
        serialNumber.Slice(start).CopyTo(newVal);
        return newVal;
    }
}
