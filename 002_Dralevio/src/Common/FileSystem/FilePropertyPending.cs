/*
 * Marker type whose only behaviour is to print "Pending" when converted to text.
 */
using System;

namespace Dralevio.Common.FileSystem
{
  public sealed class FilePropertyPending
  {
    public override String ToString()
    {
      return "Pending";
    }
  }
}
