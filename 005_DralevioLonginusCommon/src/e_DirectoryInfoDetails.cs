/*
 * Depth of a directory listing: the item itself, its direct children, or recursively.
 */
using System;

namespace Dralevio.Longinus.Common
{
  public enum e_DirectoryInfoDetails
  {
    Single = 0,
    ChildItems = 1,
    Recursively = 2
  }
}
