/*
 * Converts an image file to a raw output file through functions exported by a native helper
 * library. The -i and -o switches feed the parameterless GenerateRAWFile, which checks the input
 * extension and then calls the two-path overload. InputFileToRAW is the entry point other sessions
 * use; it derives the output name from the input. The overload asks the native side for the image
 * size, validates it, reads the file into a buffer and asks the native side to save the output,
 * turning each failure into an exception.
 */
#define DEBUG

using System.IO;

namespace OmapSign
{
    public class SessionGenRaw : ISession
    {
        private string inputFile = null;
        [CommandLineSwitch("-i", "Input file", Options = CommandLineSwitchOption.ExistingFile)]
        public string InputFile
        {
            get
            {
                return inputFile;
            }
            set
            {
                inputFile = value;
            }
        }

        private string outputFile = null;
        [CommandLineSwitch("-o", "Output file")]
        public string OutputFile
        {
            get
            {
                return outputFile;
            }
            set
            {
                outputFile = value;
            }
        }

        public void Invoke()
        {
            GenerateRAWFile();

        }

        private const string fileHandlerDLL = "FileHandler.dll";

        /// <summary>
        /// SetLastError lets a caller fetch the native error code with Marshal.GetLastWin32Error; a
        /// nonzero return from GetImageSize counts as failure below.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(fileHandlerDLL, EntryPoint = "GetImageSize", SetLastError = true)]
        static private extern uint GetImageSize(string filename, ref uint size);

        /// <summary>
        /// The byte array is marshalled as a pointer to its first element, so the native side can
        /// fill the buffer allocated below.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(fileHandlerDLL, EntryPoint = "ReadFileToBuffer", SetLastError = true)]
        static private extern bool ReadFileToBuffer(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)] byte[] buffer,
            string filename);

        [System.Runtime.InteropServices.DllImport(fileHandlerDLL, EntryPoint = "SaveBinFile", SetLastError = true)]
        static private extern bool SaveBinFile(string fileName);

        public void GenerateRAWFile()
        {
            CheckValidFile(InputFile);
            GenerateRAWFile(InputFile, OutputFile);
        }
        public void GenerateRAWFile(string inputFile, string outputFile)
        {
            // A null name and a name longer than 255 characters both reach the else branch.
            if (outputFile != null && outputFile.Length <= 255)
            {
                uint imageSize = 0;
                if (GetImageSize(inputFile, ref imageSize) != 0)
                    throw new System.Exception("\nError reading input file '" + inputFile + "'.");
                // 1 << 28 is 268435456, so images of that many bytes or more are refused before
                // any buffer is allocated.
                if (imageSize >= (1 << 28))
                    throw new System.Exception("\nFailed to generate raw image because file size was too large.");
                if (imageSize == 0)
                    throw new System.Exception("\nError reading input file. File type may not be as claimed by extension");

                byte[] imageBuffer = new byte[imageSize];

                if (ReadFileToBuffer(imageBuffer, inputFile))
                    throw new System.Exception("\nError reading from input file - Could not continue with genraw.");

                if (!SaveBinFile(outputFile))
                    throw new System.Exception("\nError writing to output file.");

                System.Console.WriteLine("\nSuccessfully Generated RAW File at : " + outputFile);
            }
            else
            {
                throw new System.Exception("Output Filename Path is too long '" + outputFile + "'");
            }
        }
        public string InputFileToRAW(string imageInputFile)
        {
            CheckValidFile(imageInputFile);
            // ChangeExtension replaces only the last extension, e.g. boot.bin becomes boot.raw; an
            // input that already ends in .raw yields its own path as the output.
            string outputFile = Path.ChangeExtension(imageInputFile, ".raw");

            GenerateRAWFile(imageInputFile, outputFile);
            return outputFile;
        }

        private void CheckValidFile(string inputFile)
        {
            // Array.IndexOf compares exactly, so the extension must be lowercase and include the
            // dot; a name with no extension gives an empty string and is rejected.
            string[] AllowedFileTypes = { ".ift", ".raw", ".out", ".img", ".bin", ".widebin", ".rr", ".elf", ".m0" };

            string ext = Path.GetExtension(inputFile);

            if (System.Array.IndexOf(AllowedFileTypes, ext) == -1)
            {
                throw new System.Exception("Enter File :'" + inputFile + "'not a valid file.");
            }
        }

    }

}
