/*
 * Stores content descriptions (Ri, size, checksums, block checksums) and their per-file state
 * (file path, finished-block map) in two tables, through ADO.NET provider factories. Subclasses
 * supply the SQL through the abstract Create*Command methods, and this class runs those commands.
 * Every operation opens its own connection through GetConnectionSource and disposes it at the end.
 * Multi-statement writes are wrapped in a transaction. File paths are resolved against an optional
 * storage directory. Two connection-source wrappers follow: one reference-counts a shared
 * connection, and one simply owns a connection.
 */
using System;
using System.IO;
using System.Data;
using System.Data.Common;

namespace Dralevio.Longinus.Common.ContentManagement
{
	/// <summary>
	/// Subclasses must return commands with parameters already bound. The *Internal methods attach
	/// the connection and transaction themselves.
	/// </summary>
	public abstract class k_DbContentManager : IContentManager, IDisposable
	{
		protected const string ms_InfoTableName = "tblContentInfo";
		protected const string ms_StateTableName = "tblContentState";

		protected readonly DbProviderFactory mk_DbFactory;
		protected readonly string ms_DbConnectionString;
		protected readonly string ms_StorageDirectory;

		public abstract void CreateDatabase();

		/// <summary>
		/// The Idx must be in the first column. It is read both through a reader and through
		/// ExecuteScalar.
		/// </summary>
		protected abstract DbCommand CreateSelectIdxCommand(string as_Ri);
		/// <summary>
		/// May yield null or DBNull. AddInternal then falls back to selecting the Idx by Ri.
		/// </summary>
		protected abstract DbCommand CreateSelectIdentityCommand();
		/// <summary>
		/// Must return columns in the order TryGetInternal reads them: Idx, Ri, Size, ChecksumType,
		/// Checksum, BlockSize, BlockChecksumType, BlockChecksums, then the file path and the
		/// finished map, which may be null.
		/// </summary>
		protected abstract DbCommand CreateSelectInfoCommand(string as_Ri);

		protected abstract DbCommand CreateInsertInfoCommand(IContentInfo ak_ContentInfo);
		protected abstract DbCommand CreateDeleteInfoCommand(int ai_Idx);
		protected abstract DbCommand CreateInsertStateCommand(IContentInfo ak_ContentState, int ai_Idx);
		protected abstract DbCommand CreateUpdateStateCommand(IContentInfo ak_ContentState, int ai_Idx);
		protected abstract DbCommand CreateDeleteStateCommand(int ai_Idx);

		/// <summary>
		/// Maps an ADO.NET provider name to a concrete manager. SqlClient gets a 1000-entry cache.
		/// Any other name throws NotSupportedException.
		/// </summary>
		public static k_DbContentManager CreateContentManager(string as_ProviderName, string as_ConnectionString, string as_StorageDirectory)
		{
			switch (as_ProviderName)
			{
			case "System.Data.SqlClient":
				return new k_SqlContentManager(as_ConnectionString, as_StorageDirectory, 1000);
			case "System.Data.SQLite":
				return new k_SQLiteContentManager(as_ConnectionString, as_StorageDirectory);
			default:
				throw new NotSupportedException("Data provider '" + as_ProviderName + "' not supported");
			}
		}

		/// <summary>
		/// Creates the storage directory if it is given. A null directory makes ResolveFilePath
		/// resolve paths against the process's current directory.
		/// </summary>
		public k_DbContentManager(DbProviderFactory ak_DbFactory, string as_DbConnectionString, string as_StorageDirectory)
		{
			mk_DbFactory = ak_DbFactory;
			ms_DbConnectionString = as_DbConnectionString;
			if (as_StorageDirectory != null)
				Directory.CreateDirectory(as_StorageDirectory);
			ms_StorageDirectory = as_StorageDirectory;
		}

		protected DbConnection OpenConnection()
		{
			DbConnection lk_Connection = mk_DbFactory.CreateConnection();
			lk_Connection.ConnectionString = ms_DbConnectionString;
			lk_Connection.Open();
			return lk_Connection;
		}

		/// <summary>
		/// Virtual, so that a subclass can hand out a different connection source. This default
		/// gives each call a fresh open connection that is closed when the source is disposed.
		/// </summary>
		internal virtual IDbConnectionSource GetConnectionSource()
		{
			return new k_DbConnectionSource(this.OpenConnection());
		}

		protected DbCommand CreateCommand(string as_CommandText)
		{
			DbCommand lk_Command = mk_DbFactory.CreateCommand();
			lk_Command.CommandText = as_CommandText;
			return lk_Command;
		}

		protected DbParameter CreateParameter(DbType ak_DbType, object ak_Value)
		{
			DbParameter lk_Parameter = mk_DbFactory.CreateParameter();
			lk_Parameter.DbType = ak_DbType;
			lk_Parameter.Value = ak_Value;
			return lk_Parameter;
		}

		protected DbParameter CreateParameter(string as_ParameterName, DbType ak_DbType, object ak_Value)
		{
			DbParameter lk_Parameter = mk_DbFactory.CreateParameter();
			lk_Parameter.ParameterName = as_ParameterName;
			lk_Parameter.DbType = ak_DbType;
			lk_Parameter.Value = ak_Value;
			return lk_Parameter;
		}

		/// <summary>
		/// Returns false with ai_Idx = -1 when no row matches.
		/// </summary>
		protected bool TrySelectIdxInternal(string as_Ri, out int ai_Idx)
		{
			using (IDbConnectionSource lk_ConnectionSource = this.GetConnectionSource())
			using (DbCommand lk_Command = this.CreateSelectIdxCommand(as_Ri))
			{
				lk_Command.Connection = lk_ConnectionSource.Connection;
				using (DbDataReader lk_Reader = lk_Command.ExecuteReader(CommandBehavior.SingleRow))
				{
					if (!lk_Reader.Read())
					{
						ai_Idx = -1;
						return false;
					}

					ai_Idx = lk_Reader.GetInt32(0);
					return true;
				}
			}
		}

		/// <summary>
		/// Rebuilds a k_ContentInfo from one joined row. It returns false when there is no row or
		/// when a checksum column is shorter than its expected length.
		/// </summary>
		protected bool TryGetInternal(string as_Ri, out int ai_Idx, out IContentInfo ak_ContentInfo)
		{
			using (IDbConnectionSource lk_ConnectionSource = this.GetConnectionSource())
			using (DbCommand lk_Command = CreateSelectInfoCommand(as_Ri))
			{
				lk_Command.Connection = lk_ConnectionSource.Connection;
				using (DbDataReader lk_Reader = lk_Command.ExecuteReader(CommandBehavior.SingleRow))
				{
					if (!lk_Reader.Read())
					{
						ak_ContentInfo = null;
						ai_Idx = -1;
						return false;
					}

					ai_Idx = lk_Reader.GetInt32(0);
					String ls_Ri = lk_Reader.GetString(1);
					long li_Size = lk_Reader.GetInt64(2);
					e_ChecksumType le_ChecksumType = (e_ChecksumType)lk_Reader.GetInt32(3);
					// The buffer size comes from the checksum type, so a stored value shorter than
					// that counts as a failure.
					byte[] lk_Checksum = new byte[k_ContentInfo.ChecksumSizeBytes(le_ChecksumType)];
					if (lk_Reader.GetBytes(4, 0, lk_Checksum, 0, lk_Checksum.Length) != lk_Checksum.Length)
					{
						ak_ContentInfo = null;
						return false;
					}

					uint lui_BlockSize = (uint)lk_Reader.GetInt32(5);
					e_ChecksumType le_BlockChecksumType = (e_ChecksumType)lk_Reader.GetInt32(6);
					// Expected length is the block count times the size of one block checksum. For
					// example, 4 blocks with 20-byte checksums means 80 bytes are read. The cast
					// to long keeps the product from overflowing int.
					byte[] lk_BlockChecksums = new byte[(long)k_ContentInfo.CalculateBlockCount(li_Size, lui_BlockSize) * k_ContentInfo.ChecksumSizeBytes(le_BlockChecksumType)];
					if (lk_Reader.GetBytes(7, 0, lk_BlockChecksums, 0, lk_BlockChecksums.Length) != lk_BlockChecksums.Length)
					{
						ak_ContentInfo = null;
						return false;
					}

					string ls_FilePath = lk_Reader.GetValue(8) as string;
					byte[] lk_FinishedMap = lk_Reader.GetValue(9) as byte[];
					// A state row with no stored path means the file lives at its Ri. When both
					// values are null there is no state row, and the path stays null.
					if (ls_FilePath == null && lk_FinishedMap != null)
						ls_FilePath = ls_Ri;
					if (ls_FilePath != null)
						ls_FilePath = this.ResolveFilePath(ls_FilePath);

					ak_ContentInfo = new k_ContentInfo(ai_Idx, ls_Ri, li_Size, lui_BlockSize, le_BlockChecksumType, lk_BlockChecksums, le_ChecksumType, lk_Checksum, ls_FilePath, lk_FinishedMap);
					return true;
				}
			}
		}

		/// <summary>
		/// Inserts the info row, reads back its Idx inside the same transaction, and inserts a
		/// state row only for assigned content. Any exception before Commit leaves the transaction
		/// uncommitted, so it is rolled back on dispose.
		/// </summary>
		protected void AddInternal(IContentInfo ak_ContentInfo, out int ai_Idx)
		{
			using (IDbConnectionSource lk_ConnectionSource = this.GetConnectionSource())
			using (DbTransaction lk_Transaction = lk_ConnectionSource.Connection.BeginTransaction())
			{
				using (DbCommand lk_Command = this.CreateInsertInfoCommand(ak_ContentInfo))
				{
					lk_Command.Connection = lk_ConnectionSource.Connection;
					lk_Command.Transaction = lk_Transaction;
					// Zero affected rows counts as failure. On SQL Server this is also what a
					// duplicate Ri produces, because the unique index ignores duplicate keys.
					if (lk_Command.ExecuteNonQuery() == 0)
						throw new DataException("Cannot insert content info due to a database error");
				}

				object lk_Identity = null;
				using (DbCommand lk_Command = this.CreateSelectIdentityCommand())
				{
					lk_Command.Connection = lk_ConnectionSource.Connection;
					lk_Command.Transaction = lk_Transaction;
					lk_Identity = lk_Command.ExecuteScalar();
				}

				// The select by Ri runs inside the transaction, so it can see the row that was
				// just inserted.
				if (lk_Identity == null || lk_Identity == DBNull.Value)
				{
					using (DbCommand lk_Command = this.CreateSelectIdxCommand(ak_ContentInfo.Ri))
					{
						lk_Command.Connection = lk_ConnectionSource.Connection;
						lk_Command.Transaction = lk_Transaction;
						lk_Identity = lk_Command.ExecuteScalar();
						if (lk_Identity == null || lk_Identity == DBNull.Value)
							throw new DataException("Cannot retrieve content info due to a database error");
					}
				}

				ai_Idx = Convert.ToInt32(lk_Identity);

				// Writes the new Idx back into the object, which the caching subclass relies on to
				// find entries by Idx.
				if (ak_ContentInfo is k_ContentInfo)
					((k_ContentInfo)ak_ContentInfo).mi_Id = ai_Idx;

				if (ak_ContentInfo.IsAssigned)
				{
					using (DbCommand lk_Command = this.CreateInsertStateCommand(ak_ContentInfo, ai_Idx))
					{
						lk_Command.Connection = lk_ConnectionSource.Connection;
						lk_Command.Transaction = lk_Transaction;
						if (lk_Command.ExecuteNonQuery() == 0)
							throw new DataException("Cannot insert content state due to a database error");
					}
				}

				lk_Transaction.Commit();
			}
		}

		/// <summary>
		/// Tries an update first and falls back to an insert when no state row exists. Only an
		/// insert that also affects zero rows throws.
		/// </summary>
		protected void SaveStateInternal(int ai_Idx, IContentInfo ak_ContentInfo)
		{
			using (IDbConnectionSource lk_ConnectionSource = this.GetConnectionSource())
			{
				using (DbCommand lk_Command = CreateUpdateStateCommand(ak_ContentInfo, ai_Idx))
				{
					lk_Command.Connection = lk_ConnectionSource.Connection;
					if (lk_Command.ExecuteNonQuery() != 0)
						return;
				}

				using (DbCommand lk_Command = CreateInsertStateCommand(ak_ContentInfo, ai_Idx))
				{
					lk_Command.Connection = lk_ConnectionSource.Connection;
					if (lk_Command.ExecuteNonQuery() == 0)
						throw new System.IO.FileNotFoundException(
							String.Format("Content file '{0}' not found", ak_ContentInfo.IsAssigned ? ak_ContentInfo.FilePath : ak_ContentInfo.Ri));
				}
			}
		}

		/// <summary>
		/// The file is released before any database change. If that throws, the method returns
		/// false and the rows stay.
		/// </summary>
		protected bool RemoveInternal(int ai_Idx, IContentInfo ak_ContentInfo)
		{
			try
			{
				ak_ContentInfo.ReleaseFile(true);
			}
			catch (Exception)
			{
				return false;
			}

			using (IDbConnectionSource lk_ConnectionSource = this.GetConnectionSource())
			using (DbTransaction lk_Transaction = lk_ConnectionSource.Connection.BeginTransaction())
			{
				// The state row is deleted first because it references the info row. Only the info
				// delete decides the result.
				using (DbCommand lk_Command = this.CreateDeleteStateCommand(ai_Idx))
				{
					lk_Command.Connection = lk_ConnectionSource.Connection;
					lk_Command.Transaction = lk_Transaction;
					lk_Command.ExecuteNonQuery();
				}
				bool lb_Res = false;
				using (DbCommand lk_Command = this.CreateDeleteInfoCommand(ai_Idx))
				{
					lk_Command.Connection = lk_ConnectionSource.Connection;
					lk_Command.Transaction = lk_Transaction;
					lb_Res = (lk_Command.ExecuteNonQuery() != 0);
				}
				lk_Transaction.Commit();
				return lb_Res;
			}
		}

		public bool Contains(string as_Ri)
		{
			int li_Idx;
			return this.TrySelectIdxInternal(as_Ri, out li_Idx);
		}

		public bool TryGet(string as_Ri, out IContentInfo ak_ContentInfo)
		{
			int li_Idx;
			return this.TryGetInternal(as_Ri, out li_Idx, out ak_ContentInfo);
		}

		/// <summary>
		/// Assigned content must exist on disk at its resolved path with exactly the declared size
		/// before anything is inserted.
		/// </summary>
		public void Add(IContentInfo ak_ContentInfo)
		{
			int li_Idx;
			if (ak_ContentInfo.IsAssigned)
			{
				string ls_FilePath = this.ResolveFilePath(ak_ContentInfo.FilePath);
				FileInfo lk_FileInfo = new FileInfo(ls_FilePath);
				if (!lk_FileInfo.Exists)
					throw new FileNotFoundException("The content file not found", ls_FilePath);
				if (lk_FileInfo.Length != ak_ContentInfo.Size)
					throw new InvalidDataException("The content file '" + ls_FilePath + "' has wrong size");
			}
			this.AddInternal(ak_ContentInfo, out li_Idx);
		}

		public bool Remove(string as_Ri)
		{
			int li_Idx;
			IContentInfo lk_ContentInfo;
			if (!this.TryGetInternal(as_Ri, out li_Idx, out lk_ContentInfo))
				return false;
			return this.RemoveInternal(li_Idx, lk_ContentInfo);
		}

		/// <summary>
		/// A k_ContentInfo supplies its own Idx without a query. Other implementations are looked
		/// up by Ri.
		/// </summary>
		public void SaveState(IContentInfo ak_ContentInfo)
		{
			int li_Idx = -1;
			if (ak_ContentInfo is k_ContentInfo)
				li_Idx = ((k_ContentInfo)ak_ContentInfo).mi_Id;
			else if (!this.TrySelectIdxInternal(ak_ContentInfo.Ri, out li_Idx))
				throw new InvalidOperationException(String.Format("Content file '{0}' not found", ak_ContentInfo.IsAssigned ? ak_ContentInfo.FilePath : ak_ContentInfo.Ri));
			this.SaveStateInternal(li_Idx, ak_ContentInfo);
		}

		/// <summary>
		/// The file is always created at the path resolved from the Ri, and the resulting state is
		/// then saved.
		/// </summary>
		public IContentInfo CreateFile(string as_Ri, bool ab_ReserveSpace)
		{
			int li_Idx;
			IContentInfo lk_ContentInfo;
			if (!this.TryGetInternal(as_Ri, out li_Idx, out lk_ContentInfo))
				throw new InvalidOperationException(String.Format("Content file '{0}' not found", as_Ri));

			string ls_FilePath = this.ResolveFilePath(as_Ri);
			lk_ContentInfo.CreateFile(ls_FilePath, false, ab_ReserveSpace);
			this.SaveStateInternal(li_Idx, lk_ContentInfo);

			return lk_ContentInfo;
		}

		/// <summary>
		/// Skips the checks in Add and inserts straight away.
		/// </summary>
		public IContentInfo AddFile(string as_Ri, string as_FilePath, uint aui_BlockSize)
		{
			k_ContentInfo lk_ContentInfo = new k_ContentInfo(as_Ri, as_FilePath, aui_BlockSize);

			int li_Idx;
			this.AddInternal(lk_ContentInfo, out li_Idx);

			return lk_ContentInfo;
		}

		/// <summary>
		/// With storage "D:\store" and Ri "a\b.bin", the result is "D:\store\a\b.bin". A rooted Ri
		/// is kept as it is by Path.Combine. GetFullPath then normalizes the result.
		/// </summary>
		public string ResolveFilePath(string as_Ri)
		{
			if (ms_StorageDirectory != null)
				as_Ri = Path.Combine(ms_StorageDirectory, as_Ri);
			return Path.GetFullPath(as_Ri);
		}

		/// <summary>
		/// Virtual, so that a manager disposed through this type closes what its subclass holds.
		/// </summary>
		public virtual void Dispose()
		{
		}
	}

	/// <summary>
	/// Lets several users share one connection. The count tracks how many still hold it, and the
	/// connection is disposed when the last one releases it.
	/// </summary>
	class k_DbSharedConnectionSource : IDbConnectionSource, IDisposable
	{
		private readonly DbConnection mk_DbConnection;
		private int mi_ConnectionCount;

		public k_DbSharedConnectionSource(DbConnection ak_DbConnection)
		{
			mk_DbConnection = ak_DbConnection;
			// A connection that is already open counts as one holder.
			mi_ConnectionCount = (mk_DbConnection.State == ConnectionState.Open) ? 1 : 0;
		}

		public void Open()
		{
			// Only the first holder actually opens the connection.
			if (System.Threading.Interlocked.Increment(ref mi_ConnectionCount) == 1)
				mk_DbConnection.Open();
		}

		public DbConnection Connection
		{
			get { return mk_DbConnection; }
		}

		public void Dispose()
		{
			// The holder that brings the count to zero disposes the connection.
			if (System.Threading.Interlocked.Decrement(ref mi_ConnectionCount) == 0)
				mk_DbConnection.Dispose();
		}
	}

	/// <summary>
	/// Owns a single connection and disposes it together with itself.
	/// </summary>
	class k_DbConnectionSource : IDbConnectionSource, IDisposable
	{
		private readonly DbConnection mk_DbConnection;

		internal k_DbConnectionSource(DbConnection ak_DbConnection)
		{
			mk_DbConnection = ak_DbConnection;
		}

		public DbConnection Connection
		{
			get { return mk_DbConnection; }
		}

		public void Dispose()
		{
			mk_DbConnection.Dispose();
		}
	}
}
