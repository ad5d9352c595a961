/*
 * Writes a GP image file that contains an optional prebuilt configuration header, zero padding up
 * to ImageOffset, an optional 8-byte size and load-address header, and then the image bytes. Both
 * public methods feed one private routine that differs only in whether that 8-byte header is
 * written. Settings come from GPImageUserOptions.
 */
namespace CertificateSerialize
{
    public class GPImage
    {
        private UserOptions gpImageUserOptions = new UserOptions();
        public UserOptions GPImageUserOptions
        {
            get
            {
                return gpImageUserOptions;
            }
            set
            {
                gpImageUserOptions = value;
            }
        }

        /// <summary>
        /// Despite the names, this method writes the size and load-address header and the XIP
        /// method does not.
        /// </summary>
        public void GenerateNonXIPGPImage(string imageFile, string outputFile, uint? truncatedSize)
        {
            GenerateGPImage(imageFile, outputFile, truncatedSize, true);
        }

        public void GenerateXIPGPImage(string imageFile, string outputFile, uint? truncatedSize)
        {
            GenerateGPImage(imageFile, outputFile, truncatedSize, false);
        }

        private void GenerateGPImage(string imageFile, string outputFile, uint? truncatedSize, bool withHeader)
        {
            byte[] image = System.IO.File.ReadAllBytes(imageFile);
            uint imageSize = (uint)image.Length;
            if (truncatedSize.HasValue)
            {
                // A truncatedSize larger than the file has no effect. For example, a 1000-byte
                // file with a limit of 600 writes only its first 600 bytes.
                imageSize = System.Math.Min(truncatedSize.Value, imageSize);
            }
            byte[] configurationHeader = new byte[0];
            if (GPImageUserOptions.CHOptions.CHIncluded)
            {
                // CHSectionName is used as a file path here.
                configurationHeader = System.IO.File.ReadAllBytes(GPImageUserOptions.CHOptions.CHSectionName);
            }

            using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(System.IO.File.Create(outputFile)))
            {
                writer.Write(configurationHeader);
                // The pad is written only when the header is shorter than ImageOffset. With a
                // 512-byte header and an offset of 0x800, 1536 zeros follow. A header longer than
                // the offset gets no pad, and the image follows it directly.
                if (configurationHeader.Length < GPImageUserOptions.ImageOffset)
                {
                    writer.Write(new byte[GPImageUserOptions.ImageOffset - configurationHeader.Length]);
                }
                if (withHeader)
                {
                    // Both values are written as little-endian UInt32, and the size is the
                    // truncated one.
                    writer.Write(imageSize);
                    writer.Write(GPImageUserOptions.LoadAddress);
                }
                writer.Write(image, 0, (int)imageSize);
            }
        }
    }
}
