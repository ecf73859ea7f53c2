/*
 * Keeps a small ring of recently used k_ContentInfo objects in front of the database-backed
 * manager, so that lookups by Ri can often skip a query. Each public method first searches the
 * ring under a lock on the list. On a miss it calls the inherited *Internal database methods with
 * the lock released, then takes the lock again to write the result back into the ring. Because the
 * class lists IContentManager again, calls made through that interface reach these methods instead
 * of the base class's methods of the same name.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Dralevio.Longinus.Common.ContentManagement
{
	public abstract class k_DbCachedContentManager : k_DbContentManager, IContentManager, IDisposable
	{
		/// <summary>
		/// Capacity of the ring. Zero leaves mk_LastInfoList null, and every method then becomes a
		/// plain database call.
		/// </summary>
		protected readonly int mi_MaxLastItemCount;
		/// <summary>
		/// Ring storage and also the lock object for all cache access. It is null when caching is
		/// off or after Dispose.
		/// </summary>
		private List<k_ContentInfo> mk_LastInfoList;
		/// <summary>
		/// Slot written most recently, or -1 while nothing has been written. The next AddLastItem
		/// writes to the slot after it.
		/// </summary>
		private int mi_LastInfoIndex;

		internal k_DbCachedContentManager(DbProviderFactory ak_DbFactory, string as_DbConnectionString, string as_StorageDirectory, int ai_MaxLastItemCount) :
				base(ak_DbFactory, as_DbConnectionString, as_StorageDirectory)
		{
			mi_MaxLastItemCount = ai_MaxLastItemCount;
			if (mi_MaxLastItemCount != 0)
				mk_LastInfoList = new List<k_ContentInfo>(mi_MaxLastItemCount);
			mi_LastInfoIndex = -1;
		}

		/// <summary>
		/// Callers must hold the lock. With capacity 3, the index goes -1→0, 1, 2 and the list
		/// grows by Add. The fourth call wraps 3 to 0 and overwrites slot 0, which holds the oldest
		/// entry.
		/// </summary>
		private void AddLastItem(k_ContentInfo ak_ContentInfo)
		{
			if (++mi_LastInfoIndex >= mi_MaxLastItemCount)
				mi_LastInfoIndex = 0;

			if (mi_LastInfoIndex < mk_LastInfoList.Count)
				mk_LastInfoList[mi_LastInfoIndex] = ak_ContentInfo;
			else
				mk_LastInfoList.Add(ak_ContentInfo);
		}

		/// <summary>
		/// Keeps mi_LastInfoIndex on the same entry after later items shift left. For example,
		/// [A,B,C] with index 1, remove 0 → [B,C] with index 0, still on B. Removing slot 0 while
		/// the index is 0 moves the index to the new last slot, or back to -1 when the list becomes
		/// empty.
		/// </summary>
		private void RemoveLastItemAt(int ai_Index)
		{
			mk_LastInfoList.RemoveAt(ai_Index);

			if (ai_Index <= mi_LastInfoIndex)
				if (mi_LastInfoIndex == 0)
					mi_LastInfoIndex = mk_LastInfoList.Count - 1;
				else
					--mi_LastInfoIndex;
		}

		/// <summary>
		/// A cache miss only asks the database for the Idx and does not add anything to the ring.
		/// </summary>
		public bool Contains(string as_Ri)
		{
			if (mk_LastInfoList != null)
				lock (mk_LastInfoList)
				{
					if (mk_LastInfoList.Exists(delegate(k_ContentInfo ak_TestContentInfo) { return ak_TestContentInfo != null && ak_TestContentInfo.Ri == as_Ri; }))
						return true;
				}

			int li_Idx;
			return this.TrySelectIdxInternal(as_Ri, out li_Idx);
		}

		/// <summary>
		/// Unlike the base Add, this does no file existence or size check. AddInternal sets mi_Id
		/// before the item is cached, so Remove and SaveState can later take the Idx from the
		/// cached entry.
		/// </summary>
		public void Add(IContentInfo ak_ContentInfo)
		{
			int li_Idx;
			this.AddInternal(ak_ContentInfo, out li_Idx);

			if (mk_LastInfoList != null && ak_ContentInfo is k_ContentInfo)
				lock (mk_LastInfoList)
				{
					this.AddLastItem((k_ContentInfo)ak_ContentInfo);
				}
		}

		/// <summary>
		/// A hit returns the cached instance itself, so every caller shares and can change the same
		/// object.
		/// </summary>
		public bool TryGet(string as_Ri, out IContentInfo ak_ContentInfo)
		{
			int li_LastListIdx = -1;
			if (this.mk_LastInfoList != null)
				lock (mk_LastInfoList)
				{
					li_LastListIdx = this.mk_LastInfoList.FindIndex(delegate(k_ContentInfo ak_TestContentInfo) { return ak_TestContentInfo != null && ak_TestContentInfo.Ri == as_Ri; });
					if (li_LastListIdx != -1)
					{
						ak_ContentInfo = this.mk_LastInfoList[li_LastListIdx];
						return true;
					}
				}

			int li_Idx;
			if (!this.TryGetInternal(as_Ri, out li_Idx, out ak_ContentInfo))
				return false;

			// The cast below holds because TryGetInternal always builds a k_ContentInfo.
			if (mk_LastInfoList != null)
				lock (mk_LastInfoList)
				{
					if (li_LastListIdx != -1 && this.mk_LastInfoList[li_LastListIdx].mi_Id == li_Idx)
						this.mk_LastInfoList[li_LastListIdx] = (k_ContentInfo)ak_ContentInfo;
					else
						this.AddLastItem((k_ContentInfo)ak_ContentInfo);
				}

			return true;
		}

		/// <summary>
		/// The Idx and object come from the ring when possible. Otherwise they come from the
		/// database, and the row is then deleted and evicted from the ring by Idx.
		/// </summary>
		public bool Remove(string as_Ri)
		{
			int li_LastListIdx = -1;
			int li_Idx = -1;
			IContentInfo lk_ContentInfo = null;
			if (mk_LastInfoList != null)
				lock (mk_LastInfoList)
				{
					li_LastListIdx = this.mk_LastInfoList.FindIndex(delegate(k_ContentInfo ak_TestContentInfo) { return ak_TestContentInfo != null && ak_TestContentInfo.Ri == as_Ri; });
					if (li_LastListIdx != -1)
					{
						li_Idx = mk_LastInfoList[li_LastListIdx].mi_Id;
						lk_ContentInfo = this.mk_LastInfoList[li_LastListIdx];
					}
				}

			// The database is queried only when the ring had no entry for this Ri.
			if (li_Idx == -1 && !this.TryGetInternal(as_Ri, out li_Idx, out lk_ContentInfo))
				return false;

			bool lb_Res = this.RemoveInternal(li_Idx, lk_ContentInfo);

			if (mk_LastInfoList != null)
				lock (mk_LastInfoList)
				{
					// Looks up the slot again by Idx before removing it. The lock was released
					// during RemoveInternal, so another thread may have changed the list.
					li_LastListIdx = this.mk_LastInfoList.FindIndex(delegate(k_ContentInfo ak_TestContentInfo) { return ak_TestContentInfo != null && ak_TestContentInfo.mi_Id == li_Idx; });
					if (li_LastListIdx != -1)
						this.RemoveLastItemAt(li_LastListIdx);
				}
			return lb_Res;
		}

		/// <summary>
		/// The Idx comes from the object's own mi_Id, then from a cached entry, then from the
		/// database, in that order. After the save, the object is put into the ring.
		/// </summary>
		public void SaveState(IContentInfo ak_ContentInfo)
		{
			string ls_Ri = ak_ContentInfo.Ri;

			int li_Idx = -1;
			if (ak_ContentInfo is k_ContentInfo)
				li_Idx = ((k_ContentInfo)ak_ContentInfo).mi_Id;

			int li_LastListIdx = -1;
			if (mk_LastInfoList != null)
				lock (mk_LastInfoList)
				{
					// A match by reference is tried first. Only if none is found is a different
					// cached object with the same Ri used.
					li_LastListIdx = this.mk_LastInfoList.FindIndex(delegate(k_ContentInfo ak_TestContentInfo) { return ak_TestContentInfo == ak_ContentInfo; });
					if (li_LastListIdx == -1)
						li_LastListIdx = this.mk_LastInfoList.FindIndex(delegate(k_ContentInfo ak_TestContentInfo) { return ak_TestContentInfo != null && ak_TestContentInfo.Ri == ls_Ri; });
					if (li_LastListIdx != -1 && li_Idx == -1)
						li_Idx = this.mk_LastInfoList[li_LastListIdx].mi_Id;
				}

			if (li_Idx == -1 && !this.TrySelectIdxInternal(ls_Ri, out li_Idx))
				throw new System.IO.FileNotFoundException(String.Format("Content file '{0}' not found", ak_ContentInfo.IsAssigned ? ak_ContentInfo.FilePath : ak_ContentInfo.Ri));

			this.SaveStateInternal(li_Idx, ak_ContentInfo);

			// The slot found earlier is reused only if it still holds the same Idx, because the
			// lock was released during the save. Otherwise the object is added as a new entry.
			if (mk_LastInfoList != null && ak_ContentInfo is k_ContentInfo)
				lock (mk_LastInfoList)
				{
					if (li_LastListIdx != -1 && mk_LastInfoList[li_LastListIdx].mi_Id == li_Idx)
						this.mk_LastInfoList[li_LastListIdx] = (k_ContentInfo)ak_ContentInfo;
					else
						this.AddLastItem((k_ContentInfo)ak_ContentInfo);
				}
		}

		/// <summary>
		/// Empties and drops the ring, so later calls behave as if caching were off.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			if (mk_LastInfoList != null)
			{
				mk_LastInfoList.Clear();
				mi_LastInfoIndex = -1;
				mk_LastInfoList = null;
			}
		}
	}
}
