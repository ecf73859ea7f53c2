/*
 * Defines the sync error kinds plus the stage and run state of a sync task; stage and state are
 * marked for data-contract serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Dralevio.Longinus.Common.SyncFolder
{
	public enum e_SyncErrors
	{
		None,
		FirewallOrNatNotOpen,
		ServiceNotAvailable,
		TorrentStopped,
		AddToTorrentFailed,
		TorrentStartStopFailed,
		CopyFailed,
		NotEnoughDiskSpace
	}

	/// <summary>
	/// The contract name fixes the serialized type name, and members marked EnumMember serialize by
	/// member name, so renaming a member changes the wire value.
	/// </summary>
	[Serializable]
	[DataContract( Name = "SyncTaskStage" )]
	public enum e_SyncTaskStage
	{
		[EnumMember]
		PrepareTarget,
		[EnumMember]
		AddToTorrent,
		[EnumMember]
		Downloading,
		[EnumMember]
		WaitForAppointment,
		[EnumMember]
		Synchronizing,
		[EnumMember]
		Synchronized
	}

	[Serializable]
	[DataContract( Name = "SyncTaskState" )]
	public enum e_SyncTaskState
	{
		[EnumMember]
		Running,
		[EnumMember]
		Stopped,
		[EnumMember]
		Paused,
		[EnumMember]
		Preparing
	}
}
