using System;



namespace Dralevio.Common.FileSystem
{



/// <summary>
/// A test run for each item of a two-path operation. The last argument is passed through from the
/// caller unchanged.
/// </summary>
public delegate bool BinaryOpCondition (IFileSystem ak_FileSystem, string as_SrcPath, string as_DestPath,
                                        IFileItem ak_SrcPhysItem, object ak_Parameter);

/// <summary>
/// Called when an item fails. The exception is passed in, and the return value decides what happens
/// next.
/// </summary>
public delegate bool BinaryOpErrorCondition (IFileSystem ak_FileSystem, string as_SrcPath,
                                             string as_DestPath, IFileItem ak_SrcPhysItem,
                                             Exception ak_Exception, object ak_Parameter);

/// <summary>
/// A test run for each item of a one-path operation. The last argument is passed through from the
/// caller unchanged.
/// </summary>
public delegate bool UnaryOpCondition (IFileSystem ak_FileSystem, string as_Path, IFileItem ak_PhysItem,
                                       object ak_Parameter);

/// <summary>
/// Called when an item of a one-path operation fails. The exception is passed in, and the return
/// value decides what happens next.
/// </summary>
public delegate bool UnaryOpErrorCondition (IFileSystem ak_FileSystem, string as_Path, IFileItem ak_PhysItem,
                                            Exception ak_Exception, object ak_Parameter);

} // namespace Dralevio.Common.FileSystem
