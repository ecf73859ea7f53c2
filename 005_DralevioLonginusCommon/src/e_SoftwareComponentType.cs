/*
 * The low three bits hold a component kind from 1 to 5. ORing in ProgramLibraryMask (0x08) marks
 * the library variant, e.g. ApplicationLibrary is 0x09.
 */
using System;

namespace Dralevio.Longinus.Common
{
  [Flags]
  public enum e_SoftwareComponentType : byte
  {
    None = 0x00,
		
    Application = 0x01,
    System = 0x02,
    Additional = 0x03,
    RemoteClient = 0x04,
    Multimedia = 0x05,
		
    ProgramLibraryMask = 0x08,

    ApplicationLibrary = Application | ProgramLibraryMask,
    SystemLibrary = System | ProgramLibraryMask,
    AdditionalLibrary = Additional | ProgramLibraryMask
  }
}
