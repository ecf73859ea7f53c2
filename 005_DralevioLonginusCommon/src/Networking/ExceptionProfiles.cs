/*
 * Network profile flags meant to be combined with bitwise OR; All sets every non-sign bit.
 */
using System;

namespace Dralevio.Longinus.Common.Networking
{
  [Flags]
  public enum ExceptionProfiles : int
  {
    Domain = 0x00000001,
    Private = 0x00000002,
    Public = 0x00000004,
    All = 0x7FFFFFFF
  }
}
