/*
 * Value type tags grouped by number: integers in the 10s, floating point in the 20s, Boolean at
 * 30.
 */
namespace Dralevio.Longinus.Common
{
  public enum e_StatisticsValueType
  {
    Int32 = 11,
    Int64 = 12,
    Float = 20,
    Double = 21,
    Boolean = 30
  }
}
