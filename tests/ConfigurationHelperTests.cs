/*
 * Checks ConfigurationHelper.Merge, which applies a <Diff> document of Remove, Add and Set steps
 * to a configuration document, each step naming its target by XPath. One fact merges in memory and
 * compares the whole output. The other merges files in a temporary folder and expects a step
 * without an XPath to be rejected with InvalidDataException.
 */
using System.IO;
using System.Xml;
using Dralevio.Longinus.Common.Applications;
using Xunit;

namespace Tests
{
    public class ConfigurationHelperTests
    {
        private static XmlDocument Load(string as_Xml)
        {
            var lk_Doc = new XmlDocument();
            lk_Doc.LoadXml(as_Xml);
            return lk_Doc;
        }

        [Fact]
        public void MergeAppliesRemoveAddAndSet()
        {
            // The output is in the default namespace urn:c while the diff paths carry no prefix,
            // yet the expected result shows them matching.
            var lk_Output = Load("<config xmlns='urn:c'><old/><items><item>a</item></items><port>1</port><host name='x'/><list><e/></list></config>");
            var lk_Diff = Load("<Diff>" +
                "<Remove XPath='/config/old'/>" +
                "<Add XPath='/config/items/item' Value='b'/>" +
                "<Set XPath='/config/port' Value='2'/>" +
                "<Set XPath='/config/host/@name' Value='y'/>" +
                "<Set XPath='/config/timeout' Value='30'/>" +
                "<Set XPath='/config/list'><f xmlns='urn:c'/></Set>" +
                "<Set XPath='/config/items/item[1]' Value='z'/>" +
                "</Diff>");

            // In the expected result, /config/old is gone and port and the name attribute hold
            // their new values. The <e/> under list is replaced by the <f/> carried inside the
            // Set, and the missing timeout element is created as the last child of config.
            ConfigurationHelper.Merge(lk_Output, lk_Diff);

            Assert.Equal("<config xmlns=\"urn:c\"><items><item>z</item><item>ab</item></items><port>2</port><host name=\"y\" /><list><f xmlns=\"urn:c\" /></list><timeout>30</timeout></config>",
                         lk_Output.OuterXml);

            // A root with a namespace prefix: the paths get that prefix.
            lk_Output = Load("<c:config xmlns:c='urn:c'><c:port>1</c:port></c:config>");
            ConfigurationHelper.Merge(lk_Output, Load("<Diff><Set XPath='/config/port' Value='2'/></Diff>"));
            Assert.Equal("2", lk_Output.DocumentElement.InnerText);
        }

        [Fact]
        public void MergeFilesRewritesOutputAndRejectsMissingXPath()
        {
            // A random folder under the temp path holds the files. finally deletes it with its
            // contents even when an assertion fails.
            var ls_Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(ls_Dir);
            try
            {
                var ls_Out = Path.Combine(ls_Dir, "out.xml");
                var ls_Diff = Path.Combine(ls_Dir, "diff.xml");
                File.WriteAllText(ls_Out, "<config><port>1</port></config>");
                File.WriteAllText(ls_Diff, "<Diff><Set XPath='/config/port' Value='9'/></Diff>");

                ConfigurationHelper.Merge(ls_Out, ls_Diff);
                Assert.Equal("9", Load(File.ReadAllText(ls_Out)).SelectSingleNode("/config/port").InnerText);

                File.WriteAllText(ls_Diff, "<Diff><Set Value='9'/></Diff>");
                Assert.Throws<InvalidDataException>(() => ConfigurationHelper.Merge(ls_Out, ls_Diff));
            }
            finally
            {
                Directory.Delete(ls_Dir, true);
            }
        }
    }
}
