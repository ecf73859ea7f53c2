/*
 * Declares COM interop views of two OLE enumerators, one yielding STATPROPSTG property statistics
 * and one yielding STATSTG storage element statistics, inside the partial Ole32Lib class. Both
 * follow the same cursor pattern: Next copies up to celt entries into a caller-supplied array and
 * reports how many were written, Skip moves past entries, Reset rewinds, and Clone returns an
 * independent cursor.
 */
using System;
using System.Runtime.InteropServices;

using k_Attribute = System.Runtime.CompilerServices.MethodImplAttribute;
using k_Method = System.Runtime.CompilerServices.MethodImplOptions;
using k_ItfType = System.Runtime.InteropServices.ComInterfaceType;

namespace Dralevio.Common.Win32Api
{
   // The enumerators of property and storage statistics, shaped like IEnumSTATPROPSETSTG.
   internal static partial class Ole32Lib
   {
      /// <summary>
      /// With InterfaceIsIUnknown, the methods fill the vtable slots after the three IUnknown ones
      /// in declared order, so Next, Skip, Reset and Clone must keep this order.
      /// </summary>
      [ComImport]
      [Guid("00000139-0000-0000-C000-000000000046")]
      [InterfaceType(k_ItfType.InterfaceIsIUnknown)]
      internal interface IEnumSTATPROPSTG
      {
         /// <summary>
         /// PreserveSig keeps S_FALSE, which marks a short final batch.
         /// </summary>
         [k_Attribute(k_Method.PreserveSig)]
         int Next
         (
            [In]
            int celt,

            [Out]
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
            STATPROPSTG[] rgelt,

            [Optional]
            [DefaultParameterValue(0)]
            out int pceltFetched
         );

         /// <summary>
         /// Skip and Reset lack PreserveSig, so a failure HRESULT is thrown as an exception, while
         /// success codes such as S_FALSE return normally.
         /// </summary>
         void Skip([In] int celt);

         void Reset();

         [return: MarshalAs(UnmanagedType.Interface)]
         IEnumSTATPROPSTG Clone();
      }

      /// <summary>
      /// Same slot order and HRESULT handling as IEnumSTATPROPSTG, but over STATSTG entries.
      /// </summary>
      [ComImport]
      [Guid("0000000D-0000-0000-C000-000000000046")]
      [InterfaceType(k_ItfType.InterfaceIsIUnknown)]
      internal interface IEnumSTATSTG
      {
         /// <summary>
         /// PreserveSig keeps S_FALSE, which marks a short final batch.
         /// </summary>
         [k_Attribute(k_Method.PreserveSig)]
         int Next
         (
            [In]
            int celt,

            [Out]
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
            STATSTG[] rgelt,

            [Optional]
            [DefaultParameterValue(0)]
            out int pceltFetched
         );

         void Skip([In] int celt);

         void Reset();

         [return: MarshalAs(UnmanagedType.Interface)]
         IEnumSTATSTG Clone();
      }
   }
}
