/*
 * Converts memory units with a factor of 1024 and truncates by integer division: 1,572,864 bytes
 * give 1 megabyte, and 2 gigabytes give 2048 megabytes.
 */
namespace Daldario.Viis.Hypervisors.Core;

public static class MemoryUnitConverter
{
    public static long ConvertBytesToMegabytes(long bytes)
    {
        return bytes / Mega;
    }

    public static long ConvertGigabytesToMegabytes(long gigabytes)
    {
        return gigabytes * Kilo;
    }

    private const long Kilo = 1024;
    private const long Mega = Kilo * Kilo;
}
