namespace CertificateGeneratorLib.Extensions;

internal static class HexStringUtils
{
    /// <summary>
    /// "0A1B" gives the bytes 0x0A, 0x1B.
    /// </summary>
    public static byte[] DecodeHexString(string hexString) => Convert.FromHexString(hexString);
}
