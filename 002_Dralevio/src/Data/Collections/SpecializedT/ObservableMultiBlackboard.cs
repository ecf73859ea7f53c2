/*
 * Wraps a multi-id blackboard. After each write or removal it forwards, it calls every registered
 * handler whose prefix and change kinds match, once per id. Reads, prefix lookup and disposal pass
 * straight through. The handler sequence is enumerated on each notification, and no path reports
 * an old entry.
 */
using System;
using System.Collections.Generic;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;

namespace  Dralevio.Data.Collections.SpecializedT {
	public class ObservableMultiBlackboard : IMultiBlackboard {
		#region Fields
		private readonly IMultiBlackboard sourceBlackboard;
		private readonly IEnumerable<r_BlackboardChangeHandlerInfo> handlerInfos;
		#endregion

		public ObservableMultiBlackboard(IMultiBlackboard srcBoard, IEnumerable<r_BlackboardChangeHandlerInfo> handlerInfos) {
			if (handlerInfos == null) {
				throw new ArgumentNullException("handlerInfos");
			}

			if (srcBoard == null) {
				throw new ArgumentNullException("srcBoard");
			}

			this.sourceBlackboard = srcBoard;
			this.handlerInfos = handlerInfos;
		}


		/// <summary>
		/// A null key is matched and reported as an empty string. The prefix is re-read from the
		/// source board for each matching handler.
		/// </summary>
		private void FireChange(int id, e_BlackboardChangeType changeType, string key, r_Expirable? oldItem, r_Expirable? newItem) {
			foreach (var handlerInfo in handlerInfos) {
				if (handlerInfo.IsKeyMatched(changeType, key ?? string.Empty)) {
					handlerInfo.Handler(id, sourceBlackboard.GetPrefix(), changeType, key ?? string.Empty, oldItem, newItem);
				}
			}
		}


		public string GetPrefix() {
			return sourceBlackboard.GetPrefix();
		}


		public IEnumerable<KeyValuePair<int, KeyValuePair<string, r_Expirable>>> GetMultiple(IEnumerable<int> ids, string key) {
			return sourceBlackboard.GetMultiple(ids, key);
		}


		public IEnumerable<KeyValuePair<int, KeyValuePair<string, r_Expirable>>> FindAllMultiple(IEnumerable<int> ids, string keySearchPattern) {
			return sourceBlackboard.FindAllMultiple(ids, keySearchPattern);
		}


		/// <summary>
		/// Reports Set with no old entry after the write, even for ids that already held the key.
		/// </summary>
		public void SetMultiple(IEnumerable<int> ids, string key, r_Expirable item) {
			sourceBlackboard.SetMultiple(ids, key, item);

			const e_BlackboardChangeType k_changeType = e_BlackboardChangeType.Set;

			foreach (var id in ids) {
				FireChange(id, k_changeType, key, null, item);
			}
		}


		/// <summary>
		/// ids is enumerated once by the source and again for notifications, so a lazy sequence
		/// must yield the same ids both times.
		/// </summary>
		public int RemoveMultiple(IEnumerable<int> ids, string key) {
			var removedCount = sourceBlackboard.RemoveMultiple(ids, key);

			if (removedCount > 0) {

				const e_BlackboardChangeType k_changeType = e_BlackboardChangeType.Remove;

				foreach (var id in ids) {
					// Removals are reported with the removed key and no values. Every id is
					// reported once the total count is above zero.
					FireChange(id, k_changeType, key, null, null);
				}
			}

			return removedCount;
		}


		/// <summary>
		/// Pattern removals are reported with an empty key, so only handlers with an empty Prefix
		/// receive them.
		/// </summary>
		public int RemoveAllMultiple(IEnumerable<int> ids, string keySearchPattern) {
			var removedCount = sourceBlackboard.RemoveAllMultiple(ids, keySearchPattern);

			if (removedCount > 0) {

				const e_BlackboardChangeType k_changeType = e_BlackboardChangeType.Remove;

				foreach (var id in ids) {
					FireChange(id, k_changeType, string.Empty, null, null);
				}
			}

			return removedCount;
		}


		public void Dispose() {
			sourceBlackboard.Dispose();
		}
	}
}
