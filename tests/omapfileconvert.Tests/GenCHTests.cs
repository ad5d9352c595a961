using System;
using System.IO;
using System.Text;
using Xunit;

namespace OmapSign.Tests
{
    public class GenCHTests : ProgramRun
    {
        /// <summary>
        /// Each TOC item is 32 bytes: start and size as 32-bit integers in machine byte order, 12
        /// zero bytes, then a 12-byte ASCII name padded with zeros; item 1 thus has its name at
        /// byte 52.
        /// </summary>
        private static void AssertTocItem(byte[] ch, int index, int start, int size, string name)
        {
            Assert.Equal(start, BitConverter.ToInt32(ch, index * 32));
            Assert.Equal(size, BitConverter.ToInt32(ch, index * 32 + 4));
            Assert.Equal(new byte[12], ch[(index * 32 + 8)..(index * 32 + 20)]);
            Assert.Equal(name.PadRight(12, '\0'), Encoding.ASCII.GetString(ch, index * 32 + 20, 12));
        }

        [Fact]
        public void GenCHWritesTheTableOfContentsAndTheIncludedSections()
        {
            string header = PathOf("ch3.bin");

            Assert.Equal(0, Run("-gench", "-omap3", "-chram_enable", "true", "-CHsectionName", header));

            byte[] ch = File.ReadAllBytes(header);
            Assert.Equal(512, ch.Length);
            AssertTocItem(ch, 0, 0x60, 8, "CHSETTINGS");
            AssertTocItem(ch, 1, 0x68, 8, "CHRAM");
            // Bytes after the two 32-byte TOC items, up to the first section at 0x60, are 0xFF.
            Assert.All(ch[0x40..0x60], b => Assert.Equal(0xFF, b));
            Assert.Equal(new byte[] { 0xC1, 0xC0, 0xC0, 0xC0, 1, 1, 0, 0 }, ch[0x60..0x68]);
            // Sections are packed: the second starts at 0x60 + 8 = 0x68.
            Assert.Equal(new byte[] { 0xC2, 0xC0, 0xC0, 0xC0, 1, 1, 0, 0 }, ch[0x68..0x70]);
            // The rest up to 512 bytes is zero.
            Assert.All(ch[0x70..], b => Assert.Equal(0, b));
        }

        [Fact]
        public void GenXmlWritesTheConfigThatTheNextRunReads()
        {
            string xml = PathOf("CHConfigOMAP4.xml");
            string header = PathOf("ch4.bin");

            // A folder given to -config receives the default file name, here CHConfigOMAP4.xml.
            Assert.Equal(0, Run("-gench", "-omap4", "-genxml", "-config", Folder));
            string config = File.ReadAllText(xml);
            int mmc = config.IndexOf("<CHMMCSD>");
            int registers = config.IndexOf("<Registers />", mmc);
            // 13 is the length of "<Registers />". 305419896 is 0x12345678, which shows up as 78
            // 56 34 12 at 0x70 and grows the section from 8 to 12 bytes.
            File.WriteAllText(xml, config.Remove(registers, 13).Insert(registers, "<Registers><unsignedInt>305419896</unsignedInt></Registers>"));

            Assert.Equal(0, Run("-gench", "-omap4", "-chmmc_enable", "true", "-config", xml, "-CHsectionName", header));

            byte[] ch = File.ReadAllBytes(header);
            AssertTocItem(ch, 1, 0x68, 12, "CHMMCSD");
            Assert.Equal(new byte[] { 0xC4, 0xC0, 0xC0, 0xC0, 1, 1, 0, 0, 0x78, 0x56, 0x34, 0x12 }, ch[0x68..0x74]);
        }

        [Fact]
        public void GenCHNeedsOneOmapTypeAndAHeaderWithinItsSize()
        {
            Assert.Equal(2, Run("-gench"));
            Assert.StartsWith("Error: Omap type not specified!", Output);

            string xml = PathOf("CHConfigOMAP3.xml");
            Assert.Equal(0, Run("-gench", "-omap3", "-genxml", "-config", xml));
            // 120 registers of 4 bytes each take 480 bytes, which pushes the header past 512; this
            // failure exits 1, not 2.
            string registers = "<Registers>" + string.Concat(System.Linq.Enumerable.Repeat("<unsignedInt>1</unsignedInt>", 120)) + "</Registers>";
            File.WriteAllText(xml, File.ReadAllText(xml).Replace("<Registers />", registers));

            Assert.Equal(1, Run("-gench", "-omap3", "-config", xml, "-CHsectionName", PathOf("ch.bin")));
            Assert.Contains("more than 512", Output);
        }
    }
}
