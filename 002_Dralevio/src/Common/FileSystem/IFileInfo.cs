/*
 * Extends a file item with optional metadata. Each typed property stands beside a Has flag, or can
 * be reached generically through e_FileProperty with TryGet, Get, Set and Remove. CopyTo transfers
 * properties to another IFileInfo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;



namespace Dralevio.Common.FileSystem
{
public interface IFileInfo : IFileItem
{
// Checksum
bool HasChecksum { get; }
uint Checksum { get; set; }

// Type
bool HasType { get; }
string Type { get; }

// ContentType
bool HasContentType { get; }
string ContentType { get; }

// Architecture
bool HasArchitecture { get; }
e_ProcessorArchitecture Architecture { get; set; }

// Version
bool HasVersion { get; }
Version Version { get; set; }

// Localized strings
bool HasDescription { get; }
string Description { get; set; }
string Subject { get; set; }
string Author { get; set; }
string Copyright { get; set; }
string Customer { get; set; }
string Keywords { get; set; }
string Comments { get; set; }

// Image:
Size Resolution { get; }

// Audio&Video:
TimeSpan Duration { get; }
string AudioCompression { get; }
string VideoCompression { get; }
int AudioBitRate { get; }
int VideoBitRate { get; }

bool HasAny (e_FilePropertyMask ae_Properties);	// any property from the passed mask
bool Has (e_FileProperty ae_Property);	// one property

IEnumerable <e_FileProperty> Indexes { get; }
e_FilePropertyMask IndexesMask { get; }

bool TryGet <T> (e_FileProperty ae_Property, out T ak_Value);
T Get <T> (e_FileProperty ae_Property);
void Set <T> (e_FileProperty ae_Property, T ak_Value);
bool Remove (e_FileProperty ae_Property);

void CopyTo (IFileInfo ak_Info);
/// <summary>
/// This overload limits the copy to the listed properties.
/// </summary>
void CopyTo (IFileInfo ak_Info, IEnumerable <e_FileProperty> ak_Properties);
} // interface IFileInfo



} // namespace Dralevio.Common.FileSystem
