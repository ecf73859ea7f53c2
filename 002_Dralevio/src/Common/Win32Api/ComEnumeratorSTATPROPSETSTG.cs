using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dralevio.Common.Win32Api
{
   /// <summary>
   /// Enumerates the property sets of a storage one at a time through the COM enumerator, which it
   /// releases when disposed.
   /// </summary>
   internal class ComEnumeratorSTATPROPSETSTG : IEnumerator<Ole32Lib.STATPROPSETSTG>
   {
      private Ole32Lib.IEnumSTATPROPSETSTG mk_Enum;
      /// <summary>
      /// Next fills an array, so this one-element array is reused on every call to receive a single
      /// entry.
      /// </summary>
      private readonly Ole32Lib.STATPROPSETSTG[] mk_Current = new Ole32Lib.STATPROPSETSTG[1];
      private bool mb_HasCurrent;

      public ComEnumeratorSTATPROPSETSTG(Ole32Lib.IEnumSTATPROPSETSTG ak_Enum)
      {
         mk_Enum = ak_Enum;
      }

      public Ole32Lib.STATPROPSETSTG Current
      {
         get
         {
            if (!mb_HasCurrent)
               throw new InvalidOperationException();
            return mk_Current[0];
         }
      }

      object IEnumerator.Current
      {
         get { return Current; }
      }

      public bool MoveNext()
      {
         int li_Fetched;
         // Anything other than S_OK with exactly one entry fetched ends the enumeration, so
         // S_FALSE at the end and an error code both return false instead of throwing.
         mb_HasCurrent = mk_Enum.Next(1, mk_Current, out li_Fetched) == Ole32Lib.S_OK && li_Fetched == 1;
         return mb_HasCurrent;
      }

      public void Reset()
      {
         mk_Enum.Reset();
         mb_HasCurrent = false;
      }

      public void Dispose()
      {
         // Dispose may be called twice; after it, MoveNext and Reset fail because mk_Enum is null.
         if (mk_Enum != null)
            Marshal.ReleaseComObject(mk_Enum);
         mk_Enum = null;
         mb_HasCurrent = false;
      }
   }
}
