/*
 * Supplies SQL Server commands to the cached content manager base class, keeping content
 * descriptions in tblContentInfo and per-file download state in tblContentState. Each instance is
 * bound to one team index: it filters lookups and deletes of info rows on Team_Idx and stamps that
 * index on inserts. State rows are keyed by the info row's Idx and hold the local path and the
 * completed-block bitmap. A foreign key with ON DELETE CASCADE removes a state row together with
 * its info row.
 */
using System;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using Dralevio.Collections.Specialized;
using System.Xml.Serialization;

namespace Dralevio.Longinus.Common.ContentManagement
{
	public class k_SqlTeamContentManager : k_DbCachedContentManager, IContentManager
	{
		/// <summary>
		/// Scopes this manager to one team's rows in tblContentInfo; the state commands address
		/// rows by Idx and do not use it.
		/// </summary>
		private readonly int mi_TeamIdx;

		public k_SqlTeamContentManager(string as_ConnectionString, int ai_TeamIdx, 
			string as_StorageDirectory, int ai_MaxLastItemCount)
			: base(SqlClientFactory.Instance, as_ConnectionString, as_StorageDirectory, ai_MaxLastItemCount)
		{
			mi_TeamIdx = ai_TeamIdx;
		}

		/// <summary>
		/// Creates the database, if the current database is not a Content Manager database.
		/// </summary>
		public override void CreateDatabase()
		{
			// The unique index covers Ri alone, so one Ri can have at most one row across all
			// teams. IGNORE_DUP_KEY makes a duplicate insert get dropped with a warning instead of
			// raising an error.
			string ls_CreateInfoTableText =
				"IF NOT EXISTS (SELECT * FROM dbo.sysobjects WHERE name = 'tblContentInfo')\r\n" +
				"\tCREATE TABLE dbo.tblContentInfo (Idx INTEGER IDENTITY PRIMARY KEY, \r\n" +
				"\t\tRi NVARCHAR(260) NOT NULL, \r\n" +
				"\t\tSize BIGINT NOT NULL, \r\n" +
				"\t\tChecksumType INTEGER, \r\n" +
				"\t\tChecksum VARBINARY(128), \r\n" +
				"\t\tBlockSize INTEGER, \r\n" +
				"\t\tBlockChecksumType INTEGER, \r\n" +
				"\t\tBlockChecksums IMAGE,\r\n" +
				"\t\tTeam_Idx INTEGER);\r\n" +
				"\r\n" +
				"\tCREATE UNIQUE INDEX IX_tblContentInfoRi" +
					" ON dbo.tblContentInfo(Ri) WITH IGNORE_DUP_KEY;\r\n" +
				"\r\n" +
				"\tCREATE INDEX IX_tblContentInfoTeam ON dbo.tblContentInfo(Team_Idx)";
			string ls_CreateStateTableText =
				"IF NOT EXISTS (SELECT * FROM dbo.sysobjects WHERE name = 'tblContentState')\r\n" +
				"\tCREATE TABLE dbo.tblContentState (Idx INTEGER PRIMARY KEY, \r\n" +
				"\tFullName NVARCHAR(260),\r\n" +
				"\tFinishedMap IMAGE)";
			// Unlike the two creates, this has no existence check, so on an already-created
			// database it fails and is caught below.
			string ls_AlterStateTableText =
				"ALTER TABLE dbo.tblContentState ADD \r\n" +
				"\tCONSTRAINT [FK_tblContentState_tblContentInfo] FOREIGN KEY (Idx) \r\n" +
				"\tREFERENCES dbo.tblContentInfo(Idx)\r\n" +
				"\tON DELETE CASCADE";
			using (IDbConnectionSource lk_ConSrc = GetConnectionSource())
			{
				// All three statements share one try, so if one throws, the ones after it are
				// skipped and the error is only traced.
				try
				{
					DbCommand lk_Command = CreateCommand(ls_CreateInfoTableText);
					lk_Command.Connection = lk_ConSrc.Connection;
					lk_Command.ExecuteNonQuery();
					DbCommand lk_Command2 = CreateCommand(ls_CreateStateTableText);
					lk_Command2.Connection = lk_ConSrc.Connection;
					lk_Command2.ExecuteNonQuery();
					DbCommand lk_Command3 = CreateCommand(ls_AlterStateTableText);
					lk_Command3.Connection = lk_ConSrc.Connection;
					lk_Command3.ExecuteNonQuery();
				}
				catch (Exception lk_Ex)
				{
					Trace.TraceError(lk_Ex.ToString());
				}
			}
		}

		protected override DbCommand CreateSelectIdxCommand(string as_Ri)
		{
			string ls_CommandText = "SELECT TOP 1 Idx FROM dbo.tblContentInfo " +
				"WHERE (Team_Idx = @Team_Idx) AND (Ri = @Ri)";
			DbCommand lk_Command = CreateCommand(ls_CommandText);
			lk_Command.Parameters.Add(CreateParameter("@Ri", DbType.String, as_Ri));
			lk_Command.Parameters.Add(CreateParameter("@Team_Idx", DbType.Int32, mi_TeamIdx));
			return lk_Command;
		}

		/// <summary>
		/// Takes the last identity value generated on this connection as the id of the row just
		/// inserted, so inserts by other writers do not affect it.
		/// </summary>
		protected override DbCommand CreateSelectIdentityCommand()
		{
			return CreateCommand("SELECT CAST(@@IDENTITY AS INT)");
		}

		protected override DbCommand CreateSelectInfoCommand(string as_Ri)
		{
			// The LEFT OUTER JOIN keeps info rows without a state row, and FullName and
			// FinishedMap then come back NULL, matching unassigned content.
			string ls_CommandText = "SELECT TOP 1 ci.Idx, ci.Ri, ci.Size, ci.ChecksumType, ci.Checksum, ci.BlockSize, ci.BlockChecksumType, ci.BlockChecksums, cs.FullName, cs.FinishedMap\r\n" +
				"\tFROM dbo.tblContentInfo ci LEFT OUTER JOIN tblContentState cs ON ci.Idx = cs.Idx \r\n" +
				"WHERE (ci.Team_Idx = @Team_Idx) AND (ci.Ri = @Ri)";
			DbCommand lk_Command = CreateCommand(ls_CommandText);
			lk_Command.Parameters.Add(CreateParameter("@Ri", DbType.String, as_Ri));
			lk_Command.Parameters.Add(CreateParameter("@Team_Idx", DbType.Int32, mi_TeamIdx));
			return lk_Command;
		}

		protected override DbCommand CreateInsertInfoCommand(IContentInfo ak_ContentInfo)
		{
			string ls_CommandText = "INSERT INTO dbo.tblContentInfo (Ri, Size, ChecksumType, Checksum, BlockSize, BlockChecksumType, BlockChecksums, Team_Idx)" +
				" VALUES (@Ri, @Size, @ChecksumType, @Checksum, @BlockSize, @BlockChecksumType, @BlockChecksums, @Team_Idx)";
			DbCommand lk_Command = CreateCommand(ls_CommandText);
			lk_Command.Parameters.Add(CreateParameter("@Ri", DbType.String, ak_ContentInfo.Ri));
			lk_Command.Parameters.Add(CreateParameter("@Size", DbType.Int64, ak_ContentInfo.Size));
			lk_Command.Parameters.Add(CreateParameter("@ChecksumType", DbType.Int32, (int)ak_ContentInfo.ChecksumType));
			lk_Command.Parameters.Add(CreateParameter("@Checksum", DbType.Binary, ak_ContentInfo.Checksum));
			// BlockSize is a UInt32 but the column is INTEGER, hence the cast to int.
			lk_Command.Parameters.Add(CreateParameter("@BlockSize", DbType.Int32, (int)ak_ContentInfo.BlockSize));
			lk_Command.Parameters.Add(CreateParameter("@BlockChecksumType", DbType.Int32, (int)ak_ContentInfo.BlockChecksumType));
			lk_Command.Parameters.Add(CreateParameter("@BlockChecksums", DbType.Binary, ak_ContentInfo.BlockChecksums));
			lk_Command.Parameters.Add(CreateParameter("@Team_Idx", DbType.Int32, mi_TeamIdx));
			return lk_Command;
		}

		protected override DbCommand CreateDeleteInfoCommand(int ai_Idx)
		{
			string ls_CommandText = "DELETE FROM dbo.tblContentInfo " +
				"WHERE (Team_Idx = @Team_Idx) AND (Idx = @Idx)";
			DbCommand lk_Command = CreateCommand(ls_CommandText);
			lk_Command.Parameters.Add(CreateParameter("@Idx", DbType.Int32, ai_Idx));
			lk_Command.Parameters.Add(CreateParameter("@Team_Idx", DbType.Int32, mi_TeamIdx));
			return lk_Command;
		}

		protected override DbCommand CreateInsertStateCommand(IContentInfo ak_ContentInfo, int ai_Idx)
		{
			string ls_CommandText = "INSERT INTO dbo.tblContentState (Idx, FullName, FinishedMap)" +
				" VALUES (@Idx, @FullName, @FinishedMap)";
			DbCommand lk_Command = CreateCommand(ls_CommandText);
			lk_Command.Parameters.Add(CreateParameter("@Idx", DbType.Int32, ai_Idx));
			string ls_FilePath = ak_ContentInfo.FilePath;
			// NULL is stored when the path equals Ri, which mirrors k_ContentInfo.FilePath falling
			// back to Ri when no separate path is kept.
			if (ls_FilePath != ak_ContentInfo.Ri)
				lk_Command.Parameters.Add(CreateParameter("@FullName", DbType.String, ls_FilePath));
			else lk_Command.Parameters.Add(CreateParameter("@FullName", DbType.String, DBNull.Value));
			// CompletedBlocks has to be non-null here, so only assigned content can get a state
			// row.
			lk_Command.Parameters.Add(CreateParameter("@FinishedMap", DbType.Binary, ak_ContentInfo.CompletedBlocks.ToArray()));
			return lk_Command;
		}

		protected override DbCommand CreateUpdateStateCommand(IContentInfo ak_ContentInfo, int ai_Idx)
		{
			// Only the bitmap changes after insertion; FullName keeps the value first written.
			string ls_CommandText = "UPDATE dbo.tblContentState SET FinishedMap = @FinishedMap WHERE (Idx = @Idx)";
			DbCommand lk_Command = CreateCommand(ls_CommandText);
			lk_Command.Parameters.Add(CreateParameter("@FinishedMap", DbType.Binary, ak_ContentInfo.CompletedBlocks.ToArray()));
			lk_Command.Parameters.Add(CreateParameter("@Idx", DbType.Int32, ai_Idx));
			return lk_Command;
		}

		protected override DbCommand CreateDeleteStateCommand(int ai_Idx)
		{
			// Removes only the state row and leaves the description in place; deleting the info
			// row would also remove this row through the cascade.
			string ls_CommandText = "DELETE FROM dbo.tblContentState WHERE (Idx = @Idx)";
			DbCommand lk_Command = CreateCommand(ls_CommandText);
			lk_Command.Parameters.Add(CreateParameter("@Idx", DbType.Int32, ai_Idx));
			return lk_Command;
		}

	}
}
