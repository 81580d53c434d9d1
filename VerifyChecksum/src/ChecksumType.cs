/*
 * Enumerates five checksum algorithms, each pinned to an explicit integer value.
 */
namespace VerifyChecksum {
    public enum ChecksumType {
        MD5 = 0,
        SHA1 = 1,
        SHA256 = 2,
        SHA512 = 3,
        CRC32 = 4,
    }
}
