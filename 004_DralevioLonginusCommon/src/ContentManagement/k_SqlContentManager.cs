/*
 * Supplies SQL Server syntax for the generic database content manager, along with the cache
 * behavior it inherits. CreateDatabase builds an info table keyed by an identity Idx with a unique
 * Ri, and a state table sharing that Idx through a cascading foreign key. The other methods build
 * parameterized commands whose column order and parameter names match what the base class reads
 * and binds.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;

namespace Dralevio.Longinus.Common.ContentManagement
{
	public class k_SqlContentManager : k_DbCachedContentManager, IContentManager
	{
		public k_SqlContentManager(string as_ConnectionString, string as_StorageDirectory, int ai_MaxLastItemCount) :
			base(SqlClientFactory.Instance, as_ConnectionString, as_StorageDirectory, ai_MaxLastItemCount) { }

		/// <summary>
		/// Runs the three DDL batches in order on one connection. Any exception is written to the
		/// trace instead of being thrown, and the steps after the failing one do not run.
		/// </summary>
		public override void CreateDatabase()
		{
			// The IGNORE_DUP_KEY option makes a duplicate Ri insert affect zero rows instead of
			// raising an error. AddInternal treats those zero rows as a failure.
			String infoDdl = @"IF NOT EXISTS (SELECT * FROM dbo.sysobjects WHERE name = 'tblContentInfo')
	CREATE TABLE dbo.tblContentInfo (Idx INTEGER IDENTITY PRIMARY KEY, 
		Ri NVARCHAR(260) NOT NULL, 
		Size BIGINT NOT NULL, 
		ChecksumType INTEGER, 
		Checksum VARBINARY(128), 
		BlockSize INTEGER, 
		BlockChecksumType INTEGER, 
		BlockChecksums IMAGE);

	CREATE UNIQUE INDEX IX_tblContentInfoRi ON dbo.tblContentInfo(Ri) WITH IGNORE_DUP_KEY";

			String stateDdl = @"IF NOT EXISTS (SELECT * FROM dbo.sysobjects WHERE name = 'tblContentState')
	CREATE TABLE dbo.tblContentState (Idx INTEGER PRIMARY KEY, 
	FullName NVARCHAR(260),
	FinishedMap IMAGE)";

			// Deleting an info row also deletes its state row through the ON DELETE CASCADE rule.
			String keyDdl =
@"ALTER TABLE dbo.tblContentState ADD 
	CONSTRAINT [FK_tblContentState_tblContentInfo] FOREIGN KEY (Idx) 
	REFERENCES dbo.tblContentInfo(Idx)
	ON DELETE CASCADE";

			using (IDbConnectionSource lk_ConnectionSource = this.GetConnectionSource())
			{
				try
				{
					DbCommand lk_InfoCommand = this.CreateCommand(infoDdl);
					lk_InfoCommand.Connection = lk_ConnectionSource.Connection;
					lk_InfoCommand.ExecuteNonQuery();

					DbCommand lk_StateCommand = this.CreateCommand(stateDdl);
					lk_StateCommand.Connection = lk_ConnectionSource.Connection;
					lk_StateCommand.ExecuteNonQuery();

					DbCommand lk_KeyCommand = this.CreateCommand(keyDdl);
					lk_KeyCommand.Connection = lk_ConnectionSource.Connection;
					lk_KeyCommand.ExecuteNonQuery();
				}
				catch (Exception ek_Exception)
				{
					Trace.TraceError(ek_Exception.ToString());
				}
			}
		}

		protected override DbCommand CreateSelectIdxCommand(string as_Ri)
		{
			const string lsc_Query = "SELECT TOP 1 Idx FROM dbo.tblContentInfo WHERE (Ri = @Ri)";

			DbCommand lk_Command = this.CreateCommand(lsc_Query);
			lk_Command.Parameters.Add(this.CreateParameter("@Ri", DbType.String, as_Ri));
			return lk_Command;
		}

		/// <summary>
		/// Used right after the insert, inside the same transaction, to find the new Idx. It
		/// returns the last identity value generated on this connection, so inserts by other
		/// writers do not affect it.
		/// </summary>
		protected override DbCommand CreateSelectIdentityCommand()
		{
			const string lsc_Query = "SELECT CAST(@@IDENTITY AS INT)";

			return this.CreateCommand(lsc_Query);
		}

		/// <summary>
		/// The LEFT OUTER JOIN returns NULL FullName and FinishedMap for content without a state
		/// row, which TryGetInternal reads as "no path".
		/// </summary>
		protected override DbCommand CreateSelectInfoCommand(string as_Ri)
		{
			const string lsc_Query =
@"SELECT TOP 1 ci.Idx, ci.Ri, ci.Size, ci.ChecksumType, ci.Checksum, ci.BlockSize, ci.BlockChecksumType, ci.BlockChecksums, cs.FullName, cs.FinishedMap
	FROM dbo.tblContentInfo ci LEFT OUTER JOIN tblContentState cs ON ci.Idx = cs.Idx 
WHERE (ci.Ri = @Ri)";

			DbCommand lk_Command = this.CreateCommand(lsc_Query);
			lk_Command.Parameters.Add(this.CreateParameter("@Ri", DbType.String, as_Ri));
			return lk_Command;
		}

		/// <summary>
		/// BlockSize is stored as INTEGER, so the unsigned value is cast to int.
		/// </summary>
		protected override DbCommand CreateInsertInfoCommand(IContentInfo ak_ContentInfo)
		{
			const string lsc_Query =
@"INSERT INTO dbo.tblContentInfo (Ri, Size, ChecksumType, Checksum, BlockSize, BlockChecksumType, BlockChecksums) VALUES (@Ri, @Size, @ChecksumType, @Checksum, @BlockSize, @BlockChecksumType, @BlockChecksums)";

			DbCommand lk_Command = this.CreateCommand(lsc_Query);
			lk_Command.Parameters.Add(this.CreateParameter("@Ri", DbType.String, ak_ContentInfo.Ri));
			lk_Command.Parameters.Add(this.CreateParameter("@Size", DbType.Int64, ak_ContentInfo.Size));
			lk_Command.Parameters.Add(this.CreateParameter("@ChecksumType", DbType.Int32, (int)ak_ContentInfo.ChecksumType));
			lk_Command.Parameters.Add(this.CreateParameter("@Checksum", DbType.Binary, ak_ContentInfo.Checksum));
			lk_Command.Parameters.Add(this.CreateParameter("@BlockSize", DbType.Int32, (int)ak_ContentInfo.BlockSize));
			lk_Command.Parameters.Add(this.CreateParameter("@BlockChecksumType", DbType.Int32, (int)ak_ContentInfo.BlockChecksumType));
			lk_Command.Parameters.Add(this.CreateParameter("@BlockChecksums", DbType.Binary, ak_ContentInfo.BlockChecksums));
			return lk_Command;
		}

		protected override DbCommand CreateDeleteInfoCommand(int ai_Idx)
		{
			const string lsc_Query = "DELETE FROM dbo.tblContentInfo WHERE (Idx = @Idx)";

			DbCommand lk_Command = this.CreateCommand(lsc_Query);
			lk_Command.Parameters.Add(this.CreateParameter("@Idx", DbType.Int32, ai_Idx));
			return lk_Command;
		}

		/// <summary>
		/// FullName is stored only when the file path differs from the Ri. Otherwise it is left
		/// NULL, and TryGetInternal maps it back to the Ri when a finished map is present.
		/// </summary>
		protected override DbCommand CreateInsertStateCommand(IContentInfo ak_ContentInfo, int ai_Idx)
		{
			const string lsc_Query = "INSERT INTO dbo.tblContentState (Idx, FullName, FinishedMap) VALUES (@Idx, @FullName, @FinishedMap)";

			DbCommand lk_Command = this.CreateCommand(lsc_Query);
			lk_Command.Parameters.Add(this.CreateParameter("@Idx", DbType.Int32, ai_Idx));

			String ls_AssignedFileName = ak_ContentInfo.FilePath;
			if (ls_AssignedFileName != ak_ContentInfo.Ri)
				lk_Command.Parameters.Add(this.CreateParameter("@FullName", DbType.String, ls_AssignedFileName));
			else
				lk_Command.Parameters.Add(this.CreateParameter("@FullName", DbType.String, DBNull.Value));

			lk_Command.Parameters.Add(this.CreateParameter("@FinishedMap", DbType.Binary, ak_ContentInfo.CompletedBlocks.ToArray()));
			return lk_Command;
		}

		/// <summary>
		/// Changes only the finished map and leaves FullName as first inserted. It affects zero
		/// rows when there is no state row yet, which makes SaveStateInternal insert one.
		/// </summary>
		protected override DbCommand CreateUpdateStateCommand(IContentInfo ak_ContentInfo, int ai_Idx)
		{
			const string lsc_Query = "UPDATE dbo.tblContentState SET FinishedMap = @FinishedMap WHERE (Idx = @Idx)";

			DbCommand lk_Command = this.CreateCommand(lsc_Query);
			lk_Command.Parameters.Add(this.CreateParameter("@FinishedMap", DbType.Binary, ak_ContentInfo.CompletedBlocks.ToArray()));
			lk_Command.Parameters.Add(this.CreateParameter("@Idx", DbType.Int32, ai_Idx));
			return lk_Command;
		}

		protected override DbCommand CreateDeleteStateCommand(int ai_Idx)
		{
			const string lsc_Query = "DELETE FROM dbo.tblContentState WHERE (Idx = @Idx)";

			DbCommand lk_Command = this.CreateCommand(lsc_Query);
			lk_Command.Parameters.Add(this.CreateParameter("@Idx", DbType.Int32, ai_Idx));
			return lk_Command;
		}
	}
}
