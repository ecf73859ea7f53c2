/*
 * Exercises the blackboard key-value store through xUnit facts: typed reads and writes with
 * expiry, trailing-star patterns, purging of expired entries across ids, change tracking with
 * replication, change handlers, and id-shifted multi-boards. Most facts build a fresh
 * k_MemoryMultiBlackboardManager, sometimes wrapped by k_BlackboardManager with a fixed id, and
 * take boards from it by prefix. The handler facts share the OnChange method and its mk_Events
 * list. xUnit makes a new class instance for each fact, so the list starts empty every time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Longinus.Common.Blackboard;
using Xunit;

namespace Tests
{
    public class BlackboardTests
    {
        [Fact]
        public void Store_TypedValuesWithExpiry_ThroughIBlackboardExt()
        {
            // k_BlackboardManager is built here over id 1, so its Get takes only a board prefix.
            var lk_Manager = new k_BlackboardManager(new k_MemoryMultiBlackboardManager(null), 1);
            var lk_Board = lk_Manager.Get("Pool.");
            // SetValue gives no expiry, which reads back as r_Expirable.NeverExpiredTime. Set with
            // a one-minute TimeSpan gives an expiry between now and a minute from now.
            lk_Board.SetValue("Version", 2);
            lk_Board.Set("Job", "x", TimeSpan.FromMinutes(1));

            int li_Version;
            Assert.True(lk_Board.TryGetValue("Version", out li_Version));
            Assert.Equal(2, li_Version);
            Assert.Equal(r_Expirable.NeverExpiredTime, lk_Board["Version"].ExpirationTime);
            string ls_Job;
            DateTime lr_Expiry;
            Assert.True(lk_Board.TryGet("Job", out ls_Job, out lr_Expiry));
            Assert.True(lr_Expiry > DateTime.UtcNow && lr_Expiry <= DateTime.UtcNow.AddMinutes(1));
            // A typed read of a key holding another type, or of a missing key, gives null rather
            // than throwing. "Job" holds a string, so GetNValue<int> yields null.
            Assert.Null(lk_Board.GetNValue<int>("Job"));
            Assert.Null(lk_Board.GetN("Missing"));
            // AddValue refuses a key that already exists, where SetValue would overwrite it.
            Assert.Throws<ArgumentException>(() => lk_Board.AddValue("Version", 3));

            // CmpNSetValue reports false when the stored value already equals the new one (2), and
            // true when it writes a different one (3).
            Assert.False(lk_Board.CmpNSetValue("Version", 2));
            Assert.True(lk_Board.CmpNSetValue("Version", 3));
            // The value stays "x", yet the call reports true. The new expiry lies about an hour
            // past the stored one, far beyond the one-second TimeSpan passed last.
            Assert.True(lk_Board.CmpNSet("Job", "x", DateTime.UtcNow.AddHours(1), TimeSpan.FromSeconds(1)));

            // Keys are relative to the board prefix and shared with other boards of the id.
            Assert.Equal(3, lk_Manager.Get("").GetNValue<int>("Pool.Version"));
            // A manager over a separate in-memory store starts with no keys under the same prefix.
            Assert.Empty(new k_BlackboardManager(new k_MemoryMultiBlackboardManager(null), 2).Get("Pool.").Keys);
        }

        [Fact]
        public void Patterns_FindAndRemoveByTrailingStar()
        {
            // Get(1, null) gives a board with no prefix, so keys are matched as written.
            var lk_Board = new k_MemoryMultiBlackboardManager(null).Get(1, null);
            foreach (var ls_Key in new[] { "Unsent.1", "Unsent.2", "Sent.3", "Unsent" })
                lk_Board.SetValue(ls_Key, ls_Key);

            // The trailing-star pattern matches "Unsent.1" and "Unsent.2". It matches neither
            // "Sent.3" nor the bare key "Unsent".
            Assert.Equal(new[] { "Unsent.1", "Unsent.2" }, lk_Board.FindAll(k_BlackboardPath.Combine("Unsent", "*")).Select(p => p.Key).OrderBy(k => k));
            // Without a star, the pattern matches only the exact key, so just "Unsent" is found.
            Assert.Single(lk_Board.FindAll("Unsent"));
            // RemoveAll returns how many keys it removed: the two Unsent.N keys. "Sent.3" and
            // "Unsent" remain.
            Assert.Equal(2, lk_Board.RemoveAll("Unsent.*"));
            Assert.Equal(new[] { "Sent.3", "Unsent" }, lk_Board.Keys.OrderBy(k => k));
            lk_Board.Clear();
            Assert.Equal(0, lk_Board.Count);
        }

        [Fact]
        public void ExpiredEntries_PurgedOverEveryId()
        {
            // A negative TimeSpan and a past DateTime both store entries that are already expired;
            // "Kept" has no expiry.
            var lk_Manager = new k_MemoryMultiBlackboardManager(null);
            lk_Manager.Get(5, "").Set("Old", 1, TimeSpan.FromSeconds(-1));
            lk_Manager.Get(5, "").SetValue("Kept", 2);
            lk_Manager.Get(7, "").Set("Old", 3, DateTime.UtcNow.AddSeconds(-5));

            // GetUsedIds lists the ids that hold entries between its two bounds, here the whole
            // int range.
            Assert.Equal(new[] { 5, 7 }, lk_Manager.GetUsedIds(int.MinValue, int.MaxValue));
            // FindExpired on id 5 sees only "Old", not "Kept".
            Assert.Equal("Old", lk_Manager.Get(5, "").FindExpired().Single().Key);
            // RemoveExpired on the manager purges every id, not just one board, so id 7 loses its
            // only key.
            lk_Manager.RemoveExpired();
            Assert.Equal(new[] { "Kept" }, lk_Manager.Get(5, "").Keys);
            // With its last key gone, id 7 no longer counts as used.
            Assert.Equal(new[] { 5 }, lk_Manager.GetUsedIds(0, 10));
        }

        [Fact]
        public void Tracked_ReportsChangesSinceVersion_AndKeepsDeletionsUntilRemoved()
        {
            // The board taken under the "Sync." prefix given to the manager is cast to
            // ITrackedBlackboard for the tracking calls below.
            var lk_Manager = new k_MemoryMultiBlackboardManager("Sync.");
            var lk_Board = (ITrackedBlackboard)lk_Manager.Get(1, "Sync.");
            lk_Board.SetValue("a", 1);
            lk_Board.SetValue("b", 2);
            long ll_Version;
            IEnumerable<KeyValuePair<string, r_Expirable>> lk_Changes;
            // A null version asks for every change. ll_Version receives the version to pass on the
            // next call.
            Assert.True(lk_Board.TryGetChanges(null, out ll_Version, out lk_Changes));
            Assert.Equal(2, lk_Changes.Count());

            // After a removal and an update, the changes since ll_Version list "a" with a null
            // value as its deletion marker and "b" with 3, while "a" itself is gone from the
            // board.
            lk_Board.Remove("a");
            lk_Board.SetValue("b", 3);
            long ll_Next;
            Assert.True(lk_Board.TryGetChanges(ll_Version, out ll_Next, out lk_Changes));
            var lk_ByKey = lk_Changes.ToDictionary(p => p.Key, p => p.Value.Value);
            Assert.Null(lk_ByKey["a"]);
            Assert.Equal(3, lk_ByKey["b"]);
            Assert.False(lk_Board.ContainsKey("a"));
            // With nothing changed since ll_Next, TryGetChanges reports false.
            Assert.False(lk_Board.TryGetChanges(ll_Next, out ll_Next, out lk_Changes));

            // RemoveDeletionChanges(null) drops the one deletion marker, so a full change list
            // afterwards holds only "b".
            Assert.Equal(1, lk_Board.RemoveDeletionChanges(null));
            Assert.True(lk_Board.TryGetChanges(null, out ll_Next, out lk_Changes));
            Assert.Equal(new[] { "b" }, lk_Changes.Select(p => p.Key));

            // Replication: a null value deletes, and the version is recorded per board.
            var lk_Replica = lk_Manager.Get(2, "Sync.");
            long ll_Applied;
            // A fresh replica has no applied version.
            Assert.False(lk_Replica.TryGetAppliedVersion(out ll_Applied));
            lk_Replica.SetValue("a", 1);
            // The replica's local "a" disappears under the incoming null entry, even though that
            // entry carries DateTime.MaxValue as its expiry. Only "b" with 3 remains.
            lk_Replica.ApplyChanges(ll_Next, new[] { new KeyValuePair<string, r_Expirable>("a", new r_Expirable(null, DateTime.MaxValue)), new KeyValuePair<string, r_Expirable>("b", new r_Expirable(3, r_Expirable.NeverExpiredTime)) });
            Assert.Equal(new[] { "b" }, lk_Replica.Keys);
            Assert.True(lk_Replica.TryGetAppliedVersion(out ll_Applied));
            Assert.Equal(ll_Next, ll_Applied);
            // RemoveAppliedVersion reports true when a version was stored, and clears it.
            Assert.True(lk_Replica.RemoveAppliedVersion());
            Assert.False(lk_Replica.TryGetAppliedVersion(out ll_Applied));
        }

        private readonly List<string> mk_Events = new List<string>();

        private void OnChange(int id, string prefix, e_BlackboardChangeType type, string key, r_Expirable? oldItem, r_Expirable? newItem)
        {
            // An absent item prints as "-". For example, adding "a" under Unsent.1 on id 4 with
            // prefix "Jobs." gives "4 Jobs. Add Unsent.1 - a".
            mk_Events.Add(id + " " + prefix + " " + type + " " + key + " " + (oldItem == null ? "-" : oldItem.Value.Value) + " " + (newItem == null ? "-" : newItem.Value.Value));
        }

        [Fact]
        public void ChangeHandler_SeesAddModifyRemove_AndIsRemovedByPrefix()
        {
            var lk_Manager = new k_BlackboardManager(new k_MemoryMultiBlackboardManager(null), 4);
            // The handler prefix "Jobs.Unsent" is matched against the board prefix plus the key.
            // So "Jobs." + "Unsent.1" is reported and "Sent.1" is not, while each event carries
            // the key relative to the board.
            lk_Manager.AddChangeHandler("Jobs.Unsent", e_BlackboardChangeType.All, OnChange);
            var lk_Board = lk_Manager.Get("Jobs.");
            lk_Board.SetValue("Unsent.1", "a");
            lk_Board.SetValue("Unsent.1", "b");
            lk_Board.SetValue("Sent.1", "c");
            lk_Board.Remove("Unsent.1");
            // An entry set with an expiry already past still raises Add. RemoveExpired then
            // reports it as Expired, not Remove.
            lk_Board.Set("Unsent.2", "d", TimeSpan.FromSeconds(-1));
            lk_Board.RemoveExpired();
            Assert.Equal(new[] { "4 Jobs. Add Unsent.1 - a", "4 Jobs. Modify Unsent.1 a b", "4 Jobs. Remove Unsent.1 b -", "4 Jobs. Add Unsent.2 - d", "4 Jobs. Expired Unsent.2 d -" }, mk_Events);

            // The handler is removed with the same prefix, type and delegate it was added with.
            // Afterwards the write of "Unsent.3" leaves the count at 5.
            lk_Manager.RemoveChangeHandler("Jobs.Unsent", e_BlackboardChangeType.All, OnChange);
            lk_Manager.Get("Jobs.").SetValue("Unsent.3", "e");
            Assert.Equal(5, mk_Events.Count);
        }

        [Fact]
        public void MultiBoard_ShiftedIds_AndObservedWrites()
        {
            var lk_Manager = new k_MemoryMultiBlackboardManager(null);
            // This handler takes only Set events, under every prefix.
            lk_Manager.AddChangeHandler("", e_BlackboardChangeType.Set, OnChange);
            // The shifted board adds 100 to each id, so ids 1 and 2 land on 101 and 102.
            var lk_Multi = new k_ShiftedIdMultiBlackboard(100, lk_Manager.GetMulti("S."));
            lk_Multi.SetMultiple(new[] { 1, 2 }, "k", new r_Expirable(9, r_Expirable.NeverExpiredTime));

            Assert.Equal(9, lk_Manager.Get(101, "S.").GetNValue<int>("k"));
            // FindAllMultiple answers with the unshifted ids, and id 3, which holds nothing, is
            // left out.
            Assert.Equal(new[] { 1, 2 }, lk_Multi.FindAllMultiple(new[] { 1, 2, 3 }, "*").Select(p => p.Key));
            // The events carry the shifted ids and type Set, with no old item.
            Assert.Equal(new[] { "101 S. Set k - 9", "102 S. Set k - 9" }, mk_Events);
            // RemoveAllMultiple gives the number of entries removed across both ids, after which
            // GetMultiple finds none.
            Assert.Equal(2, lk_Multi.RemoveAllMultiple(new[] { 1, 2 }, "k"));
            Assert.Empty(lk_Multi.GetMultiple(new[] { 1, 2 }, "k"));

            // A removal by key is reported with that key.
            lk_Manager.AddChangeHandler("S.k", e_BlackboardChangeType.Remove, OnChange);
            lk_Multi = new k_ShiftedIdMultiBlackboard(100, lk_Manager.GetMulti("S."));
            // This Set is reported by the first handler. RemoveMultiple then reaches the Remove
            // handler on "S.k", with the old item shown as "-".
            lk_Multi.SetMultiple(new[] { 1 }, "k", new r_Expirable(9, r_Expirable.NeverExpiredTime));
            Assert.Equal(1, lk_Multi.RemoveMultiple(new[] { 1 }, "k"));
            Assert.Equal("101 S. Remove k - -", mk_Events.Last());
        }

        [Fact]
        public void ClassPath_NestedTypesGiveDottedKeys()
        {
            Assert.Equal("Local.Client.PnPWatcher.Logging", Local.Client.PnPWatcher.Logging.FN);
            Assert.Equal("CtS.TorrentManager.", CtS.TorrentManager.FP);
            Assert.Equal("Logging", Local.Client.PnPWatcher.Logging.CN);
            // The key for "app" puts the class path of CtS.SiteRemote.Config.Files in front of
            // "/m/app/SetMethod".
            Assert.Equal("CtS.SiteRemote.Config.Files./m/app/SetMethod", CtS.SiteRemote.Config.Files.GetSetMethodKey("app"));
        }
    }
}
