/*
 * Keeps content descriptions keyed by their Ri string and covers lookup, adding, removing, saving
 * one entry's state, creating or registering a file for an Ri, and mapping an Ri to a file path.
 */
namespace Dralevio.Longinus.Common.ContentManagement
{
  public interface IContentManager
  {
    bool Contains(string as_Ri);
    bool TryGet(string as_Ri, out IContentInfo ak_ContentInfo);

    void Add(IContentInfo ak_ContentInfo);
    bool Remove(string as_Ri);

    void SaveState(IContentInfo ak_ContentInfo);

    IContentInfo CreateFile(string as_Ri, bool ab_ReserveSpace);
    IContentInfo AddFile(string as_Ri, string as_FilePath, uint aui_BlockSize);

    string ResolveFilePath(string as_Ri);
  }
}
