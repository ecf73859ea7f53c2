/*
 * Exercises collection, counter, lock and change-tracking helpers through xUnit facts, each
 * building its own objects. The facts cover fixed-length bit sets and the 64-bit form with its
 * XML, small ordered dictionaries and lists, and a lock-free stack under a racing thread. They
 * also cover dictionary and sequence extension methods, interlocked counters, reader and writer
 * lock scopes, and a tracked object. k_Holder and k_Tracked are the concrete types that
 * XmlSerializer and ObjectWithChangeTracking act on in their facts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Dralevio.Collections.Generic;
using Dralevio.Collections.Specialized;
using Dralevio.Common;
using Dralevio.Common.Collections.Generic;
using Dralevio.Common.Threading;
using Dralevio.Longinus.Common;
using Xunit;

namespace Tests
{
    public class CollectionsTests
    {
        [Fact]
        public void BitSet_Algebra_CopyAndHexForm()
        {
            // lk_A sets bits 0, 1, 4 and 9 of 10. lk_B is built from bytes low bit first, so 0x03
            // sets bits 0 and 1, and 0x01 in the second byte sets bit 8.
            var lk_A = new k_BitSet(new[] { true, true, false, false, true, false, false, false, false, true });
            var lk_B = new k_BitSet(new byte[] { 0x03, 0x01 }, 10);
            Assert.Equal(new[] { 0, 1, 4, 9 }, lk_A.IndexesSet);
            // The operators work as follows: + is union {0,1,4,8,9}, * is intersection {0,1}, ^ is
            // symmetric difference {4,8,9}, and - is difference {4,9}. Unary - is the complement,
            // which sets the 6 of 10 bits that lk_A leaves clear.
            Assert.Equal(new[] { 0, 1, 4, 8, 9 }, (lk_A + lk_B).IndexesSet);
            Assert.Equal(new[] { 0, 1 }, (lk_A * lk_B).IndexesSet);
            Assert.Equal(new[] { 4, 8, 9 }, (lk_A ^ lk_B).IndexesSet);
            Assert.Equal(new[] { 4, 9 }, (lk_A - lk_B).IndexesSet);
            Assert.Equal(6, (-lk_A).CountSet);
            Assert.True((lk_A + -lk_A).HasAllSet);
            // Sets of different lengths (10 against 8) cannot be combined, and an index equal to
            // the length is out of range.
            Assert.Throws<ArgumentException>(() => lk_A + new k_BitSet(8));
            Assert.Throws<ArgumentOutOfRangeException>(() => lk_A.IsSet(10));

            // Padding bits of the complement do not leak into equality or the hex form.
            var lk_Complement = -(-lk_A);
            Assert.Equal(lk_A, lk_Complement);
            // The hex form goes byte by byte: bits 0, 1 and 4 give 0x13, and bit 9 gives 0x02 in
            // the second byte, hence "1302". With no length given, FromHexString takes 8 bits per
            // byte, so "FF00" gives 16.
            Assert.Equal("1302", lk_Complement.ToHexString());
            Assert.Equal(lk_A, k_BitSet.FromHexString(lk_A.ToHexString(), 10));
            Assert.Equal(16, k_BitSet.FromHexString("FF00").Length);

            var lk_Target = new byte[5];
            // CopyTo writes the two bytes at offset 1 and leaves the rest of the target untouched.
            lk_A.CopyTo(lk_Target, 1);
            Assert.Equal(new byte[] { 0, 0x13, 0x02, 0, 0 }, lk_Target);
        }

        /// <summary>
        /// After follows Set, so deserializing also checks that reading Set stops at its own
        /// element: After must come back as 7.
        /// </summary>
        public class k_Holder
        {
            public k_BitSet64 Set;
            public int After;
        }

        [Fact]
        public void BitSet64_AlgebraAndXmlForm()
        {
            // Bits 1, 2 and 63 form the mask 2 + 4 + 2^63 = 9223372036854775814, which is what the
            // XML attribute holds.
            var lk_Set = new k_BitSet64(1, 2, 63);
            Assert.Equal(new[] { 2, 63 }, (lk_Set * new k_BitSet64(2, 63, 5)).IndexesSet);
            Assert.Equal(new[] { 1 }, lk_Set.Subtract(new k_BitSet64(2, 63)).IndexesSet);
            // 64 bits less 3 set leaves 61 unset. AreAllSet and IsAnySet take indexes here: 1 and
            // 63 are set, and 0 and 3 are not.
            Assert.Equal(61, lk_Set.CountNonset);
            Assert.True(lk_Set.AreAllSet(1, 63) && !lk_Set.IsAnySet(0, 3));

            var lk_Serializer = new XmlSerializer(typeof(k_Holder));
            var lk_Writer = new StringWriter();
            lk_Serializer.Serialize(lk_Writer, new k_Holder { Set = lk_Set, After = 7 });
            Assert.Contains("mask=\"9223372036854775814\"", lk_Writer.ToString());
            var lk_Read = (k_Holder)lk_Serializer.Deserialize(new StringReader(lk_Writer.ToString()));
            Assert.Equal(lk_Set, lk_Read.Set);
            Assert.Equal(7, lk_Read.After);
        }

        [Fact]
        public void SmallCollections_KeepOrderAndRules()
        {
            // k_ListDictionary keeps insertion order ("b" before "a") and rejects a duplicate key,
            // while k_ListMultiDictionary keeps both values under "a".
            var lk_Dict = new k_ListDictionary<string, int> { { "b", 1 }, { "a", 2 } };
            Assert.Throws<ArgumentException>(() => lk_Dict.Add("a", 3));
            Assert.Equal(new[] { "b", "a" }, lk_Dict.Keys);
            var lk_Multi = new k_ListMultiDictionary<string, int>();
            lk_Multi.Add("a", 1);
            lk_Multi.Add("a", 2);
            Assert.Equal(2, lk_Multi.Count);
            // The read-only wrapper throws its own k_ReadOnlyException on Add.
            Assert.Throws<k_ReadOnlyException>(() => new k_ReadOnlyDictionary<string, int>(lk_Dict).Add("c", 1));

            // After removing 2 the list is 1, 3, and FindNode gives the first node whose value
            // passes, here 3. The enumerator returns true twice, then false, and stays false when
            // called again past the end.
            var lk_Linked = new k_SimpleLinkedList<int>(new[] { 1, 2, 3 });
            Assert.True(lk_Linked.Remove(2));
            Assert.Equal(3, lk_Linked.FindNode(i => i > 1).Value);
            var lk_Enum = lk_Linked.GetEnumerator();
            Assert.True(lk_Enum.MoveNext() && lk_Enum.MoveNext());
            Assert.False(lk_Enum.MoveNext());
            Assert.False(lk_Enum.MoveNext());

            var lk_Sync = new k_SynchronizedListT<int> { 5, 6 };
            lk_Sync.Insert(0, 4);
            Assert.Equal(new[] { 4, 5, 6 }, lk_Sync);

            // Push puts at the top, while PushLast and Add put at the bottom. The stack goes 1,
            // then 1 2, then 0 1 2, then 0 1 2 3. Enumeration runs top to bottom; Pop takes 0, and
            // Peek then sees 1 without removing it.
            var lk_Stack = new LockFreeStack<int>();
            lk_Stack.Push(1);
            lk_Stack.PushLast(2);
            lk_Stack.Push(0);
            lk_Stack.Add(3);
            var lk_Items = new List<int>();
            foreach (var li_Item in lk_Stack)
                lk_Items.Add(li_Item);
            Assert.Equal(new[] { 0, 1, 2, 3 }, lk_Items);
            Assert.Equal(0, lk_Stack.Pop());
            Assert.Equal(1, lk_Stack.Peek());

            // RemoveFirst removes the first element equal to 3, not index 3, so 1 2 3 4 5 becomes
            // 1 2 4 5. RemoveAll drops matching elements, leaving 1 and 5, or nothing when every
            // element matches.
            var lk_Array = new[] { 1, 2, 3, 4 }.Add(5).RemoveFirst(3);
            Assert.Equal(new[] { 1, 2, 4, 5 }, lk_Array);
            Assert.Equal(new[] { 1, 5 }, lk_Array.RemoveAll(i => i % 2 == 0 || i == 4));
            Assert.Empty(lk_Array.RemoveAll(i => true));
        }

        [Fact]
        public void LockFreeStack_PushLastRacingPop_NeverThrows()
        {
            // The popper runs on an empty stack from the start, so Pop on an empty stack must not
            // throw. It keeps popping while 100000 PushLast calls race with it, and the fact fails
            // only if something throws.
            var lk_Stack = new LockFreeStack<int>();
            // The flag is read and written through Volatile so the popper sees the stop request.
            var lb_Done = false;
            var lk_Popper = new Thread(() => { while (!Volatile.Read(ref lb_Done)) lk_Stack.Pop(); });
            lk_Popper.Start();
            try
            {
                for (var li = 0; li < 100000; li++)
                    lk_Stack.PushLast(li);
            }
            finally
            {
                // Stopping and joining the popper in finally ends the thread even if a push
                // throws, so a failure surfaces without leaving the thread running.
                Volatile.Write(ref lb_Done, true);
                lk_Popper.Join();
            }
        }

        [Fact]
        public void DictionaryHelpers_IgnorePairOrderAndWriteObjectsInvariantly()
        {
            // EqualsTo compares dictionaries by key and value, ignoring insertion order, so
            // swapping values between keys makes them differ.
            Assert.True(new Dictionary<string, int> { { "a", 1 }, { "b", 2 } }.EqualsTo(new Dictionary<string, int> { { "b", 2 }, { "a", 1 } }));
            Assert.False(new Dictionary<string, int> { { "a", 1 }, { "b", 2 } }.EqualsTo(new Dictionary<string, int> { { "b", 1 }, { "a", 2 } }));

            var lk_Culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, yet 2.5 must still read back as 2.5. The culture
            // is restored in finally so later code on this thread keeps its own.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var lk_Settings = new Dictionary<string, string>();
                lk_Settings.SetValue("Ratio", (object)2.5);
                Assert.Equal(2.5, lk_Settings.GetNDoubleValue("Ratio"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = lk_Culture;
            }
        }

        [Fact]
        public void Helpers_ParseDictionariesAndCompareSequences()
        {
            // Values are strings parsed on read. "1.5" does not parse as an int, so GetNInt32Value
            // gives null, and SetValue then overwrites "d" with 2.25.
            var lk_Settings = new Dictionary<string, string> { { "n", "42" }, { "d", "1.5" }, { "b", "true" }, { "e", "Friday" } };
            Assert.Equal(42, lk_Settings.GetInt32Value("n"));
            Assert.Equal(1.5, lk_Settings.GetDoubleValue("d"));
            Assert.True(lk_Settings.GetBoolValue("b"));
            Assert.Equal(DayOfWeek.Friday, lk_Settings.GetEnumValue<DayOfWeek>("e"));
            Assert.Null(lk_Settings.GetNInt32Value("d"));
            lk_Settings.SetValue("d", 2.25);
            Assert.Equal(2.25, lk_Settings.GetNDoubleValue("d"));

            // GetNValue matches the stored type exactly: a boxed int reads as 3 for int but null
            // for long. GetValue returns its default 7 for the missing key.
            var lk_Objects = new Dictionary<string, object> { { "i", 3 } };
            Assert.Equal(3, lk_Objects.GetNValue<int>("i"));
            Assert.Null(lk_Objects.GetNValue<long>("i"));
            Assert.Equal(7L, lk_Objects.GetValue("x", 7L));

            Assert.True(new Dictionary<string, int> { { "a", 1 } }.EqualsTo(new Dictionary<string, int> { { "a", 1 } }));
            // EqualsTo compares sequences element by element across collection types, and a
            // shorter sequence is not equal. CompareTo orders like words, so {1,2} is below {1,3}.
            Assert.True(new byte[] { 1, 2 }.EqualsTo(new List<byte> { 1, 2 }));
            Assert.True(Enumerable.Range(1, 3).EqualsTo(new[] { 1, 2, 3 }.Select(i => i)));
            Assert.False(Enumerable.Range(1, 3).EqualsTo(Enumerable.Range(1, 2)));
            Assert.True(new[] { 1, 2 }.CompareTo(new[] { 1, 3 }) < 0);
            // HexDump starts a line with an eight-digit hex offset followed by "h", then the bytes
            // in hex.
            Assert.StartsWith("00000000h 41 42 ", new byte[] { 0x41, 0x42 }.HexDump());

            // These pick the element with the smallest or largest key: 3 of {3,5}, -3 of {-3,-5},
            // and "b" by length. MaxElement on an empty sequence throws ArgumentException.
            Assert.Equal(3, new[] { 3, 5 }.MinElementOrDefault(i => i));
            Assert.Equal(-3, new[] { -3, -5 }.MaxElementOrDefault(i => i));
            Assert.Equal("b", new[] { "ccc", "b" }.MinElement(s => s.Length));
            Assert.Throws<ArgumentException>(() => new int[0].MaxElement(i => i));

            var lk_Sorted = new[] { "a", "ab", "b", "ba" };
            // SortedStringsIndexOf returns the index of a match, otherwise the bitwise complement
            // of where the string would go. "c" after all four gives ~4, "abc" between "ab" and
            // "b" gives ~2, and "0" before "a" gives ~0.
            Assert.Equal(2, lk_Sorted.SortedStringsIndexOf("b"));
            Assert.Equal(3, lk_Sorted.SortedStringsIndexOf("ba"));
            Assert.Equal(~4, lk_Sorted.SortedStringsIndexOf("c"));
            Assert.Equal(~2, lk_Sorted.SortedStringsIndexOf("abc"));
            Assert.Equal(~0, lk_Sorted.SortedStringsIndexOf("0"));
        }

        [Fact]
        public void Counters_AndWriterLockInsideReaderLock()
        {
            // The counters convert implicitly from plain values, and + returns a new value without
            // touching the operand. lk_Long + 4 is 9 while lk_Long stays 5, and lk_Sum keeps 6
            // while lk_Int++ also reaches 6.
            k_InterlockedInt lk_Int = 5;
            var lk_Sum = lk_Int + 1;
            lk_Int++;
            Assert.Equal(6, (int)lk_Sum);
            Assert.Equal(6, (int)lk_Int);
            k_InterlockedLong lk_Long = 5L;
            Assert.Equal(9L, (long)(lk_Long + 4));
            Assert.Equal(5L, (long)lk_Long);

            var lk_Lock = new ReaderWriterLock();
            // ReaderWriterLock.AcquireWriterLock on a thread already holding a reader lock would
            // wait on itself. Here the writer scope must get the lock within 1000 ms inside the
            // reader scope, and the reader lock must still be held after the writer scope ends.
            using (new r_ReaderLock(lk_Lock))
            {
                using (new r_WriterLock(lk_Lock, 1000))
                    Assert.True(lk_Lock.IsWriterLockHeld);
                Assert.True(lk_Lock.IsReaderLockHeld);
            }
            Assert.False(lk_Lock.IsReaderLockHeld || lk_Lock.IsWriterLockHeld);

            // While this thread holds the writer lock, the other thread's writer scope blocks, so
            // Join(200) times out. Once the lock is released, that thread finishes within 5000 ms.
            var lk_Other = new Thread(() => { using (new r_WriterLock(lk_Lock)) { } });
            using (new r_WriterLock(lk_Lock))
            {
                lk_Other.Start();
                Assert.False(lk_Other.Join(200));
            }
            Assert.True(lk_Other.Join(5000));
        }

        public class k_Tracked : ObjectWithChangeTracking
        {
            private string ms_Name;
            private int? mi_Size;

            public string Name
            {
                get { return ms_Name; }
                // SetPropValue gets the field by ref and the property's index, looked up by name
                // among the editable properties.
                set { SetPropValue(ref ms_Name, value, FindPropertyIndex(GetEditableProperties(), "Name")); }
            }

            public int? Size
            {
                get { return mi_Size; }
                set { SetPropValue(ref mi_Size, value, FindPropertyIndex(GetEditableProperties(), "Size")); }
            }
        }

        [Fact]
        public void ChangeTracking_MarksAndAcceptsChanges()
        {
            var lk_Object = new k_Tracked();
            // Assigning the value a property already holds (null here, or 3 to Size later) records
            // no change.
            lk_Object.Name = null;
            Assert.False(lk_Object.HasChanges);
            lk_Object.Name = "a";
            lk_Object.Size = 3;
            Assert.True(lk_Object.IsChanged("Name") && lk_Object.IsChanged("Size"));
            Assert.Equal(new[] { "Name", "Size" }, lk_Object.ChangedProperties.Select(p => p.Name).OrderBy(n => n));

            // AcceptChange clears one property, and AcceptChanges clears the rest.
            lk_Object.AcceptChange("Name");
            Assert.False(lk_Object.IsChanged("Name"));
            lk_Object.Size = 3;
            lk_Object.AcceptChanges();
            Assert.False(lk_Object.HasChanges);
            // Only Size changed since the last AcceptChanges, so it alone is reported.
            lk_Object.Size = null;
            Assert.Equal(new[] { "Size" }, lk_Object.ChangedProperties.Select(p => p.Name));
        }
    }
}
