/*
 * Keeps content records and their progress in an SQLite database and supplies the SQL for the base
 * content manager's command hooks. The constructor opens one connection, wraps it as a shared
 * source and creates the schema through it. GetConnectionSource always returns that same source,
 * and Dispose releases it. tblContentInfo holds one row per Ri with sizes and checksums.
 * tblContentState holds an optional progress row under the same Idx. Commands bind values
 * positionally to '?' markers, so parameters must be added in placeholder order.
 */
namespace Dralevio.Longinus.Common.ContentManagement {
	using System;
	using System.Diagnostics;
	using System.Data;
	using System.Data.Common;
	using System.Data.SQLite;
	using System.Security.Cryptography;

	public class k_SQLiteContentManager : k_DbContentManager, IDisposable {
		public static string MakeConnectionString(string as_DatabaseFullName) {
			return string.Format("Data Source={0};Version=3;New=True;Cache Size=1000;", as_DatabaseFullName);
		}

		public static k_SQLiteContentManager CreateFromDatabasePath(string as_DatabaseFullName) {
			return new k_SQLiteContentManager(MakeConnectionString(as_DatabaseFullName), null);
		}
		public k_SQLiteContentManager(string as_ConnectionString, string as_StorageDirectory) :
			base(SQLiteFactory.Instance, as_ConnectionString, as_StorageDirectory) {
			// The shared source must exist before CreateDatabase runs, since CreateDatabase
			// reaches it through GetConnectionSource.
			mk_SharedConnectionSource = new k_DbSharedConnectionSource(OpenConnection());
			CreateDatabase();
		}
		internal override IDbConnectionSource GetConnectionSource() {
			// Open is called on every request before the one shared instance is handed out.
			mk_SharedConnectionSource.Open();
			return mk_SharedConnectionSource;
		}
		public override void CreateDatabase() {
			using(IDbConnectionSource lk_DbConnection = GetConnectionSource()) {
				try {
					DbCommand lk_DbCommand;
					string ls_Query;
					ls_Query = "PRAGMA temp_store = MEMORY";
					lk_DbCommand = CreateCommand(ls_Query);
					lk_DbCommand.Connection = lk_DbConnection.Connection;
					lk_DbCommand.ExecuteNonQuery();
					ls_Query = "PRAGMA page_size=4096";
					lk_DbCommand = CreateCommand(ls_Query);
					lk_DbCommand.Connection = lk_DbConnection.Connection;
					lk_DbCommand.ExecuteNonQuery();
					ls_Query = "PRAGMA auto_vacuum = 1";
					lk_DbCommand = CreateCommand(ls_Query);
					lk_DbCommand.Connection = lk_DbConnection.Connection;
					lk_DbCommand.ExecuteNonQuery();
					ls_Query = "PRAGMA synchronous = NORMAL";
					lk_DbCommand = CreateCommand(ls_Query);
					lk_DbCommand.Connection = lk_DbConnection.Connection;
					lk_DbCommand.ExecuteNonQuery();

					#region Query
					// AUTOINCREMENT makes SQLite record the largest issued Idx in sqlite_sequence,
					// which CreateSelectIdentityCommand reads.
					ls_Query =
@"CREATE TABLE IF NOT EXISTS tblContentInfo (Idx INTEGER PRIMARY KEY AUTOINCREMENT, 
	Ri NVARCHAR(260) NOT NULL, 
	Size INTEGER NOT NULL, 
	ChecksumType INTEGER, 
	Checksum BLOB, 
	BlockSize INTEGER, 
	BlockChecksumType INTEGER, 
	BlockChecksums BLOB)";
					#endregion
					lk_DbCommand = CreateCommand(ls_Query);
					lk_DbCommand.Connection = lk_DbConnection.Connection;
					lk_DbCommand.ExecuteNonQuery();

					#region Query
					// Idx is not generated here. CreateInsertStateCommand supplies the Idx of the
					// tblContentInfo row, pairing each state row with its info row.
					ls_Query =
@"CREATE TABLE IF NOT EXISTS tblContentState (Idx INTEGER PRIMARY KEY, 
	FullName NVARCHAR(260), 
	FinishedMap BLOB)";
					#endregion
					lk_DbCommand = CreateCommand(ls_Query);
					lk_DbCommand.Connection = lk_DbConnection.Connection;
					lk_DbCommand.ExecuteNonQuery();
				} catch(Exception lk_Exception) {
					Trace.TraceError(lk_Exception.ToString());
				}
			}
		}

		protected override DbCommand CreateSelectIdxCommand(string as_Ri) {
			string ls_Query;
			// Ri has no unique constraint, so LIMIT 1 picks a single row when several share an Ri.
			ls_Query = "SELECT Idx FROM tblContentInfo WHERE Ri = ? LIMIT 1";
			DbCommand lk_DbCommand = CreateCommand(ls_Query);
			lk_DbCommand.Parameters.Add(CreateParameter(DbType.String, as_Ri));
			return lk_DbCommand;
		}

		protected override DbCommand CreateSelectIdentityCommand() {
			string ls_Query;
			// sqlite_sequence holds the largest Idx ever issued for the table, so right after an
			// insert this yields the new row's Idx. Numbers of deleted rows are not handed out
			// again.
			ls_Query = "SELECT seq FROM sqlite_sequence WHERE name = 'tblContentInfo' LIMIT 1";
			return CreateCommand(ls_Query);
		}

		protected override DbCommand CreateSelectInfoCommand(string as_Ri) {
			string ls_Query;
			#region Query
			// The LEFT JOIN keeps content that has no state row and returns null FullName and
			// FinishedMap for it.
			ls_Query =
@"SELECT ci.Idx, ci.Ri, ci.Size, ci.ChecksumType, ci.Checksum, ci.BlockSize, ci.BlockChecksumType, ci.BlockChecksums, cs.FullName, cs.FinishedMap
	FROM tblContentInfo ci LEFT JOIN tblContentState cs ON ci.Idx = cs.Idx 
	WHERE ci.Ri = ? LIMIT 1";
			#endregion
			DbCommand lk_DbCommand = CreateCommand(ls_Query);
			lk_DbCommand.Parameters.Add(CreateParameter(DbType.String, as_Ri));
			return lk_DbCommand;
		}

		protected override DbCommand CreateInsertInfoCommand(IContentInfo ak_ContentInfo) {			
			string ls_Query;
			// Idx is left out so AUTOINCREMENT assigns it; the seven parameters below follow the
			// column list in order.
			ls_Query = "INSERT INTO tblContentInfo (Ri, Size, ChecksumType, Checksum, BlockSize, BlockChecksumType, BlockChecksums) VALUES (?, ?, ?, ?, ?, ?, ?)";
			DbCommand lk_DbCommand = CreateCommand(ls_Query);
			lk_DbCommand.Parameters.Add(CreateParameter(DbType.String, ak_ContentInfo.Ri));
			lk_DbCommand.Parameters.Add(CreateParameter(DbType.Int64, ak_ContentInfo.Size));
			lk_DbCommand.Parameters.Add(CreateParameter(DbType.Int32, ak_ContentInfo.ChecksumType));
			lk_DbCommand.Parameters.Add(CreateParameter(DbType.Object, ak_ContentInfo.Checksum));
			lk_DbCommand.Parameters.Add(CreateParameter(DbType.UInt32, ak_ContentInfo.BlockSize));
			lk_DbCommand.Parameters.Add(CreateParameter(DbType.Int32, ak_ContentInfo.BlockChecksumType));
			lk_DbCommand.Parameters.Add(CreateParameter(DbType.Object, ak_ContentInfo.BlockChecksums));
			return lk_DbCommand;
		}
		protected override DbCommand CreateDeleteInfoCommand(int ai_Idx) {
			string ls_Query;
			ls_Query = "DELETE FROM tblContentInfo WHERE Idx = ?";
			DbCommand lk_DbCommand = CreateCommand(ls_Query);
			lk_DbCommand.Parameters.Add(CreateParameter(DbType.Int32, ai_Idx));
			return lk_DbCommand;
		}
		protected override DbCommand CreateInsertStateCommand(IContentInfo ak_ContentInfo, int ai_Idx) {
			string ls_Query;
			ls_Query = "INSERT INTO tblContentState (Idx, FullName, FinishedMap) VALUES (?, ?, ?)";
			DbCommand lk_DbCommand = CreateCommand(ls_Query);
			lk_DbCommand.Parameters.Add(CreateParameter(DbType.Int32, ai_Idx));
			string ls_FullName = ak_ContentInfo.FilePath;
			// FullName is stored only when FilePath differs from Ri; null means the path equals
			// Ri.
			if(ls_FullName == ak_ContentInfo.Ri) ls_FullName = null;
			lk_DbCommand.Parameters.Add(CreateParameter(DbType.String, ls_FullName)); // FullName
			// FinishedMap is bound as an Object parameter holding CompletedBlocks.ToArray(),
			// evaluated when the command is built.
			lk_DbCommand.Parameters.Add(CreateParameter(DbType.Object, ak_ContentInfo.CompletedBlocks.ToArray())); // FinishedMap
			return lk_DbCommand;
		}
		protected override DbCommand CreateUpdateStateCommand(IContentInfo ak_ContentInfo, int ai_Idx) {
			string ls_Query;
			ls_Query = "UPDATE tblContentState SET FinishedMap = ? WHERE Idx = ?";
			DbCommand lk_DbCommand = CreateCommand(ls_Query);
			// The FinishedMap parameter comes before Idx because the '?' markers bind in the order
			// the parameters are added.
			lk_DbCommand.Parameters.Add(CreateParameter(DbType.Object, ak_ContentInfo.CompletedBlocks.ToArray())); // FinishedMap
			lk_DbCommand.Parameters.Add(CreateParameter(DbType.Int32, ai_Idx));
			return lk_DbCommand;
		}
		protected override DbCommand CreateDeleteStateCommand(int ai_Idx) {
			string ls_Query;
			ls_Query = "DELETE FROM tblContentState WHERE Idx = ?";
			DbCommand lk_DbCommand = CreateCommand(ls_Query);
			lk_DbCommand.Parameters.Add(CreateParameter(DbType.Int32, ai_Idx));
			return lk_DbCommand;
		}
		k_DbSharedConnectionSource mk_SharedConnectionSource;
		/// <summary>
		/// Releases the shared connection source opened in the constructor.
		/// </summary>
		public override void Dispose() {
			mk_SharedConnectionSource.Dispose();
		}
	}
}
