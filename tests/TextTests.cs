/*
 * Exercises the text library. A string table fed by an XML loader looks strings up by id or by
 * name and by locale. It falls back to the table's default locale and to locale-neutral strings.
 * The tests also cover macro expansion in the table and in the macro map, and the time formatter's
 * output forms. String files go into a fresh temporary directory that each test deletes in its
 * finally block.
 */
using System;
using System.IO;
using Dralevio.Common.Text;
using Xunit;

namespace Tests
{
    public class TextTests
    {
        [Fact]
        public void StringTableLoadsTwoLanguagesWithFallbackNeutralAndNames()
        {
            var ls_Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ls_Dir);
            try
            {
                var ls_File = Path.Combine(ls_Dir, "test.strings.xml");
                File.WriteAllText(ls_File,
                    "<Strings BaseName='test'>" +
                    "<Locale Lcid='1033'><String Id='1'>Hello</String><String Id='2'>English only</String></Locale>" +
                    "<Locale Lcid='1031'><String Id='1'>Hallo</String></Locale>" +
                    "<String Id='3'>Neutral</String>" +
                    "<MetaInfo StringId='1'><Width>10</Width><Name>Greeting</Name></MetaInfo>" +
                    "</Strings>");
                // 1033 is the table's default locale, used when a string is not found under the
                // requested one.
                var lk_Table = new k_StringTable(1033);
                lk_Table.AddLoader(new k_XmlStringLoader(ls_File));

                Assert.Equal("Hallo", lk_Table[1, 1031]);
                Assert.Equal("Hello", lk_Table[1, 1033]);
                // Id 2 exists only under 1033, so a request for 1031 falls back to the default
                // locale.
                Assert.Equal("English only", lk_Table[2, 1031]);
                // Id 3 sits outside any Locale element and is returned for any locale, even 1036,
                // which the file never mentions.
                Assert.Equal("Neutral", lk_Table[3, 1036]);
                Assert.Equal("Neutral", lk_Table[3, 1031]);
                // The MetaInfo element names string 1 Greeting, so it can be found by name under
                // the same locale rules.
                Assert.Equal("Hallo", lk_Table["Greeting", 1031]);
                // An unknown id gives placeholder text holding the id rather than throwing.
                Assert.Equal("Missing String [ID: 99]", lk_Table[99, 1031]);
            }
            finally
            {
                Directory.Delete(ls_Dir, true);
            }
        }

        [Fact]
        public void StringTableFilesALinkedFileUnderItsLocale()
        {
            var ls_Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ls_Dir);
            try
            {
                var ls_File = Path.Combine(ls_Dir, "test.strings.xml");
                // A Locale with a Src attribute loads the named file from the same directory and
                // files its strings under that locale, 1034.
                File.WriteAllText(ls_File,
                    "<Strings><Locale Lcid='1033'><String Id='1'>Hello</String></Locale>" +
                    "<Locale Lcid='1031'><String Id='1'>Hallo</String></Locale>" +
                    "<Locale Lcid='1034' Src='es.strings.xml'/></Strings>");
                File.WriteAllText(Path.Combine(ls_Dir, "es.strings.xml"),
                    "<Strings><String Id='5'>Adios</String></Strings>");
                var lk_Table = new k_StringTable(1033);
                lk_Table.AddLoader(new k_XmlStringLoader(ls_File));

                Assert.Equal("Adios", lk_Table[5, 1034]);
                // String 5 came from the linked file, so it is filed under 1034 only, and neither
                // 1031 nor the default 1033 has it.
                Assert.Equal("Missing String [ID: 5]", lk_Table[5, 1031]);
            }
            finally
            {
                Directory.Delete(ls_Dir, true);
            }
        }

        [Fact]
        public void StringTableExpandsMacrosOfExpandableStrings()
        {
            var lk_Map = new k_StringMacroMap();
            lk_Map.AddStaticMapping("Product", "Dralevio", false);
            var lk_Table = new k_StringTable(1033) { MacroMap = lk_Map };
            lk_Table.Add(5, 1033, "Welcome to $(Product)");
            // A string is expanded only when its info carries an expandable flag; $(Product) is
            // then replaced through MacroMap.
            lk_Table.AddInfo(5, 1033, new k_StringInfo(e_StringMetaFlags.ExpandableUndefined));

            Assert.Equal("Welcome to Dralevio", lk_Table[5, 1033]);
        }

        [Fact]
        public void MacroMapExpandsParametersRecursionEnvironmentAndKeepsUnknown()
        {
            var lk_Map = new k_StringMacroMap();
            lk_Map.AddStaticMapping("Dir", "$(Root)/sub", false);
            lk_Map.AddStaticMapping("Root", "/base", false);
            lk_Map.AddDynamicMapping("Date", new k_DateTimeMacroResolver());

            // Without the recursion flag, $(Dir) expands once and the $(Root) inside its value
            // stays as text; the unknown $(Nope) is kept as written.
            Assert.Equal("$(Root)/sub/x $(Nope)", lk_Map.Expand("$(Dir)/x $(Nope)"));
            // A true second argument expands recursively, and the lower-case $(dir) still matches
            // Dir.
            Assert.Equal("/base/sub/x", lk_Map.Expand("$(dir)/x", true));
            // Text after the colon goes to the dynamic resolver as a parameter, here asking for
            // the current UTC year.
            Assert.Equal(DateTime.UtcNow.Year.ToString(), lk_Map.Expand("$(Date:year)"));
            Assert.True(lk_Map.IsExpandable("a $(Root)"));
            // Only known macros count, and %...% variables are not recognized while
            // EnableEnvironmentVars is off.
            Assert.False(lk_Map.IsExpandable("a $(Nope) %K_MACRO_TEST%"));

            // The variable is set on the whole process and stays set after the test.
            Environment.SetEnvironmentVariable("K_MACRO_TEST", "v");
            lk_Map.EnableEnvironmentVars = true;
            Assert.Equal("/base-v", lk_Map.Expand("$(Root)-%K_MACRO_TEST%"));
            // AppPath was never added to this map, yet it resolves to the environment's
            // application directory.
            Assert.Equal(new Dralevio.Common.k_EnvironmentDescription().AppDirectory + "/Code", lk_Map.Expand("$(AppPath)/Code"));
        }

        [Fact]
        public void TimeFormatterFormatsNegativeAndShortIntervals()
        {
            ITimeFormatter lk_Formatter = new k_TimeFormatter();
            // A negative span prints a single leading minus, then positive parts.
            Assert.Equal("-1d 2h 3m 4s", lk_Formatter.FormatDHMS(-new TimeSpan(1, 2, 3, 4)));
            // Format2DHMS keeps the two largest units: 26 hours is 1 day and 2 hours.
            Assert.Equal("1d 2h", lk_Formatter.Format2DHMS(TimeSpan.FromHours(26)));
            Assert.Equal("3 min 5 sec", lk_Formatter.FormatDayHourMinSec(new TimeSpan(0, 3, 5)));
        }
    }
}
