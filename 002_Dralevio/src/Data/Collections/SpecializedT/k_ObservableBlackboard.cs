/*
 * Decorates a single blackboard so that its mutations reach registered change handlers. Each
 * mutating member first captures the affected entries from the source, then performs the change on
 * the source, then notifies matching handlers with the old and new entries. Reads, counts and
 * enumeration pass straight through. Version calls are forwarded, and the ITrackedBlackboard ones
 * require the source to implement that interface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;

namespace  Dralevio.Data.Collections.SpecializedT {
	public class k_ObservableBlackboard : ITrackedBlackboard {
		public k_ObservableBlackboard(IBlackboard ak_SrcBoard, IEnumerable<r_BlackboardChangeHandlerInfo> ak_HandlerInfos) {
			this.mk_SrcBoard = ak_SrcBoard;
			this.mk_HandlerInfos = ak_HandlerInfos;
		}


		/// <summary>
		/// Handlers run synchronously in the order of mk_HandlerInfos and receive the source's Id
		/// and prefix. A null key is matched and reported as an empty string.
		/// </summary>
		private void FireChange(e_BlackboardChangeType ae_Type, string as_Key, r_Expirable? ar_OldItem, r_Expirable? ar_NewItem) {
			foreach (var k_HandlerInfo in mk_HandlerInfos) {
				if (k_HandlerInfo.IsKeyMatched(ae_Type, as_Key ?? string.Empty)) {
					k_HandlerInfo.Handler(mk_SrcBoard.Id, mk_SrcBoard.GetPrefix(), ae_Type, as_Key ?? string.Empty, ar_OldItem, ar_NewItem);
				}
			}
		}


		public int Id { get { return mk_SrcBoard.Id; } }


		public string GetPrefix() {
			return mk_SrcBoard.GetPrefix();
		}


		public IEnumerable<KeyValuePair<string, r_Expirable>> FindAll(string as_KeySearchPattern) {
			return mk_SrcBoard.FindAll(as_KeySearchPattern);
		}


		public int RemoveAll(string as_KeySearchPattern) {
			// FindAll runs before RemoveAll so the removed entries can be reported as old items.
			var k_RemovedPairs = mk_SrcBoard.FindAll(as_KeySearchPattern);

			var li_ResultCount = mk_SrcBoard.RemoveAll(as_KeySearchPattern);

			// When the count is positive, each pair FindAll returned is reported as a Remove with
			// its old entry.
			if (li_ResultCount > 0) {
				foreach (var k_Pair in k_RemovedPairs) {
					FireChange(e_BlackboardChangeType.Remove, k_Pair.Key, k_Pair.Value, null);
				}				
			}

			return li_ResultCount;
		}


		public IEnumerable<KeyValuePair<string, r_Expirable>> FindExpired() {
			return mk_SrcBoard.FindExpired();
		}


		public int RemoveExpired() {
			// Captured before removal like RemoveAll above, but these entries are reported with
			// the Expired kind rather than Remove.
			var k_ExpiredPairs = mk_SrcBoard.FindExpired();

			var li_ResultCount = mk_SrcBoard.RemoveExpired();

			if (li_ResultCount > 0) {
				foreach (var k_Pair in k_ExpiredPairs) {
					FireChange(e_BlackboardChangeType.Expired, k_Pair.Key, k_Pair.Value, null);
				}
			}

			return li_ResultCount;
		}


		public void Add(string as_Key, r_Expirable ar_Item) {
			mk_SrcBoard.Add(as_Key, ar_Item);

			// Fires only after the source Add returns, so an add that throws raises no event.
			FireChange(e_BlackboardChangeType.Add, as_Key, null, ar_Item);
		}


		public bool ContainsKey(string as_Key) {
			return mk_SrcBoard.ContainsKey(as_Key);
		}


		public ICollection<string> Keys {
			get { return mk_SrcBoard.Keys; }
		}


		public bool Remove(string as_Key) {
			// Reads the old entry before removal so the notification can carry it. Nothing fires
			// when the key was absent.
			var k_Old = mk_SrcBoard.GetN(as_Key);

			if (!((IDictionary<string, r_Expirable>)mk_SrcBoard).Remove(as_Key)) {
				return false;
			}

			FireChange(e_BlackboardChangeType.Remove, as_Key, k_Old, null);

			return true;
		}


		public bool TryGetValue(string as_Key, out r_Expirable ar_Item) {
			return mk_SrcBoard.TryGetValue(as_Key, out ar_Item);
		}


		public ICollection<r_Expirable> Values {
			get { return mk_SrcBoard.Values; }
		}


		public r_Expirable this[string as_Key] {
			get { return mk_SrcBoard[as_Key]; }

			set {
				// The old entry, which is null when the key was absent, decides Add versus Modify.
				// For example, setting a key that already holds an entry reports Modify with both
				// entries.
				var k_Old = mk_SrcBoard.GetN(as_Key);

				((IDictionary<string, r_Expirable>)mk_SrcBoard)[as_Key] = value;

				var ae_Type = k_Old == null ? e_BlackboardChangeType.Add : e_BlackboardChangeType.Modify;
				FireChange(ae_Type, as_Key, k_Old, value);
			}
		}


		bool IBlackboard.TryGetAppliedVersion(out long al_Version) {
			return mk_SrcBoard.TryGetAppliedVersion(out al_Version);
		}


		void IBlackboard.ApplyChanges(long al_Version, IEnumerable<KeyValuePair<string, r_Expirable>> ak_ChangedPairs) {
			// Reads old entries before ApplyChanges, and only for keys that some handler watches
			// for any kind of change. ToList forces the reads now, because the deferred query
			// would otherwise run after the apply. A pair with a null value is reported as Remove.
			var k_Changes =
				(from p in ak_ChangedPairs
				where mk_HandlerInfos.Any(handle => (handle.IsKeyMatched(e_BlackboardChangeType.All, p.Key)))
				select new BlackboardChangedInfo(p.Key, mk_SrcBoard.GetN(p.Key), p.Value))
				.ToList();

			mk_SrcBoard.ApplyChanges(al_Version, ak_ChangedPairs);

			foreach (var k_Change in k_Changes) {
				FireChange(k_Change.Type, k_Change.Key, k_Change.OldValue, k_Change.NewValue);
			}
		}


		bool IBlackboard.RemoveAppliedVersion() {
			return mk_SrcBoard.RemoveAppliedVersion();
		}


		public void Add(KeyValuePair<string, r_Expirable> ar_Item) {
			this.Add(ar_Item.Key, ar_Item.Value);
		}


		public void Clear() {
			// Clears through RemoveAll("*"), so each entry the source finds for that pattern is
			// reported as a Remove.
			RemoveAll("*");
		}


		public bool Contains(KeyValuePair<string, r_Expirable> ar_Pair) {
			return mk_SrcBoard.Contains(ar_Pair);
		}


		public void CopyTo(KeyValuePair<string, r_Expirable>[] ak_Array, int ai_ArrayIndex) {
			mk_SrcBoard.CopyTo(ak_Array, ai_ArrayIndex);
		}


		public int Count {
			get { return mk_SrcBoard.Count; }
		}


		public bool IsReadOnly {
			get { return mk_SrcBoard.IsReadOnly; }
		}


		/// <summary>
		/// Removes only when the stored entry equals the given one by r_Expirable.Equals. The final
		/// Remove re-reads the entry and raises the notification.
		/// </summary>
		public bool Remove(KeyValuePair<string, r_Expirable> ar_Item) {
			r_Expirable k_Value;
			if (!TryGetValue(ar_Item.Key, out k_Value)) {
				return false;
			}

			if (!ar_Item.Value.Equals(k_Value)) {
				return false;
			}

			return Remove(ar_Item.Key);
		}


		public IEnumerator<KeyValuePair<string, r_Expirable>> GetEnumerator() {
			return mk_SrcBoard.GetEnumerator();
		}


		IEnumerator IEnumerable.GetEnumerator() {
			return ((IEnumerable)mk_SrcBoard).GetEnumerator();
		}


		bool ITrackedBlackboard.TryGetChanges(long? al_MinVersion, out long al_Version, out IEnumerable<KeyValuePair<string, r_Expirable>> ak_ChangedPairs) {
			// Throws NotSupportedException rather than returning false when the source does not
			// track changes.
			var k_TBoard = mk_SrcBoard as ITrackedBlackboard;
			if (k_TBoard == null) {
				throw new NotSupportedException("Underlying blackboard does not implement ITrackedBlackboard interface");
			}

			return k_TBoard.TryGetChanges(al_MinVersion, out al_Version, out ak_ChangedPairs);
		}


		int ITrackedBlackboard.RemoveDeletionChanges(long? al_MaxVersion) {
			var k_TBoard = mk_SrcBoard as ITrackedBlackboard;
			if (k_TBoard == null) {
				throw new NotSupportedException("Underlying blackboard does not implement ITrackedBlackboard interface");
			}

			return k_TBoard.RemoveDeletionChanges(al_MaxVersion);
		}


		/// <summary>
		/// Does not dispose the source board, unlike ObservableMultiBlackboard.
		/// </summary>
		public void Dispose() {
			// ничего не делаем
		}

		#region Fields
		private readonly IBlackboard mk_SrcBoard;
		/// <summary>
		/// Enumerated afresh on every notification and during ApplyChanges filtering.
		/// </summary>
		private IEnumerable<r_BlackboardChangeHandlerInfo> mk_HandlerInfos;
		#endregion
	}
}
