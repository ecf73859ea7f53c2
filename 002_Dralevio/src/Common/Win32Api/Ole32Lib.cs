/*
 * Declares the OLE32 and OLEAUT32 entry points, COM interfaces, constants and native record
 * layouts that the rest of the program uses to open compound storage files, read and write
 * property sets, enumerate device categories and persist objects through streams. Property values
 * cross the boundary as VARIANT records. k_PropVariantMarshaller keeps a pinned, per-thread buffer
 * of these records for IPropertyStorage.ReadMultiple and WriteMultiple. Each VARIANT is filled by
 * native code, read back through Value and then cleared to free what it points to. HRESULT helpers
 * split error codes into facility and code, and ConvertException uses them to turn COM failures
 * into Win32 or access exceptions.
 */
using System;
using System.Runtime.InteropServices;
using ComTypes = System.Runtime.InteropServices.ComTypes;

using k_Attribute = System.Runtime.CompilerServices.MethodImplAttribute;
using k_Method = System.Runtime.CompilerServices.MethodImplOptions;
using k_ClsType = System.Runtime.InteropServices.ClassInterfaceType;
using k_ItfType = System.Runtime.InteropServices.ComInterfaceType;

namespace Dralevio.Common.Win32Api
{
   // Binding to the OLE32 system library
   internal static partial class Ole32Lib
   {
      /// <summary>
      /// Most imports below bind to this library name; VariantClear and OleCreatePropertyFrame name
      /// oleaut32.dll directly instead.
      /// </summary>
      internal const string LibraryName = "ole32.dll";

      /// <summary>
      /// HRESULTs are kept as signed ints so they compare directly with COMException.ErrorCode and
      /// with the int results of the PreserveSig imports; ConvertException matches
      /// STG_E_ACCESSDENIED this way.
      /// </summary>
      internal const int STG_E_INVALIDPARAMETER = -2147286953;
      internal const int STG_E_ACCESSDENIED = -2147287035;
      /// <summary>
      /// Sets the severity bit and facility 7; HRESULT_FROM_WIN32 ORs it onto a 16-bit Win32 code.
      /// </summary>
      internal const int WIN32_FACILITY_MASK = unchecked((int)0x80070000);
      internal const int S_OK = 0;
      /// <summary>
      /// Both are success codes. S_FALSE signals a "no" that is not a failure, such as an
      /// enumerator's Next returning fewer items than requested, so callers must test for S_OK
      /// rather than for non-negative.
      /// </summary>
      internal const int S_FALSE = 1;

      /// <summary>
      /// IID_IUnknown is written out as a literal; the other interface IDs read the [Guid]
      /// attribute of the interfaces declared in this class, so they cannot drift from those
      /// declarations.
      /// </summary>
      internal static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
      internal static readonly Guid IID_IMoniker = typeof(ComTypes.IMoniker).GUID;
      internal static readonly Guid IID_IPropertyBag = typeof(IPropertyBag).GUID;
      internal static readonly Guid IID_IPropertySetStorage = typeof(IPropertySetStorage).GUID;
      internal static readonly Guid IID_IPropertyStorage = typeof(IPropertyStorage).GUID;
      internal static readonly Guid IID_IStorage = typeof(IStorage).GUID;
      /// <summary>
      /// These category IDs are meant to be passed as the type argument of
      /// ICreateDevEnum.CreateClassEnumerator.
      /// </summary>
      internal static readonly Guid CLSID_VideoInputDeviceCategory = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
      internal static readonly Guid CLSID_AudioInputDeviceCategory = new Guid("33D9A762-90C8-11d0-BD43-00A0C911CE86");

      /// <summary>
      /// Returns the raw HRESULT without throwing. On success Result holds a bare interface pointer
      /// that carries a reference the caller owns: it must be wrapped or released, or the object
      /// leaks.
      /// </summary>
      [DllImport(LibraryName, EntryPoint = "CoCreateInstance", CallingConvention = CallingConvention.StdCall)]
      internal static extern Int32 CoCreateInstance(ref Guid ClassGuid, IntPtr pUnkOuter, Int32 dwClsContext, ref Guid InterfaceGuid, ref IntPtr Result);

      /// <summary>
      /// Returns S_OK for a compound file, S_FALSE for another file and a negative HRESULT on
      /// error, so a plain true/false test on the result is not enough.
      /// </summary>
      [DllImport(LibraryName, EntryPoint = "StgIsStorageFile", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
      internal static extern int StgIsStorageFile([MarshalAs(UnmanagedType.LPWStr)] string Filename);

      /// <summary>
      /// The HRESULT comes back as an int instead of being thrown; Stg is only meaningful when the
      /// result is S_OK.
      /// </summary>
      [DllImport(LibraryName, EntryPoint = "StgOpenStorage", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
      [return: MarshalAs(UnmanagedType.Error)]
      internal static extern int StgOpenStorage([MarshalAs(UnmanagedType.LPWStr)] String Name, [MarshalAs(UnmanagedType.Interface)] IStorage Priority, STGM_Modes grfMode, IntPtr snbExclude, int reserved, [MarshalAs(UnmanagedType.Interface)] out IStorage Stg);

      /// <summary>
      /// riid must name the interface that ppObjectOpen is declared as, which here is
      /// IID_IPropertySetStorage; another IID would hand back a pointer of the wrong type.
      /// </summary>
      [DllImport(LibraryName, EntryPoint = "StgOpenStorageEx", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
      [return: MarshalAs(UnmanagedType.Error)]
      internal static extern int StgOpenStorageEx([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, STGM_Modes grfMode, STGFMT stgfmt, int grfAttrs, IntPtr pStgOptions, IntPtr pSecurityDescriptor, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IPropertySetStorage ppObjectOpen);

      /// <summary>
      /// Same contract as StgOpenStorageEx, but creates the file; grfMode decides, through Create
      /// or FailIfThere, whether an existing file is replaced.
      /// </summary>
      [DllImport(LibraryName, EntryPoint = "StgCreateStorageEx", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
      [return: MarshalAs(UnmanagedType.Error)]
      internal static extern int StgCreateStorageEx([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, STGM_Modes grfMode, STGFMT stgfmt, int grfAttrs, IntPtr pStgOptions, IntPtr pSecurityDescriptor, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IPropertySetStorage ppObjectOpen);

      /// <summary>
      /// mode is a plain Int32 here, so STGM_Modes values have to be cast when they are passed.
      /// </summary>
      [DllImport(LibraryName, EntryPoint = "StgCreateDocfile", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
      [return: MarshalAs(UnmanagedType.Error)]
      internal static extern int StgCreateDocfile([MarshalAs(UnmanagedType.LPWStr)] string Name, Int32 mode, Int32 reserved, [MarshalAs(UnmanagedType.Interface)] out IStorage Stg);

      /// <summary>
      /// Called only from VARIANT.Clear, for interface and stream types; ref passes the VARIANT's
      /// own memory so native code can release what it holds.
      /// </summary>
      [DllImport("oleaut32.dll")]
      internal static extern void VariantClear(ref VARIANT Var);

      /// <summary>
      /// With PreserveSig false a failing HRESULT throws COMException and the stream is returned
      /// directly. An hGlobal of zero lets the function allocate the memory, and fDeleteOnRelease
      /// true frees that memory when the stream is released.
      /// </summary>
      [DllImport(LibraryName, ExactSpelling = true, PreserveSig = false)]
      [return: MarshalAs(UnmanagedType.Interface)]
      internal static extern ComTypes.IStream CreateStreamOnHGlobal(
          [In]IntPtr hGlobal,
          [In, MarshalAs(UnmanagedType.Bool)]
      bool fDeleteOnRelease);

      /// <summary>
      /// The returned handle belongs to the stream; if the stream was created with fDeleteOnRelease
      /// true, it is only usable while the stream is alive.
      /// </summary>
      [DllImport(LibraryName, ExactSpelling = true, PreserveSig = false)]
      internal static extern IntPtr GetHGlobalFromStream(
          [In]ComTypes.IStream pstm);

      /// <summary>
      /// Reads an object persisted by OleSaveToStream; iid picks the interface the returned object
      /// is queried for. Failures throw.
      /// </summary>
      [DllImport(LibraryName, ExactSpelling = true, PreserveSig = false)]
      [return: MarshalAs(UnmanagedType.Interface)]
      internal static extern object OleLoadFromStream(ComTypes.IStream pStorage, ref Guid iid);

      /// <summary>
      /// Writes the object's class ID and then its data into pStream through the object's
      /// IPersistStream, so OleLoadFromStream can recreate it later.
      /// </summary>
      [DllImport(LibraryName, ExactSpelling = true, PreserveSig = false)]
      internal static extern void OleSaveToStream(IPersistStream pPersistStream, ComTypes.IStream pStream);

      /// <summary>
      /// pobjs must hold cObjects entries and pPagesClsID must hold cPages entries, because the
      /// counts are passed separately from the arrays. Failures throw.
      /// </summary>
      [DllImport("oleaut32.dll", EntryPoint = "OleCreatePropertyFrame", PreserveSig = false)]
      public static extern void OleCreatePropertyFrame(
          IntPtr hwndOwner,
          Int32 x,
          Int32 y,
          [MarshalAs(UnmanagedType.LPWStr)] String caption,
          Int32 cObjects,
          [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.IUnknown)] object[] pobjs,
          Int32 cPages,
          Guid[] pPagesClsID,
          Int32 locale,
          Int32 reserved1,
          IntPtr reserved2);

      /// <summary>
      /// Wraps a Win32 error code into an HRESULT with facility 7. Example: 5 becomes 5 |
      /// 0x80070000 = 0x80070005.
      /// </summary>
      internal static int HRESULT_FROM_WIN32(int ai_ErrorCode)
      {
         // Zero and negative values are passed through unchanged, so 0 stays S_OK and a value that
         // is already an HRESULT is not wrapped twice.
         if (ai_ErrorCode <= 0)
            return ai_ErrorCode;
         // Only the low 16 bits survive, so 0x10005 also becomes 0x80070005.
         return ((ai_ErrorCode & unchecked((int)0xFFFF)) | WIN32_FACILITY_MASK);
      }

      /// <summary>
      /// Low 16 bits; for 0x80070005 this gives 5.
      /// </summary>
      internal static int HRESULT_CODE(int ai_HResult)
      {
         return (ai_HResult & unchecked((int)0xFFFF));
      }
      internal static int HRESULT_FACILITY(int ai_HResult)
      {
         // The shift is arithmetic, so 0x80070005 >> 16 gives 0xFFFF8007; the 13-bit mask removes
         // the sign extension and the severity bit, leaving 7.
         return ((ai_HResult >> 16) & unchecked((int)0x1fff));
      }

      /// <summary>
      /// Facility 7 errors are rebuilt as a Win32Exception carrying the 16-bit code and the
      /// original message, then passed to Kernel32Lib.ConvertException. Example: 0x80070005 gives
      /// facility 7 and code 5.
      /// </summary>
      internal static Exception ConvertException(COMException ak_Ex)
      {
         // Win32 facility
         if (HRESULT_FACILITY(ak_Ex.ErrorCode) == 7)
            return Kernel32Lib.ConvertException(new System.ComponentModel.Win32Exception(HRESULT_CODE(ak_Ex.ErrorCode), ak_Ex.Message));
         // Reached only when the facility is not 7. The original exception is kept as the inner
         // exception.
         if (ak_Ex.ErrorCode == STG_E_ACCESSDENIED)
            return new UnauthorizedAccessException(ak_Ex.Message, ak_Ex);
         // Any other code comes back as the same COMException, so callers can throw the result
         // whatever branch was taken.
         return ak_Ex;
      }

      /// <summary>
      /// Bit values for the m_LocksSupported field of STATSTG.
      /// </summary>
      [Flags]
      internal enum LOCKTYPE
      {
         Write = 1,
         Exclusive = 2,
         OnlyOnce = 4
      }

      /// <summary>
      /// Combined and passed as the int grfFlags of IPropertySetStorage.Create.
      /// </summary>
      [Flags]
      internal enum PROPSETFLAG
      {
         Default = 0x0,
         NonSimple = 0x1,
         ANSI = 0x2,
         Unbuffered = 0x4,
         CaseSensitive = 0x8
      }

      /// <summary>
      /// Chooses which member of PROPSPEC's union is valid. PRSPEC_INVALID is not a native value;
      /// PROPSPEC.Dispose uses it to mark a freed name.
      /// </summary>
      internal enum PRPSPEC
      {
         PRSPEC_INVALID = -1,
         PRSPEC_LPWSTR = 0,
         PRSPEC_PROPID = 1
      }

      /// <summary>
      /// With NoName, Stat leaves STATSTG.m_Name null and allocates no name string.
      /// </summary>
      [Flags]
      internal enum STATFLAG
      {
         Default = 0x0, NoName = 0x1, NoOpen = 0x2
      }

      /// <summary>
      /// Passed to IStorage.Commit and IPropertyStorage.Commit.
      /// </summary>
      [Flags]
      internal enum STGC_Flags
      {
         Default = 0x0, Overwrite = 0x1, OnlyIfCurrent = 0x2, DangeroslyCommitMerelyToDiskCache = 0x4, Consolidate = 0x8
      }

      /// <summary>
      /// The values are not contiguous. They select the storage format for StgOpenStorageEx and
      /// StgCreateStorageEx.
      /// </summary>
      internal enum STGFMT
      {
         STGFMT_STORAGE = 0, STGFMT_FILE = 3, STGFMT_ANY = 4, STGFMT_DOCFILE = 5
      }

      /// <summary>
      /// Several members are zero, so FailIfThere, ModeDirect and AccessRead are the defaults and
      /// cannot be detected with HasFlag. Access and share values are small fields rather than
      /// single bits. Example: AccessReadWrite | ShareExclusive = 0x12.
      /// </summary>
      [Flags]
      internal enum STGM_Modes
      {
         FailIfThere = 0x00000000,
         ModeDirect = 0x00000000,
         AccessRead = 0x00000000,
         AccessWrite = 0x00000001,
         AccessReadWrite = 0x00000002,
         ShareExclusive = 0x00000010,
         ShareDenyWrite = 0x00000020,
         /// <summary>
         /// 0x30 contains the bits of both ShareExclusive and ShareDenyWrite, so share modes must
         /// be compared after masking, not tested with HasFlag.
         /// </summary>
         ShareDenyRead = 0x00000030,
         ShareDenyNone = 0x00000040,
         Create = 0x00001000,
         ModeTransacted = 0x00010000,
         Convert = 0x00020000,
         Priority = 0x00040000,
         NoScratch = 0x00100000,
         NoSnapShot = 0x00200000,
         Direct_SWMR = 0x00400000,
         DeleteOnRelease = 0x04000000,
         ModeSimple = 0x08000000,
      }

      /// <summary>
      /// Values of STATSTG.m_Type, telling a substorage from a stream.
      /// </summary>
      internal enum STGTY
      {
         Storage = 1, Stream = 2, LockBytes = 3, Property = 4
      }

      /// <summary>
      /// Native PROPSPEC layout is a 4-byte kind followed by either a property ID or a string
      /// pointer. Sequential layout aligns the pointer naturally, matching 32-bit and 64-bit processes.
      /// </summary>
      [ComVisible(false)]
      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
      internal struct PROPSPEC
         : IDisposable
      {
         /// <summary>
         /// Decides whether Name_Or_ID is read as a number or as a string pointer, and whether
         /// Dispose frees anything.
         /// </summary>
         public PRPSPEC ulKind;
         /// <summary>
         /// Pointer-sized so that the same field can hold a string address in a 64-bit process.
         /// </summary>
         public IntPtr Name_Or_ID;

         /// <summary>
         /// Stores the ID directly and allocates nothing, so Dispose does nothing for this form.
         /// </summary>
         internal PROPSPEC(Int32 ai_Id)
         {
            this.ulKind = PRPSPEC.PRSPEC_PROPID;
            this.Name_Or_ID = new IntPtr(ai_Id);
         }
         /// <summary>
         /// Allocates an unmanaged Unicode copy of the name. This is a struct, so every copy holds
         /// the same pointer: dispose exactly one copy, after the native call that uses the array.
         /// </summary>
         internal PROPSPEC(String as_Name)
         {
            this.ulKind = PRPSPEC.PRSPEC_LPWSTR;
            this.Name_Or_ID = Marshal.StringToCoTaskMemUni(as_Name);
         }
         public void Dispose()
         {
            if ((this.ulKind == PRPSPEC.PRSPEC_LPWSTR) &&
                (this.Name_Or_ID != IntPtr.Zero))
            {
               Marshal.FreeCoTaskMem(this.Name_Or_ID);
               // Marking the kind invalid and clearing the pointer makes a second Dispose on this
               // same copy a no-op.
               this.ulKind = PRPSPEC.PRSPEC_INVALID;
               this.Name_Or_ID = IntPtr.Zero;
            }
         }
      }

      /// <summary>
      /// Mirrors the native STATPROPSTG record: a name pointer, a property ID and a VARTYPE.
      /// Sequential layout aligns the fields naturally, matching 32-bit and 64-bit processes.
      /// </summary>
      [ComVisible(false)]
      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
      public struct STATPROPSTG
      {
         /// <summary>
         /// Filled by native code, and null for properties that have only an ID.
         /// </summary>
         [MarshalAs(UnmanagedType.LPWStr)]
         internal String PropName;
         internal Int32 PropID;
         /// <summary>
         /// A 16-bit VARTYPE, exposed through Type as VarEnum.
         /// </summary>
         internal Int16 VariantType;

         /// <summary>
         /// Two records count as equal when their hash codes match, and GetHashCode depends only on
         /// Name.
         /// </summary>
         public override bool Equals(object objA)
         {
            return (objA.GetHashCode() == this.GetHashCode());
         }

         public override int GetHashCode()
         {
            return this.Name.GetHashCode();
         }

         public String Name
         {
            get
            {
               // An unnamed property gets a name built from its ID. Example: PropID 2 gives "#2".
               // The invariant format keeps the text the same under every culture.
               if (this.PropName == null)
                  return "#" + this.PropID.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
               else
                  return this.PropName;
            }
         }

         public VarEnum Type
         {
            get
            {
               return (VarEnum)this.VariantType;
            }
         }
      }

      /// <summary>
      /// Native STATSTG layout. Sequential layout aligns the fields naturally, matching 32-bit and
      /// 64-bit processes.
      /// </summary>
      [ComVisible(false)]
      [StructLayout(LayoutKind.Sequential)]
      internal struct STATSTG
      {
         /// <summary>
         /// Filled unless Stat is called with STATFLAG.NoName.
         /// </summary>
         [MarshalAs(UnmanagedType.LPWStr)]
         internal String m_Name;
         internal STGTY m_Type;
         /// <summary>
         /// The element size in bytes.
         /// </summary>
         internal Int64 m_Size;
         /// <summary>
         /// Each time is a raw FILETIME in a 64-bit field; the properties below convert it.
         /// </summary>
         internal Int64 m_mtime;
         internal Int64 m_ctime;
         internal Int64 m_atime;
         internal STGM_Modes m_Mode;
         /// <summary>
         /// These fields are kept only so the record matches the native layout; no member here
         /// reads them.
         /// </summary>
         LOCKTYPE m_LocksSupported;
         Guid m_Clsid;
         int m_StateBits;
         int m_Reserved;

         /// <summary>
         /// FromFileTime turns the UTC FILETIME into local time.
         /// </summary>
         public System.DateTime CreationTime
         {
            get
            {
               return System.DateTime.FromFileTime(this.m_ctime);
            }
         }

         public System.DateTime LastModifiedTime
         {
            get
            {
               return System.DateTime.FromFileTime(this.m_mtime);
            }
         }

         public System.DateTime LastAccessTime
         {
            get
            {
               return System.DateTime.FromFileTime(this.m_atime);
            }
         }

         /// <summary>
         /// Names are compared case-sensitively. GetHashCode uppercases the name, so equal names
         /// always get equal hashes.
         /// </summary>
         public override Boolean Equals(Object ak_Obj)
         {
            return (ak_Obj is STATSTG) && (((STATSTG)ak_Obj).m_Name == this.m_Name);
         }
         public override Int32 GetHashCode()
         {
            // Requires m_Name to be set, which is the case unless Stat was called with
            // STATFLAG.NoName.
            return this.m_Name.ToUpper().GetHashCode();
         }
      }

      /// <summary>
      /// Sequential layout that matches the native property-set statistics: two GUIDs, the flags,
      /// three FILETIME values and the OS version.
      /// </summary>
      [ComVisible(false)]
      [StructLayout(LayoutKind.Sequential, Pack = 4)]
      internal struct STATPROPSETSTG
      {
         /// <summary>
         /// The format ID that identifies the property set; GetHashCode relies on it alone.
         /// </summary>
         public Guid FmtID;
         public Guid ClsID;
         /// <summary>
         /// The PROPSETFLAG bits the set was created with.
         /// </summary>
         public PROPSETFLAG Flags;
         public Int64 mtime;
         public Int64 ctime;
         public Int64 atime;
         public Int32 OSVersion;

         /// <summary>
         /// Each getter converts UTC to local time and each setter converts local time back to UTC,
         /// so a set followed by a get returns the same instant.
         /// </summary>
         public DateTime CreationTime
         {
            get
            {
               return DateTime.FromFileTime(this.ctime);
            }
            set
            {
               this.ctime = value.ToFileTime();
            }
         }
         public DateTime LastModifiedTime
         {
            get
            {
               return DateTime.FromFileTime(this.mtime);
            }
            set
            {
               this.mtime = value.ToFileTime();
            }
         }
         public DateTime LastAccessTime
         {
            get
            {
               return DateTime.FromFileTime(this.atime);
            }
            set
            {
               this.atime = value.ToFileTime();
            }
         }

         public override Boolean Equals(Object objA)
         {
            return this.FmtID.Equals(objA);
         }

         public override Int32 GetHashCode()
         {
            return this.FmtID.GetHashCode();
         }
      }

      /// <summary>
      /// Mirrors the native property variant: the type tag sits at offset 0, and every value field
      /// starts at offset 8 and overlaps the others. Only the field that matches vt is meaningful.
      /// Dispose or Clear must run to free strings and interfaces.
      /// </summary>
      [StructLayout(LayoutKind.Explicit, Size = 16)]
      internal struct VARIANT
      : IDisposable
      {
         [FieldOffset(0)]
         internal VarEnum vt;
         /// <summary>
         /// Byte, Long, Float, Double and Ptr share these bytes. Writing one of them overwrites the
         /// start of the others.
         /// </summary>
         [FieldOffset(8)]
         internal Byte Byte;
         [FieldOffset(8)]
         internal Int64 Long;
         [FieldOffset(8)]
         internal Single Float;
         [FieldOffset(8)]
         internal Double Double;
         [FieldOffset(8)]
         internal IntPtr Ptr;

         /// <summary>
         /// Types must match exactly. Any type not listed, such as Decimal or Guid, gives an empty
         /// VARIANT, and a null argument throws at GetType.
         /// </summary>
         public static VARIANT FromObject(Object ak_Obj, Boolean ab_AsUnicode)
         {
            // ab_AsUnicode chooses between VT_LPWSTR and VT_LPSTR and the matching allocation.
            if (ak_Obj.GetType() == typeof(String))
               return new VARIANT((String)ak_Obj, ab_AsUnicode);
            if (ak_Obj.GetType() == typeof(DateTime))
               return new VARIANT((DateTime)ak_Obj);
            if (ak_Obj.GetType() == typeof(Boolean))
               return new VARIANT((Boolean)ak_Obj);
            if (ak_Obj.GetType() == typeof(Byte))
               return new VARIANT((Byte)ak_Obj);
            if (ak_Obj.GetType() == typeof(SByte))
               return new VARIANT((SByte)ak_Obj);
            if (ak_Obj.GetType() == typeof(Int16))
               return new VARIANT((Int16)ak_Obj);
            if (ak_Obj.GetType() == typeof(UInt16))
               return new VARIANT((UInt16)ak_Obj);
            if (ak_Obj.GetType() == typeof(Int32))
               return new VARIANT((Int32)ak_Obj);
            if (ak_Obj.GetType() == typeof(UInt32))
               return new VARIANT((UInt32)ak_Obj);
            if (ak_Obj.GetType() == typeof(Int64))
               return new VARIANT((Int64)ak_Obj);
            if (ak_Obj.GetType() == typeof(UInt64))
               return new VARIANT((UInt64)ak_Obj);
            if (ak_Obj.GetType() == typeof(Single))
               return new VARIANT((Single)ak_Obj);
            if (ak_Obj.GetType() == typeof(Double))
               return new VARIANT((Double)ak_Obj);
            // A default VARIANT has vt 0, which is VT_EMPTY, so Clear skips it and Value returns
            // null.
            return new VARIANT();
         }

         /// <summary>
         /// Struct constructors must assign every field. Because the fields overlap, the real value
         /// has to be written last: zeroing Long after setting Ptr would wipe the pointer.
         /// </summary>
         internal VARIANT(String as_String, Boolean ab_AsUnicode)
         {
            this.vt = ab_AsUnicode ? VarEnum.VT_LPWSTR : VarEnum.VT_LPSTR;
            this.Long = 0;
            this.Byte = 0;
            this.Float = 0;
            this.Double = 0;
            // The string is copied into COM task memory, which Clear later releases with
            // FreeCoTaskMem.
            if (ab_AsUnicode)
               this.Ptr = Marshal.StringToCoTaskMemUni(as_String);
            else
               this.Ptr = Marshal.StringToCoTaskMemAnsi(as_String);
         }

         internal VARIANT(DateTime ar_DateTime)
         {
            this.vt = VarEnum.VT_FILETIME;
            this.Byte = 0;
            this.Float = 0;
            this.Double = 0;
            this.Ptr = IntPtr.Zero;
            // Stored as UTC FILETIME ticks; Value converts them back with FromFileTime.
            this.Long = ar_DateTime.ToFileTime();
         }

         internal VARIANT(Boolean ab_Boolean)
         {
            this.vt = VarEnum.VT_BOOL;
            this.Byte = 0;
            this.Float = 0;
            this.Double = 0;
            this.Ptr = IntPtr.Zero;
            // True is stored as -1, which sets every bit. Value treats any non-zero Long as true.
            this.Long = ab_Boolean ? -1 : 0;
         }

         internal VARIANT(SByte ac_SByte)
         {
            this.vt = VarEnum.VT_I1;
            this.Long = 0;
            this.Float = 0;
            this.Double = 0;
            this.Ptr = IntPtr.Zero;
            // The cast keeps the bit pattern: -1 is stored as 255, and Value casts it back to -1.
            this.Byte = (byte)ac_SByte;
         }

         internal VARIANT(Byte auc_Byte)
         {
            this.vt = VarEnum.VT_UI1;
            this.Long = 0;
            this.Float = 0;
            this.Double = 0;
            this.Ptr = IntPtr.Zero;
            this.Byte = auc_Byte;
         }

         internal VARIANT(Int16 aw_Int16)
         {
            this.vt = VarEnum.VT_I2;
            this.Byte = 0;
            this.Float = 0;
            this.Double = 0;
            this.Ptr = IntPtr.Zero;
            this.Long = aw_Int16;
         }

         internal VARIANT(UInt16 aw_UInt16)
         {
            this.vt = VarEnum.VT_UI2;
            this.Byte = 0;
            this.Float = 0;
            this.Double = 0;
            this.Ptr = IntPtr.Zero;
            this.Long = aw_UInt16;
         }

         internal VARIANT(Int32 ai_Int32)
         {
            this.vt = VarEnum.VT_I4;
            this.Byte = 0;
            this.Float = 0;
            this.Double = 0;
            this.Ptr = IntPtr.Zero;
            this.Long = ai_Int32;
         }

         internal VARIANT(UInt32 aui_Int32)
         {
            this.vt = VarEnum.VT_UI4;
            this.Byte = 0;
            this.Float = 0;
            this.Double = 0;
            this.Ptr = IntPtr.Zero;
            this.Long = aui_Int32;
         }

         internal VARIANT(Int64 al_Int64)
         {
            this.vt = VarEnum.VT_I8;
            this.Byte = 0;
            this.Float = 0;
            this.Double = 0;
            this.Ptr = IntPtr.Zero;
            this.Long = al_Int64;
         }

         internal VARIANT(UInt64 aul_Int64)
         {
            this.vt = VarEnum.VT_UI8;
            this.Byte = 0;
            this.Float = 0;
            this.Double = 0;
            this.Ptr = IntPtr.Zero;
            // Reinterprets the bits: UInt64.MaxValue is stored as -1, and Value casts it back
            // unchanged.
            this.Long = (long)aul_Int64;
         }

         internal VARIANT(Single af_Float)
         {
            this.vt = VarEnum.VT_R4;
            this.Long = 0;
            this.Byte = 0;
            this.Double = 0;
            this.Ptr = IntPtr.Zero;
            this.Float = af_Float;
         }

         internal VARIANT(Double ad_Double)
         {
            this.vt = VarEnum.VT_R8;
            this.Long = 0;
            this.Byte = 0;
            this.Float = 0;
            this.Ptr = IntPtr.Zero;
            this.Double = (double)ad_Double;
         }

         /// <summary>
         /// Releases what the current type owns and resets the record to empty, so calling it again
         /// does nothing.
         /// </summary>
         internal void Clear()
         {
            // Empty records own nothing. This also makes a second Clear, or a Dispose after Clear,
            // harmless.
            if (this.vt == VarEnum.VT_EMPTY)
               return;
            // Strings are freed with the task allocator that the string constructor used.
            // Interface, pointer and stream/storage types are left to VariantClear. Plain numbers
            // own nothing.
            if ((this.vt == VarEnum.VT_LPWSTR) ||
                (this.vt == VarEnum.VT_LPSTR))
               Marshal.FreeCoTaskMem(this.Ptr);
            else
               if ((this.vt == VarEnum.VT_DISPATCH) ||
                   (this.vt == VarEnum.VT_UNKNOWN) ||
                   (this.vt == VarEnum.VT_PTR) ||
                  ((this.vt >= VarEnum.VT_STREAM) && (this.vt <= VarEnum.VT_STORED_OBJECT)))
                  VariantClear(ref this);
            // Resetting vt and Long makes Value return null afterwards and keeps a dangling
            // pointer from being read.
            this.vt = VarEnum.VT_EMPTY;
            this.Long = 0;
         }

         /// <summary>
         /// Rebuilds a managed value from vt. Integers are read from the overlapping fields, so
         /// VT_I2 and VT_UI4 keep only the low 16 or 32 bits of Long.
         /// </summary>
         public object Value
         {
            get
            {
               switch (this.vt)
               {
                  case VarEnum.VT_LPSTR:
                     return (Marshal.PtrToStringAnsi(this.Ptr));
                  case VarEnum.VT_LPWSTR:
                     return (Marshal.PtrToStringUni(this.Ptr));
                  case VarEnum.VT_FILETIME:
                     return (DateTime.FromFileTime(this.Long));
                  // Reads the stored byte back as signed, undoing the cast made by the SByte
                  // constructor.
                  case VarEnum.VT_I1:
                     return ((SByte)this.Byte);
                  case VarEnum.VT_UI1:
                     return (this.Byte);
                  case VarEnum.VT_I2:
                     return ((Int16)this.Long);
                  case VarEnum.VT_UI2:
                     return ((UInt16)this.Long);
                  case VarEnum.VT_I4:
                     return ((Int32)this.Long);
                  case VarEnum.VT_UI4:
                     return ((UInt32)this.Long);
                  case VarEnum.VT_I8:
                     return (this.Long);
                  case VarEnum.VT_UI8:
                     return ((UInt64)this.Long);
                  case VarEnum.VT_R4:
                     return (this.Float);
                  case VarEnum.VT_R8:
                     return (this.Double);
                  case VarEnum.VT_BOOL:
                     return (this.Long != 0);
               }
               // VT_EMPTY and any type without a case, including interfaces, give null.
               return null;
            }
         }

         public void Dispose()
         {
            this.Clear();
         }
      }

      /// <summary>
      /// A custom marshaler for the property-value arrays of IPropertyStorage. The native side sees
      /// a pinned buffer of VARIANTs, and results are copied back into the caller's object array
      /// after the call.
      /// </summary>
      internal class k_PropVariantMarshaller
            : ICustomMarshaler
            , IDisposable
      {
         /// <summary>
         /// A field initializer of a ThreadStatic field runs only on the first thread that touches
         /// the class, so other threads see null until GetInstance creates their own instance.
         /// </summary>
         [ThreadStatic]
         static private k_PropVariantMarshaller mk_Instance = new k_PropVariantMarshaller();

         /// <summary>
         /// Pinned for the whole life of the instance, so its address can be handed to native code
         /// directly. It has 32 slots, which limits how many values one call can carry.
         /// </summary>
         private readonly VARIANT[]             mk_UnmanagedValues;
         /// <summary>
         /// The array of the call in progress. Its length decides how many slots are read back and
         /// cleared.
         /// </summary>
         private Object[]                       mk_ManagedValues;
         private GCHandle                       mr_Handle;
         private IntPtr                         mr_PinnedAddr;

         /// <summary>
         /// The array is pinned once here, so every call reuses the same address without
         /// allocating.
         /// </summary>
         public k_PropVariantMarshaller()
         {
            this.mk_UnmanagedValues = new VARIANT[32];
            this.mr_Handle = GCHandle.Alloc(this.mk_UnmanagedValues, GCHandleType.Pinned);
            this.mr_PinnedAddr = Marshal.UnsafeAddrOfPinnedArrayElement(this.mk_UnmanagedValues, 0);
         }

         /// <summary>
         /// as_Param is ignored. Each thread gets one instance, which keeps concurrent calls on
         /// different threads from sharing the buffer.
         /// </summary>
         static public ICustomMarshaler GetInstance(String as_Param)
         {
            if (Ole32Lib.k_PropVariantMarshaller.mk_Instance == null)
               Ole32Lib.k_PropVariantMarshaller.mk_Instance = new Ole32Lib.k_PropVariantMarshaller();
            return Ole32Lib.k_PropVariantMarshaller.mk_Instance;
         }

         /// <summary>
         /// Only forgets the array; freeing the buffer contents is left to CleanUpNativeData.
         /// </summary>
         public void CleanUpManagedData(Object ManagedObj)
         {
            this.mk_ManagedValues = null;
         }

         /// <summary>
         /// Clears the first N slots, where N is the length of the remembered array, releasing any
         /// strings native code put there, and then forgets the array. A slot that is already empty
         /// is skipped by Clear.
         /// </summary>
         public void CleanUpNativeData(IntPtr pNativeData)
         {
            if (this.mk_ManagedValues != null)
            {
               for (int lc_Idx = 0; lc_Idx != this.mk_ManagedValues.Length; lc_Idx++)
                  this.mk_UnmanagedValues[lc_Idx].Clear();
               this.mk_ManagedValues = null;
            }
         }

         public int GetNativeDataSize()
         {
            return Marshal.SizeOf(this.mk_UnmanagedValues);
         }

         /// <summary>
         /// Remembers the caller's array and returns the pinned buffer. A non-array argument leaves
         /// the remembered array null, so later read-back and cleanup do nothing.
         /// </summary>
         public IntPtr MarshalManagedToNative(Object ak_ManagedObj)
         {
            this.mk_ManagedValues = ak_ManagedObj as Object[];
            return this.mr_PinnedAddr;
         }

         /// <summary>
         /// Copies slot i into element i of the remembered array, for each element. The caller sees
         /// the results in the array it passed in.
         /// </summary>
         public Object MarshalNativeToManaged(IntPtr ar_NativeData)
         {
            if (this.mk_ManagedValues == null)
               return null;

            for (int lc_Idx = 0; lc_Idx != this.mk_ManagedValues.Length; lc_Idx++)
               this.mk_ManagedValues[lc_Idx] = this.mk_UnmanagedValues[lc_Idx].Value;

            // The results have already been written into the caller's array, so nothing is
            // returned.
            return null;
         }

         /// <summary>
         /// Releases the pin. After this the buffer can move, and the address is zeroed so it is
         /// not handed out again.
         /// </summary>
         public void Dispose()
         {
            if (this.mr_Handle.IsAllocated)
            {
               this.mr_Handle.Free();
               this.mr_PinnedAddr = IntPtr.Zero;
            }
         }
      }

      /// <summary>
      /// Methods are declared in native vtable order, because an IUnknown-based interface is bound
      /// by slot position. Methods without PreserveSig throw on a failing HRESULT.
      /// </summary>
      [ComImport]
      [Guid("0002E013-0000-0000-C000-000000000046")]
      [InterfaceType(k_ItfType.InterfaceIsIUnknown)]
      internal interface ICatInformation
      {
         [return: MarshalAs(UnmanagedType.Interface)]
         IEnumCATEGORYINFO EnumCategories([In] UInt32 lcid);

         [return: MarshalAs(UnmanagedType.LPWStr)]
         string GetCategoryDesc([In] ref Guid rcatid, [In] UInt32 lcid);

         [return: MarshalAs(UnmanagedType.Interface)]
         IEnumGUID RemoteEnumClassesOfCategories([In] UInt32 cImplemented, [In, MarshalAs(UnmanagedType.LPArray)] Guid[] rgcatidImpl, [In] UInt32 cRequired, [In, MarshalAs(UnmanagedType.LPArray)] Guid[] rgcatidReq);

         void RemoteIsClassOfCategories([In] ref Guid rclsid, [In] UInt32 cImplemented, [In, MarshalAs(UnmanagedType.LPArray)] Guid[] rgcatidImpl, [In] UInt32 cRequired, [In, MarshalAs(UnmanagedType.LPArray)] Guid[] rgcatidReq);

         [return: MarshalAs(UnmanagedType.Interface)]
         IEnumGUID EnumImplCategoriesOfClass([In] ref Guid rclsid);

         [return: MarshalAs(UnmanagedType.Interface)]
         IEnumGUID EnumReqCategoriesOfClass([In] ref Guid rclsid);
      }

      /// <summary>
      /// Creates an enumerator of device monikers for a category such as
      /// CLSID_VideoInputDeviceCategory.
      /// </summary>
      [ComImport]
      [Guid("29840822-5B84-11D0-BD3B-00A0C911CE86")]
      [InterfaceType(k_ItfType.InterfaceIsIUnknown)]
      internal interface ICreateDevEnum
      {
         /// <summary>
         /// PreserveSig returns the HRESULT instead of throwing. The enumerator should only be used
         /// when the result is S_OK, since S_FALSE is also a success code.
         /// </summary>
         [k_Attribute(k_Method.PreserveSig)]
         int CreateClassEnumerator
         (
            [In] ref Guid type,
            out ComTypes.IEnumMoniker enumMoniker,
            [In] int flags
         );
      }

      /// <summary>
      /// The enumerator returned by ICatInformation.EnumCategories.
      /// </summary>
      [ComImport]
      [Guid("0002E011-0000-0000-C000-000000000046")]
      [InterfaceType(k_ItfType.InterfaceIsIUnknown)]
      public interface IEnumCATEGORYINFO
      {
         uint Next([In] UInt32 celt, out CATEGORYINFO rgelt);

         void Skip([In] UInt32 celt);

         void Reset();

         [return: MarshalAs(UnmanagedType.Interface)]
         IEnumCATEGORYINFO Clone();
      }

      /// <summary>
      /// Pack 4 keeps the native layout: a GUID, a locale ID and an inline description buffer.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, Pack = 4)]
      public struct CATEGORYINFO
      {
         public Guid catid;           // category identifier 
         public uint lcid;            // locale identifier 

#pragma warning disable 0649
         [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
         public ushort[] szDescription;  // description 
#pragma warning restore 0649
      };

      /// <summary>
      /// Enumerates GUIDs, such as the class IDs returned by the ICatInformation methods.
      /// </summary>
      [ComImport]
      [Guid("0002E000-0000-0000-C000-000000000046")]
      [InterfaceType(k_ItfType.InterfaceIsIUnknown)]
      public interface IEnumGUID
      {
         uint Next([In] UInt32 celt, out Guid rgelt);

         void Skip([In] UInt32 celt);

         void Reset();

         [return: MarshalAs(UnmanagedType.Interface)]
         IEnumGUID Clone();
      }

      /// <summary>
      /// Returned by IPropertySetStorage.Enum; each item is one property set's statistics.
      /// </summary>
      [ComImport]
      [Guid("0000013B-0000-0000-C000-000000000046")]
      [InterfaceType(k_ItfType.InterfaceIsIUnknown)]
      internal interface IEnumSTATPROPSETSTG
      {
         /// <summary>
         /// Fills at most celt records into rgelt. With PreserveSig the result is S_OK when all
         /// celt records were fetched and S_FALSE when fewer were, and pceltFetched gives the real
         /// count.
         /// </summary>
         [k_Attribute(k_Method.PreserveSig)]
         int Next
         (
            [In]
            int celt,

            [Out]
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
            STATPROPSETSTG[] rgelt,

            [Optional]
            [DefaultParameterValue(0)]
            out int pceltFetched
         );

         void Skip([In] int celt);

         void Reset();

         [return: MarshalAs(UnmanagedType.Interface)]
         IEnumSTATPROPSETSTG Clone();
      }

      /// <summary>
      /// The same enumerator shape with the element type as a parameter. It carries no ComImport or
      /// Guid attribute of its own.
      /// </summary>
      internal interface IEnum<T>
      {
         [k_Attribute(k_Method.PreserveSig)]
         int Next
         (
            [In]
            int celt,

            [Out]
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
            T[] rgelt, 
            
            [Optional]
            [DefaultParameterValue(0)]
            out int pceltFetched
         );

         void Skip([In] int celt);

         void Reset();

         [return: MarshalAs(UnmanagedType.Interface)]
         IEnum<T> Clone();
      }

      /// <summary>
      /// Used by OleSaveToStream to let an object write itself into a stream.
      /// </summary>
      [ComImport]
      [Guid("00000109-0000-0000-C000-000000000046")]
      [InterfaceType(k_ItfType.InterfaceIsIUnknown)]
      public interface IPersistStream
      {
         void GetClassID(out Guid pClassId);

         /// <summary>
         /// PreserveSig keeps the S_OK or S_FALSE answer as a return value instead of folding it
         /// into an exception.
         /// </summary>
         [PreserveSig]
         int IsDirty();

         void Load([In, MarshalAs(UnmanagedType.Interface)] ComTypes.IStream pstm);

         void Save(
            [In, MarshalAs(UnmanagedType.Interface)] ComTypes.IStream pstm,
            [In, MarshalAs(UnmanagedType.Bool)] bool fClearDirty);

         Int64 GetSizeMax();
      }

      /// <summary>
      /// Read and Write return raw HRESULTs, so a missing property is reported through the result
      /// code, not an exception.
      /// </summary>
      [ComImport]
      [Guid("55272A00-42CB-11CE-8135-00AA004BB851")]
      [InterfaceType(k_ItfType.InterfaceIsIUnknown)]
      public interface IPropertyBag
      {
         /// <summary>
         /// pVar goes in and out, so a caller can preset its type before the read.
         /// </summary>
         [PreserveSig]
         int Read
         (
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszPropName,
            [In, Out] ref object pVar,
            [In] IntPtr pErrorLog
         );

         [PreserveSig]
         int Write
         (
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszPropName,
            [In] ref object pVar
         );
      }

      /// <summary>
      /// Opens, creates, deletes and enumerates property sets by format ID.
      /// </summary>
      [ComImport]
      [Guid("0000013A-0000-0000-C000-000000000046")]
      [InterfaceType(k_ItfType.InterfaceIsIUnknown)]
      internal interface IPropertySetStorage
      {
         /// <summary>
         /// grfFlags takes PROPSETFLAG values as an int.
         /// </summary>
         [return: MarshalAs(UnmanagedType.Interface)]
         IPropertyStorage Create
         (
            [In]
            ref Guid rfmtid,

            [In]
            ref Guid pclsid,

            [In]
            int grfFlags,

            [In]
            STGM_Modes grfMode
         );

         [return: MarshalAs(UnmanagedType.Interface)]
         IPropertyStorage Open
         (
            [In]
            ref Guid rfmtid,

            [In]
            STGM_Modes grfMode
         );

         void Delete
         (
            [In]
            ref Guid rfmtid
         );

         [return: MarshalAs(UnmanagedType.Interface)]
         IEnumSTATPROPSETSTG Enum();
      }

      /// <summary>
      /// Reads and writes properties in one set. The spec array and the value array run in parallel
      /// and share the count in cpspec.
      /// </summary>
      [ComImport]
      [Guid("00000138-0000-0000-C000-000000000046")]
      [InterfaceType(k_ItfType.InterfaceIsIUnknown)]
      internal interface IPropertyStorage
      {
         /// <summary>
         /// Values come back through k_PropVariantMarshaller. The PROPSPEC entries that use names
         /// must be disposed after the call, and at most 32 values can be read at once.
         /// </summary>
         void ReadMultiple
         (
            [In]
            int cpspec,

            [In]
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
            PROPSPEC[] rgpspec,

            [In, Out]
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Dralevio.Common.Win32Api.Ole32Lib+k_PropVariantMarshaller")]
            object[] rgpropvar
         );

         /// <summary>
         /// propidNameFirst is the first ID that native code assigns to properties specified by
         /// name.
         /// </summary>
         void WriteMultiple
         (
            [In]
            int cpspec,

            [In]
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
            PROPSPEC[] rgpspec,

            [In]
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Dralevio.Common.Win32Api.Ole32Lib+k_PropVariantMarshaller")]
            object[] rgpropvar,

            [In]
            int propidNameFirst
         );

         void DeleteMultiple
         (
            [In]
            int cpspec,

            [In]
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
            PROPSPEC[] rgpspec
         );

         /// <summary>
         /// Returns the names of the given property IDs. The out array has cpropid entries.
         /// </summary>
         void ReadPropertyNames
         (
            [In]
            int cpropid,

            [In]
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
            int[] rgpropid,

            [Out]
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 0)]
            out string[] rglpwstrName
         );

         void WritePropertyNames
         (
            [In]
            int cpropid,

            [In]
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
            int[] rgpropid,

            [In]
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 0)]
            string[] rglpwstrName
         );

         void DeletePropertyNames
         (
            [In]
            int cpropid,

            [In]
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
            int[] rgpropid
         );

         /// <summary>
         /// Flushes pending changes of the set. Flags come from STGC_Flags.
         /// </summary>
         void Commit(
            [In]
            STGC_Flags grfCommitFlags
         );

         void Revert();

         [return: MarshalAs(UnmanagedType.Interface)]
         IEnumSTATPROPSTG Enum();

         /// <summary>
         /// The three times are passed by reference, as the native pointers. The parameter order
         /// follows the native vtable: creation, access, modification.
         /// </summary>
         void SetTimes
         (
            [In]
            ref System.Runtime.InteropServices.ComTypes.FILETIME pctime,

            [In]
            ref System.Runtime.InteropServices.ComTypes.FILETIME patime,

            [In]
            ref System.Runtime.InteropServices.ComTypes.FILETIME pmtime
         );

         void SetClass
         (
            [In]
            ref Guid clsid
         );

         /// <summary>
         /// Returns the set's statistics, which include the format ID and the three times.
         /// </summary>
         [return: MarshalAs(UnmanagedType.LPStruct)]
         STATPROPSETSTG Stat();
      }

      /// <summary>
      /// Native vtable order is mandatory here: reordering members would call the wrong native
      /// method. Failures throw COMException, which ConvertException can translate.
      /// </summary>
      [ComImport]
      [Guid("0000000b-0000-0000-C000-000000000046")]
      [InterfaceType(k_ItfType.InterfaceIsIUnknown)]
      internal interface IStorage
      {
         /// <summary>
         /// The reserved parameters default to 0 so callers can leave them out.
         /// </summary>
         [return: MarshalAs(UnmanagedType.Interface)]
         ComTypes.IStream CreateStream
         (
            [In, MarshalAs(UnmanagedType.LPWStr)]
            string Name,

            [In]
            STGM_Modes grfMode,

            [In]
            int reserved1 = 0,

            [In]
            int reserved2 = 0
         );

         /// <summary>
         /// reserved1 sits before grfMode, matching the native parameter order, so the arguments
         /// cannot be swapped.
         /// </summary>
         [return: MarshalAs(UnmanagedType.Interface)]
         ComTypes.IStream OpenStream
         (
            [In, MarshalAs(UnmanagedType.LPWStr)]
            string Name,

            [In]
            int reserved1,

            [In]
            STGM_Modes grfMode,

            [In]
            int reserved2 = 0
         );

         [return: MarshalAs(UnmanagedType.Interface)]
         IStorage CreateStorage
         (
            [In, MarshalAs(UnmanagedType.LPWStr)]
            string Name,

            [In]
            STGM_Modes grfMode,

            [In]
            int reserved1 = 0,

            [In]
            int reserved2 = 0
         );

         /// <summary>
         /// snbExclude is passed as an int, so it can only be 0 here.
         /// </summary>
         [return: MarshalAs(UnmanagedType.Interface)]
         IStorage OpenStorage
         (
            [In, MarshalAs(UnmanagedType.LPWStr)]
            String Name,

            [In, MarshalAs(UnmanagedType.Interface)]
            IStorage pstgPriority,

            [In]
            STGM_Modes grfMode,

            [In]
            int snbExclude,

            [In]
            int reserved = 0
         );

         /// <summary>
         /// Copies this storage into pstgDest. rgiidExclude holds ciidExclude interface IDs to
         /// skip.
         /// </summary>
         void CopyTo
         (
            [In]
            int ciidExclude,

            [In]
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
            Guid[] rgiidExclude,

            [In]
            int snbExclude,

            [In, MarshalAs(UnmanagedType.Interface)]
            IStorage pstgDest
         );

         void MoveElementTo
         (
            [In, MarshalAs(UnmanagedType.LPWStr)]
            string Name,

            [In, MarshalAs(UnmanagedType.Interface)]
            IStorage pstgDest,

            [In, MarshalAs(UnmanagedType.LPWStr)]
            string pwcsNewName,

            [In]
            int grfFlags
         );

         /// <summary>
         /// STGC_Flags control how changes in transacted mode are written back.
         /// </summary>
         void Commit(
            [In]
            STGC_Flags grfCommitFlags
         );

         void Revert();

         /// <summary>
         /// Returns an enumerator of STATSTG records for the direct children of this storage.
         /// </summary>
         [return: MarshalAs(UnmanagedType.Interface)]
         IEnumSTATSTG EnumElements
         (
            [In]
            int reserved1 = 0,

            [In]
            int reserved2 = 0,

            [In]
            int reserved3 = 0
         );

         void DestroyElement([In, MarshalAs(UnmanagedType.LPWStr)] string Name);

         void RenameElement
         (
            [In, MarshalAs(UnmanagedType.LPWStr)]
            String OldName,

            [In, MarshalAs(UnmanagedType.LPWStr)]
            String NewName
         );

         /// <summary>
         /// Each time is a FILETIME value passed by reference, in the order creation, access,
         /// modification.
         /// </summary>
         void SetElementTimes
         (
            [In, MarshalAs(UnmanagedType.LPWStr)]
            string Name,

            [In]
            ref Int64    pctime,

            [In]
            ref Int64    patime,

            [In]
            ref Int64    pmtime
            );

         void SetClass
         (
            [In]
            ref Guid clsid
         );

         /// <summary>
         /// Only the bits set in grfMask are replaced by those in grfStateBits.
         /// </summary>
         void SetStateBits
         (
            [In]
            int grfStateBits,

            [In]
            int grfMask
         );

         void Stat
         (
          // pointer to STATSTG structure where statistics are returned
            [Out]
            out STATSTG pstatstg,

          // Values taken from the STATFLAG enumeration.
          // Flags that indicate whether this method
          // returns the name in the pwcsName member of pStatStg.
          // Normally, if the STAT_NONAME flag is not specified,
          // the method allocates memory for the string returned
          // in pWcsName.
            [In]
            STATFLAG grfStatFlag
         );
      }
   }
}
