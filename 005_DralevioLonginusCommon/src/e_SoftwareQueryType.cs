/*
 * How software is looked up: by COM ProgID or by file path.
 */
namespace Dralevio.Longinus.Common
{
  public enum e_SoftwareQueryType : byte
  {
    ByComProgID = 0x01,
    ByFilePath = 0x02
  }
}
