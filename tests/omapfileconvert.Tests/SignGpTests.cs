using System;
using System.IO;
using Xunit;

namespace OmapSign.Tests
{
    public class SignGpTests : ProgramRun
    {
        private static readonly byte[] Image = { 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1D, 0x1E, 0x1F, 0x20, 0x21 };

        public SignGpTests()
        {
            File.WriteAllBytes(PathOf("app.bin"), Image);
            Directory.CreateDirectory(PathOf("out"));
        }

        private static void AssertGPHeader(byte[] gpImage, int at, uint size, uint loadAddress)
        {
            Assert.Equal(size, BitConverter.ToUInt32(gpImage, at));
            Assert.Equal(loadAddress, BitConverter.ToUInt32(gpImage, at + 4));
        }

        [Fact]
        public void SignGpWritesTheHeaderAndImageForTheConfiguredMemoryType()
        {
            Assert.Equal(0, Run("-signgp", "-i", PathOf("app.bin"), "-booting", "Memory", "-o", PathOf("out")));

            byte[] gpImage = File.ReadAllBytes(PathOf("out/app.itf"));
            AssertGPHeader(gpImage, 0, (uint)Image.Length, 0x40200800);
            Assert.Equal(Image, gpImage[8..]);
        }

        [Fact]
        public void SignGpWritesNorImagesWithoutHeader()
        {
            Assert.Equal(0, Run("-signgp", "-i", PathOf("app.bin"), "-booting", "Memory", "-dt", "NOR", "-o", PathOf("out/app.xip")));

            Assert.Equal(Image, File.ReadAllBytes(PathOf("out/app.xip")));
        }

        [Fact]
        public void SignGpPutsTheConfigurationHeaderFirstAndTheGPHeaderAtTheImageOffset()
        {
            Assert.Equal(0, Run("-gench", "-omap3", "-CHsectionName", PathOf("ch.bin")));

            Assert.Equal(0, Run("-signgp", "-i", PathOf("app.bin"), "-booting", "Memory", "-dt", "OneNAND", "-CHsectionName", PathOf("ch.bin"),
                "-imageoffset", "400", "-loadaddress", "40300000", "-o", PathOf("out/app")));

            byte[] gpImage = File.ReadAllBytes(PathOf("out/app.itf"));
            Assert.Equal(File.ReadAllBytes(PathOf("ch.bin")), gpImage[..0x200]);
            Assert.All(gpImage[0x200..0x400], b => Assert.Equal(0, b));
            AssertGPHeader(gpImage, 0x400, (uint)Image.Length, 0x40300000);
            Assert.Equal(Image, gpImage[0x408..]);
        }

        [Fact]
        public void SignGpTruncatesTheImage()
        {
            Assert.Equal(0, Run("-signgp", "-i", PathOf("app.bin"), "-booting", "Memory", "-dt", "NAND", "-truncatedImageSize", "10", "-o", PathOf("out")));

            byte[] gpImage = File.ReadAllBytes(PathOf("out/app.itf"));
            AssertGPHeader(gpImage, 0, 0x10, 0x40200800);
            Assert.Equal(Image[..0x10], gpImage[8..]);
        }

        [Fact]
        public void SignGpRefusesADeviceTypeForPeripheralBooting()
        {
            Assert.Equal(2, Run("-signgp", "-i", PathOf("app.bin"), "-booting", "Peripheral", "-dt", "NAND", "-o", PathOf("out")));

            Assert.Contains("Error: Device type can only be specified for memory booting", Output);
            Assert.False(File.Exists(PathOf("out/app.2nd")));
        }
    }
}
