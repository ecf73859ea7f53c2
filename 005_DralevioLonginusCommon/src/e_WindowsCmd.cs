/*
 * Serializable Windows-level commands numbered from 0 in declaration order.
 */
using System;

namespace Dralevio.Longinus.Common
{
  [Serializable]
  public enum e_WindowsCmd
  {
    Start = 0,
    Restart,
    Shutdown,
    Logoff,
    StandBy,
    Sleep,
  };
}
