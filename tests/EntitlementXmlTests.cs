/*
 * Checks in the sandbox that CreateFile makes Entitlement.xml under the data folder with an empty
 * OverallWarrantyEndDate, that UpdateFile sets a node's text, and that a path naming no node
 * leaves the file unchanged.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace BRIVAZA.Tests
{
    public class EntitlementXmlTests : Sandbox
    {
        [Fact]
        public void CreateFileThenUpdateFile()
        {
            string file = Path.Combine(Root, "data", "MellaDor", "HP Support Framework", "Warranty", "Entitlement.xml");
            // The folder must not exist yet, so the test shows that CreateFile makes it.
            Assert.False(Directory.Exists(Path.Combine(Root, "data", "MellaDor")));

            EntitlementXml entitlement = new EntitlementXml();
            entitlement.CreateFile();
            Assert.Contains("<OverallWarrantyEndDate></OverallWarrantyEndDate>", File.ReadAllText(file));

            entitlement.UpdateFile("CombinedUnitEntitlement/OverallWarrantyEndDate", "20301231");
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            // The path given to UpdateFile is read below the EsReply root.
            Assert.Equal("20301231", doc.SelectSingleNode("EsReply/CombinedUnitEntitlement/OverallWarrantyEndDate").InnerText);

            string before = File.ReadAllText(file);
            entitlement.UpdateFile("CombinedUnitEntitlement/NoSuchNode", "x");
            Assert.Equal(before, File.ReadAllText(file));
        }
    }
}
