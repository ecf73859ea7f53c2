/*
 * Pairs one key with its old and new blackboard entries and derives the change kind from them.
 */
using System;
using Dralevio.Common;

namespace Dralevio.Collections.SpecializedT {
	internal struct BlackboardChangedInfo {
		#region Fields
		private readonly string key;
		private r_Expirable? oldValue;
		private r_Expirable newValue;
		#endregion

		public BlackboardChangedInfo(string key, r_Expirable? oldValue, r_Expirable newValue) {
			this.oldValue = oldValue;
			this.newValue = newValue;
			this.key = key;
		}

		/// <summary>
		/// A null new Value reads as Remove; otherwise an old entry that is present and has a
		/// non-null Value gives Modify, and a missing or null old entry gives Add.
		/// </summary>
		public e_BlackboardChangeType Type {
			get {
				if (newValue.Value == null) {
					return e_BlackboardChangeType.Remove;
				}

				if (oldValue.HasValue && (oldValue.Value.Value != null)) {
					return e_BlackboardChangeType.Modify;
				}

				return e_BlackboardChangeType.Add;
			}
		}


		public string Key {
			get { return key; }
		}


		public r_Expirable? OldValue {
			get { return oldValue; }
		}


		public r_Expirable? NewValue {
			get { return newValue; }
		}
	}
}
