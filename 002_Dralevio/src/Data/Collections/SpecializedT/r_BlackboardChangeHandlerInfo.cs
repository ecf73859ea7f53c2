/*
 * Describes one subscription: a handler, the change kinds it wants as flags, and a key prefix. The
 * observable blackboards call IsKeyMatched before invoking Handler. Value equality and hashing let
 * equal subscriptions be found or deduplicated in sets and lookups.
 */
using System;
using System.Diagnostics;
using Dralevio.Collections.SpecializedT;

namespace  Dralevio.Data.Collections.SpecializedT {
	/// <summary>
	/// Equality compares the handler by value (target and method), the change kinds exactly and the
	/// prefix ordinally, so two infos built from the same method group and arguments are equal.
	/// </summary>
	[DebuggerDisplay("Key = {Prefix}, Types = {Types}, Handler = {Handler}")]
	public struct r_BlackboardChangeHandlerInfo : IEquatable<r_BlackboardChangeHandlerInfo> {
		public readonly string Prefix;
		public readonly e_BlackboardChangeType Types;
		public readonly BlackboardChangeHandler Handler;


		public static bool operator ==(r_BlackboardChangeHandlerInfo ar_Left, r_BlackboardChangeHandlerInfo ar_Right) {
			return Equals(ar_Left, ar_Right);
		}


		public static bool operator !=(r_BlackboardChangeHandlerInfo ar_Left, r_BlackboardChangeHandlerInfo ar_Right) {
			return !Equals(ar_Left, ar_Right);
		}


		public static bool Equals(r_BlackboardChangeHandlerInfo ar_Left, r_BlackboardChangeHandlerInfo ar_Right) {
			return ar_Left.Handler == ar_Right.Handler &&
				ar_Left.Types == ar_Right.Types &&
				string.Equals(ar_Left.Prefix, ar_Right.Prefix, StringComparison.Ordinal);
		}


		/// <summary>
		/// A null prefix is stored as empty, which makes the subscription match every key.
		/// </summary>
		public r_BlackboardChangeHandlerInfo(string as_KeyPrefix, e_BlackboardChangeType ae_Types, BlackboardChangeHandler ak_Handler) {
			if (ak_Handler == null) {
				throw new ArgumentNullException("ak_Handler");
			}

			this.Prefix = as_KeyPrefix ?? string.Empty;
			this.Types = ae_Types;
			this.Handler = ak_Handler;
		}


		/// <summary>
		/// Matches when the kinds share at least one flag and the key starts with Prefix, compared
		/// ordinally. For example, Prefix "unit." matches "unit.hp" but not "unitx".
		/// </summary>
		public bool IsKeyMatched(e_BlackboardChangeType ae_Types, string as_Key) {
			return
				((Types & ae_Types) != 0) &&
				(string.Equals(as_Key, Prefix) || as_Key.StartsWith(Prefix, StringComparison.Ordinal));
		}


		public bool Equals(r_BlackboardChangeHandlerInfo ar_Other) {
			return Equals(this, ar_Other);
		}


		public override bool Equals(object ak_Obj) {
			return (ak_Obj is r_BlackboardChangeHandlerInfo) && Equals(this, (r_BlackboardChangeHandlerInfo)ak_Obj);
		}


		/// <summary>
		/// Shifts spread Types and the prefix hash apart before XOR-ing them with the handler hash.
		/// Each part follows the Equals comparison, so equal infos hash equally.
		/// </summary>
		public override int GetHashCode() {
			return
				Handler.GetHashCode() ^
				((int)Types << 8) ^
				(Prefix.GetHashCode() << 16);
		}
	}
}
