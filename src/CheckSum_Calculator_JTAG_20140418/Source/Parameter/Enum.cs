/*
 * Options for input file format, checksum algorithm and byte order; each first member is zero.
 */
namespace ChecksumMateNamespace
{
    public enum FileFormat
    {
        Hex = 0,
        S19,
    }

    public enum ChecksumType
    {
        Normal = 0,
        Crc32,
    }

    public enum Endian
    {
        Big = 0,
        Little,
    }
}
