using System;

namespace Dralevio.Longinus.Common
{
  /// <summary>
  /// The values are implicit ordinals starting at 0, so inserting a member would shift every later
  /// value.
  /// </summary>
  [Serializable]
  public enum e_ScreenshotType
  {
    /// <summary>
    /// Joint Photographic Experts Group
    /// </summary>
    JPG,
    /// <summary>
    /// Portable Network Graphics
    /// </summary>
    PNG,
    /// <summary>
    /// Graphics Interchange Format
    /// </summary>
    GIFF,
    /// <summary>
    /// Bitmap
    /// </summary>
    BMP
  };
}
