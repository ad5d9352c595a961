/*
 * Builds a fixed 512-byte binary configuration header from up to four register sections. The
 * header starts with a table of contents of 32-byte entries, then a 32-byte run of 0xFF, then each
 * included section in order. The settings section is always included. The RAM, Flash and MMCSD
 * sections are added by their CHOptions flags. The Omap3430 and Omap4430 classes share this layout
 * unchanged.
 */
namespace CertificateSerialize
{
    public interface IConfigurationHeader
    {
        CHOptions CHOptions { get; }
        void GenerateConfigurationHeader(string fileName);
    }

    public class CHSection
    {
        public CHSection()
        {
        }

        public CHSection(uint key)
        {
            this.key = key;
        }

        private uint key;
        public uint Key
        {
            get { return key; }
            set { key = value; }
        }

        private byte valid = 1;
        public byte Valid
        {
            get { return valid; }
            set { valid = value; }
        }

        private byte version = 1;
        public byte Version
        {
            get { return version; }
            set { version = value; }
        }

        private uint[] registers = new uint[0];
        public uint[] Registers
        {
            get { return registers; }
            set { registers = value; }
        }
    }

    public abstract class ConfigurationHeaderBase : IConfigurationHeader
    {
        /// <summary>
        /// The finished header is zero-padded to exactly this size. Larger content throws.
        /// </summary>
        private const int CHSize = 512;
        private const int TocItemSize = 32;
        private const int SectionHeaderSize = 8;
        private const int SectionNameSize = 12;

        private CHOptions chOptions = new CHOptions();
        public CHOptions CHOptions
        {
            get { return chOptions; }
            set { chOptions = value; }
        }

        /// <summary>
        /// Each section writes its key as its first four bytes.
        /// </summary>
        private CHSection chSettings = new CHSection(0xC0C0C0C1);
        public CHSection CHSettings
        {
            get { return chSettings; }
            set { chSettings = value; }
        }

        private CHSection chRam = new CHSection(0xC0C0C0C2);
        public CHSection CHRam
        {
            get { return chRam; }
            set { chRam = value; }
        }

        private CHSection chFlash = new CHSection(0xC0C0C0C3);
        public CHSection CHFlash
        {
            get { return chFlash; }
            set { chFlash = value; }
        }

        private CHSection chMMCSD = new CHSection(0xC0C0C0C4);
        public CHSection CHMMCSD
        {
            get { return chMMCSD; }
            set { chMMCSD = value; }
        }

        public void GenerateConfigurationHeader(string fileName)
        {
            string[] names = { "CHSETTINGS", "CHRAM", "CHFLASH", "CHMMCSD" };
            CHSection[] sections = { CHSettings, CHRam, CHFlash, CHMMCSD };
            // Settings is hard-coded true. CHOptions.CHIncluded plays no part here.
            bool[] included = { true, CHOptions.CHRamIncluded, CHOptions.CHFlashIncluded, CHOptions.CHMMCSDIncluded };

            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
            // The data area begins after one TOC entry per included section plus the 0xFF entry.
            // With settings and RAM included, that is 32 × 3 = 96.
            int start = TocItemSize * (System.Array.FindAll(included, item => item).Length + 1);
            for (int i = 0; i < sections.Length; i++)
            {
                if (included[i])
                {
                    // The 8-byte section header is key (4), Valid, Version and a 2-byte pad. For
                    // example, RAM with 3 registers takes 8 + 12 = 20 bytes.
                    int size = SectionHeaderSize + 4 * sections[i].Registers.Length;
                    byte[] name = new byte[SectionNameSize];
                    // Names are ASCII, zero-padded to 12 bytes. A name longer than 12 would
                    // overflow this buffer and throw.
                    System.Text.Encoding.ASCII.GetBytes(names[i], 0, names[i].Length, name, 0);
                    writer.Write(start);
                    writer.Write(size);
                    // Each TOC entry is offset and size as little-endian Int32, 12 zero bytes,
                    // then the name, for 32 bytes in all.
                    writer.Write(new byte[TocItemSize - 8 - SectionNameSize]);
                    writer.Write(name);
                    // In the 96 example, settings with no registers sits at 96 for 8 bytes, so RAM
                    // starts at 104.
                    start += size;
                }
            }
            // A full 32-byte entry of 0xFF ends the table. The initial start value accounts for
            // it.
            for (int i = 0; i < TocItemSize; i++)
            {
                writer.Write((byte)0xFF);
            }
            // Sections are written in the same order as the TOC, so each one lands at the offset
            // recorded for it.
            for (int i = 0; i < sections.Length; i++)
            {
                if (included[i])
                {
                    writer.Write(sections[i].Key);
                    writer.Write(sections[i].Valid);
                    writer.Write(sections[i].Version);
                    writer.Write((ushort)0);
                    foreach (uint register in sections[i].Registers)
                    {
                        writer.Write(register);
                    }
                }
            }
            writer.Flush();
            if (stream.Length > CHSize)
            {
                throw new System.Exception("Configuration header is " + stream.Length + " bytes, more than " + CHSize);
            }
            // SetLength extends the MemoryStream with zero bytes up to 512. The 96 example, 124
            // bytes of content, gains 388 bytes of zeros.
            stream.SetLength(CHSize);
            System.IO.File.WriteAllBytes(fileName, stream.ToArray());
        }
    }
}

namespace CertificateSerialize.Omap3430
{
    public class ConfigurationHeader : ConfigurationHeaderBase
    {
    }
}

namespace CertificateSerialize.Omap4430
{
    public class ConfigurationHeader : ConfigurationHeaderBase
    {
    }
}
