/*
 * Signs a general-purpose boot image using settings read from an XML certificate file. The
 * inherited Invoke loads the GPImage description and calls FillParameters. FillParameters applies
 * the command-line switches over the XML values, converts the -i image to a raw file, and then
 * picks the signing call and output extension from the booting method and memory type. Memory
 * booting from NAND or OneNAND calls GenerateNonXIPGPImage with a .itf name. Memory booting from
 * NOR calls GenerateXIPGPImage with the output path as resolved. Peripheral booting calls
 * GenerateXIPGPImage with a .2nd name.
 */
namespace OmapSign
{
    public class SessionSignGp : CertificateSession<CertificateSerialize.GPImage>
    {
        /// <summary>
        /// Default XML name; CertificateSession puts it in its config folder or in a directory
        /// given to -config.
        /// </summary>
        private const string localXMLFileName = "GPImage.xml";
        protected override string DefaultXMLFileName { get { return localXMLFileName; } }

        private string imageFile = null;
        private string outputFile = null;
        private BootingType bootType;
        [CommandLineSwitch("-i", "ImageFile", Options = CommandLineSwitchOption.ExistingFile)]
        public string ImageFile
        {
            get
            {
                return imageFile;
            }
            set
            {
                imageFile = value;
            }
        }

        [CommandLineSwitch("-o", "OutputFile", Optional = true, Options = CommandLineSwitchOption.ValidFileName)]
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

        /// <summary>
        /// Parsed case-insensitively by the enum branch of DoParse, e.g. '-booting memory' selects
        /// BootingType.Memory.
        /// </summary>
        [CommandLineSwitch("-booting", "booting method")]
        public BootingType BootingType
        {
            get
            {
                return bootType;
            }
            set
            {
                bootType = value;
            }
        }

        /// <summary>
        /// Nullable, so leaving out -dt keeps the memory type from the XML; DoParse parses it as
        /// the underlying enum.
        /// </summary>
        UserOptions.DeviceType? devicetype;
        [CommandLineSwitch("-dt", "devicetype", Optional = true)]
        public UserOptions.DeviceType? DeviceType
        {
            get
            {
                return devicetype;
            }
            set
            {
                devicetype = value;
            }
        }

        /// <summary>
        /// uint switches are parsed as hexadecimal with no 0x prefix, so '-imageoffset 10' sets 16.
        /// </summary>
        uint imageoffset = 0;
        [CommandLineSwitch("-imageoffset", "Image offset", Optional = true)]
        public uint ImageOffset
        {
            get
            {
                return imageoffset;
            }
            set
            {
                imageoffset = value;
            }
        }

        uint loadaddress;
        [CommandLineSwitch("-loadaddress", "Load Address", Optional = true)]
        public uint LoadAddress
        {
            get
            {
                return loadaddress;
            }
            set
            {
                loadaddress = value;
            }
        }

        string sectionName;
        [CommandLineSwitch("-CHsectionName", "Section Name", Optional = true)]
        public string SectionName
        {
            get
            {
                return sectionName;
            }
            set
            {
                sectionName = value;
            }
        }

        bool signGPImage = false;
        [CommandLineSwitch("-signgp", "Sign GP Image", Optional = true)]
        public bool SignGPImage
        {
            get
            {
                return signGPImage;
            }
            set
            {
                signGPImage = value;
            }
        }

        /// <summary>
        /// Parsed as hex like the other uint switches and passed unchanged to the signing calls; it
        /// stays null when the switch is absent.
        /// </summary>
        uint? truncatedSize = null;
        [CommandLineSwitch("-truncatedImageSize", "Only save part of image to output (used for virtio testing)", Optional=true)]
        public uint? TruncatedImageSize
        {
            get
            {
                return truncatedSize;
            }
            set
            {
                truncatedSize = value;
            }
        }

        protected override void FillParameters(CertificateSerialize.GPImage gpimage)
        {
            // A device type from -dt is only accepted for memory booting; with peripheral booting
            // it raises a command-line error, which prints help.
            switch( BootingType)
            {
                case OmapSign.BootingType.Memory:
                    if( DeviceType != null)
                    {
                        gpimage.GPImageUserOptions.MemoryType = DeviceType.Value;
                    }

                    break;

                case OmapSign.BootingType.Peripheral:
                    if( DeviceType != null)
                    {
                        throw new CommandLineErrorException("Device type can only be specified for memory booting");
                    }

                    break;

                default:
                    // Debug.Fail is compiled in only when DEBUG is defined; otherwise an
                    // unexpected value passes with no device handling.
                    System.Diagnostics.Debug.Fail( "switch default");
                    break;
            }

            // Zero means "not given": the XML value is kept, so a zero address or offset cannot be
            // set from the command line.
            if (LoadAddress != 0)
                gpimage.GPImageUserOptions.LoadAddress = LoadAddress;
            if (ImageOffset != 0)
                gpimage.GPImageUserOptions.ImageOffset = ImageOffset;
            // Giving a section name also switches the configuration header on.
            if (SectionName != null)
            {
                gpimage.GPImageUserOptions.CHOptions.CHIncluded = true;
                gpimage.GPImageUserOptions.CHOptions.CHSectionName = SectionName;
            }
            // Without -o the output name starts as the original input path, and its extension is
            // replaced further down for NAND, OneNAND and peripheral booting, e.g. boot.bin
            // becomes boot.itf.
            if (OutputFile == null)
                OutputFile = ImageFile;
            else if (System.IO.Directory.Exists(OutputFile))
            {
                // A directory given to -o gets the input's base name, e.g. -o out with -i boot.bin
                // gives out/boot before any extension is added.
                OutputFile = System.IO.Path.Combine(OutputFile, System.IO.Path.GetFileNameWithoutExtension(ImageFile));
            }

            SessionGenRaw genrawSession = new SessionGenRaw();
            // After this line ImageFile names the generated raw file, e.g. boot.raw next to the
            // input, and that file is what gets signed; the output name was derived from the
            // original input above.
            ImageFile = genrawSession.InputFileToRAW(ImageFile);

            switch( BootingType)
            {
                case OmapSign.BootingType.Memory:

                    // Read after the -dt override, so the value comes from -dt when given and from
                    // the XML otherwise.
                    switch( gpimage.GPImageUserOptions.MemoryType)
                    {
                        case UserOptions.DeviceType.NAND: 
                        case UserOptions.DeviceType.OneNAND:
                            OutputFile = System.IO.Path.ChangeExtension(OutputFile, ".itf");
                            gpimage.GenerateNonXIPGPImage(ImageFile, OutputFile, TruncatedImageSize);
                            System.Console.WriteLine("\n\rSuccessfully Sign GP Image at : " + OutputFile);
                            break;

                        // NOR keeps OutputFile as resolved above, so without -o the original -i
                        // path is passed as the output.
                        case UserOptions.DeviceType.NOR:
                            gpimage.GenerateXIPGPImage(ImageFile, OutputFile, TruncatedImageSize);
                            System.Console.WriteLine("\n\rSuccessfully Sign  NOR GP Image at : " + OutputFile);
                            break;

                        default:
                            System.Diagnostics.Debug.Fail( "switch default");
                            break;
                    }


                    break;

                case OmapSign.BootingType.Peripheral:
                    // .2nd replaces any existing extension, e.g. out/boot becomes out/boot.2nd.
                    OutputFile = System.IO.Path.ChangeExtension(OutputFile, ".2nd");
                    gpimage.GenerateXIPGPImage(ImageFile, OutputFile, TruncatedImageSize);
                    System.Console.WriteLine("\n\rSuccessfully Sign GP Image at : " + OutputFile);
                    break;

                default:
                    System.Diagnostics.Debug.Fail( "switch default");
                    break;
            }
        }

    }
}
