/*
 * Holds the well-known property set format ids as Guid fields that other code compares against or
 * passes when it opens or reads property sets.
 */
using System;

namespace Dralevio.Common.Win32Api
{
   /// <summary>
   /// The format ids (FMTID) of the standard property sets.
   /// </summary>
   internal static class k_FormatId
   {
      /// <summary>
      /// FMTID_Storage: the storage-level properties of a file (name, size, times).
      /// </summary>
      internal static readonly Guid FMTID_PropertyStorage = new Guid("B725F130-47EF-101A-A5F1-02608C9EEBAC");
      /// <summary>
      /// These are static readonly rather than const because C# cannot declare a Guid constant;
      /// each is built once, when the class is first used.
      /// </summary>
      internal static readonly Guid FMTID_SummaryInformation = new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9");
      internal static readonly Guid FMTID_DocSummaryInformation = new Guid("D5CDD502-2E9C-101B-9397-08002B2CF9AE");
      internal static readonly Guid FMTID_UserDefinedProperties = new Guid("D5CDD505-2E9C-101B-9397-08002B2CF9AE");
      /// <summary>
      /// Guid parsing ignores the case of hex digits, and equality compares the 128-bit value, so a
      /// Guid read from a property set matches these fields whatever case produced it.
      /// </summary>
      internal static readonly Guid FMTID_ImageSummaryInformation = new Guid("6444048F-4C8B-11D1-8B70-080036B11A03");
      internal static readonly Guid FMTID_AudioSummaryInformation = new Guid("64440490-4C8B-11D1-8B70-080036B11A03");
      internal static readonly Guid FMTID_VideoSummaryInformation = new Guid("64440491-4C8B-11D1-8B70-080036B11A03");
      internal static readonly Guid FMTID_MediaFileSummaryInformation = new Guid("64440492-4C8B-11D1-8B70-080036B11A03");
      internal static readonly Guid FMTID_Music = new Guid("56A3372E-CE9C-11D2-9F0E-006097C686F6");
      internal static readonly Guid FMTID_ImageProperties = new Guid("14B81DA1-0135-4D31-96D9-6CBFC9671A99");
   }
}
