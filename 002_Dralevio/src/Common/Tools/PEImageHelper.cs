using System;
using System.IO;
using System.Text;

namespace Dralevio.Common.Tools
{
	/// <summary>
	/// Reads the headers and the string table of PE images (exe, dll) without loading them.
	/// </summary>
	public static class PEImageHelper
	{
		private const int ResourceDirectory = 2;
		private const int ClrDirectory = 14;
		private const int StringTableType = 6;

		/// <summary>
		/// Gets the processor architecture the image is built for: MSIL for a .NET image that runs on
		/// any processor, Unknown for a file that is no PE image.
		/// </summary>
		public static e_ProcessorArchitecture GetArchitecture(string as_Path)
		{
			using (BinaryReader lk_Reader = new BinaryReader(File.OpenRead(as_Path)))
			{
				k_Image lk_Image = k_Image.Read(lk_Reader);
				if (lk_Image == null)
					return e_ProcessorArchitecture.Unknown;
				switch (lk_Image.mw_Machine)
				{
					case 0x014C:
						long ll_Clr = lk_Image.GetDirectoryOffset(ClrDirectory);
						if (ll_Clr >= 0)
						{
							// IMAGE_COR20_HEADER.Flags: ILONLY without 32BITREQUIRED runs on any processor
							lk_Reader.BaseStream.Position = ll_Clr + 16;
							if ((lk_Reader.ReadUInt32() & 3) == 1)
								return e_ProcessorArchitecture.MSIL;
						}
						return e_ProcessorArchitecture.Intel;
					case 0x8664: return e_ProcessorArchitecture.AMD64;
					case 0x0200: return e_ProcessorArchitecture.IA64;
					case 0x01C0:
					case 0x01C4: return e_ProcessorArchitecture.ARM;
					default: return e_ProcessorArchitecture.Unknown;
				}
			}
		}

		/// <summary>
		/// Gets a string of the image's string table (first language found), or null when the image
		/// has no string with that id.
		/// </summary>
		public static string GetStringResource(string as_Path, int ai_Id)
		{
			using (BinaryReader lk_Reader = new BinaryReader(File.OpenRead(as_Path)))
			{
				k_Image lk_Image = k_Image.Read(lk_Reader);
				long ll_Base = lk_Image == null ? -1 : lk_Image.GetDirectoryOffset(ResourceDirectory);
				if (ll_Base < 0)
					return null;
				// the strings are stored in blocks of 16, block n + 1 holding the ids 16n to 16n + 15
				long ll_Entry = FindEntry(lk_Reader, ll_Base, ll_Base, StringTableType);
				ll_Entry = FindEntry(lk_Reader, ll_Base, ll_Entry, (ai_Id >> 4) + 1);
				ll_Entry = FindEntry(lk_Reader, ll_Base, ll_Entry, -1);
				if (ll_Entry < 0)
					return null;
				lk_Reader.BaseStream.Position = ll_Entry;
				long ll_Data = lk_Image.ToOffset(lk_Reader.ReadUInt32());
				if (ll_Data < 0)
					return null;
				lk_Reader.BaseStream.Position = ll_Data;
				for (int li_Index = ai_Id & 15; li_Index > 0; li_Index--)
					lk_Reader.BaseStream.Position += lk_Reader.ReadUInt16() * 2;
				int li_Length = lk_Reader.ReadUInt16();
				return li_Length == 0 ? null : Encoding.Unicode.GetString(lk_Reader.ReadBytes(li_Length * 2));
			}
		}

		// finds the entry with the id (any entry for a negative id) in a resource directory and returns
		// the file offset of what it points to, or -1
		private static long FindEntry(BinaryReader ak_Reader, long al_Base, long al_Directory, int ai_Id)
		{
			if (al_Directory < 0)
				return -1;
			ak_Reader.BaseStream.Position = al_Directory + 12;
			int li_Count = ak_Reader.ReadUInt16() + ak_Reader.ReadUInt16();
			for (int li_Index = 0; li_Index < li_Count; li_Index++)
			{
				uint lui_Name = ak_Reader.ReadUInt32();
				uint lui_Offset = ak_Reader.ReadUInt32();
				if (ai_Id < 0 || lui_Name == (uint)ai_Id)
					return al_Base + (lui_Offset & 0x7FFFFFFF);
			}
			return -1;
		}

		// the parts of the PE headers that are needed here
		private sealed class k_Image
		{
			public ushort mw_Machine;
			private uint[] mui_DirectoryRva = new uint[16];
			private uint[] mui_SectionRva, mui_SectionSize, mui_SectionRaw;

			public static k_Image Read(BinaryReader ak_Reader)
			{
				Stream lk_Stream = ak_Reader.BaseStream;
				if (lk_Stream.Length < 0x40 || ak_Reader.ReadUInt16() != 0x5A4D)
					return null;
				lk_Stream.Position = 0x3C;
				uint lui_Header = ak_Reader.ReadUInt32();
				if (lui_Header + 24L > lk_Stream.Length)
					return null;
				lk_Stream.Position = lui_Header;
				if (ak_Reader.ReadUInt32() != 0x4550)
					return null;
				k_Image lk_Image = new k_Image();
				lk_Image.mw_Machine = ak_Reader.ReadUInt16();
				int li_Sections = ak_Reader.ReadUInt16();
				lk_Stream.Position += 12;
				int li_OptionalSize = ak_Reader.ReadUInt16();
				lk_Stream.Position += 2;
				long ll_Optional = lk_Stream.Position;
				if (li_OptionalSize > 0)
				{
					// the data directories follow NumberOfRvaAndSizes, at 92 (PE32) or 108 (PE32+)
					lk_Stream.Position = ll_Optional + (ak_Reader.ReadUInt16() == 0x20B ? 108 : 92);
					uint lui_Count = Math.Min(ak_Reader.ReadUInt32(), 16);
					for (int li_Index = 0; li_Index < lui_Count; li_Index++)
					{
						lk_Image.mui_DirectoryRva[li_Index] = ak_Reader.ReadUInt32();
						if (ak_Reader.ReadUInt32() == 0)
							lk_Image.mui_DirectoryRva[li_Index] = 0;
					}
				}
				lk_Stream.Position = ll_Optional + li_OptionalSize;
				lk_Image.mui_SectionRva = new uint[li_Sections];
				lk_Image.mui_SectionSize = new uint[li_Sections];
				lk_Image.mui_SectionRaw = new uint[li_Sections];
				for (int li_Index = 0; li_Index < li_Sections; li_Index++)
				{
					lk_Stream.Position += 8;
					uint lui_VirtualSize = ak_Reader.ReadUInt32();
					lk_Image.mui_SectionRva[li_Index] = ak_Reader.ReadUInt32();
					lk_Image.mui_SectionSize[li_Index] = Math.Max(lui_VirtualSize, ak_Reader.ReadUInt32());
					lk_Image.mui_SectionRaw[li_Index] = ak_Reader.ReadUInt32();
					lk_Stream.Position += 16;
				}
				return lk_Image;
			}

			// the file offset of a data directory, or -1 when the image has none
			public long GetDirectoryOffset(int ai_Directory)
			{
				return mui_DirectoryRva[ai_Directory] == 0 ? -1 : ToOffset(mui_DirectoryRva[ai_Directory]);
			}

			// the file offset of a relative virtual address, or -1 when no section holds it
			public long ToOffset(uint aui_Rva)
			{
				for (int li_Index = 0; li_Index < mui_SectionRva.Length; li_Index++)
				{
					if (aui_Rva >= mui_SectionRva[li_Index] && aui_Rva - mui_SectionRva[li_Index] < mui_SectionSize[li_Index])
						return mui_SectionRaw[li_Index] + (long)(aui_Rva - mui_SectionRva[li_Index]);
				}
				return -1;
			}
		}
	}
}
