/*
 * Checksum algorithms a block or whole content can use; zero means none.
 */
namespace Dralevio.Longinus.Common.ContentManagement
{
  public enum e_ChecksumType
  {
    NoChecksum = 0,
    Adler32,
    Crc,
    SHA1,
    SHA256,
    SHA512
  }
}
