/*
 * Loads or creates the XML description of a certificate for a command-line session. Invoke first
 * works out the XML path from the -config switch. With -genxml it writes a default-constructed
 * certificate to that path. Without it, it reads the certificate from that path and hands it to
 * FillParameters, which a derived session implements to do its actual work. Derived classes also
 * supply DefaultXMLFileName, and the switch properties are set while the command line is parsed,
 * before Invoke runs.
 */
namespace OmapSign
{
    public abstract class CertificateSession<TCertificate> : ISession
    {
        private const string ConfigDir = @"./config/";
        protected abstract string DefaultXMLFileName { get; }

        protected abstract void FillParameters( TCertificate certificate);

        private bool generateXML = false;
        [CommandLineSwitchAttribute("-genxml", "Generate XML file with default values", Optional = true)]
        public bool GenerateXML
        {
            get
            {
                return generateXML;
            }
            set
            {
                generateXML = value;
            }
        }

        private string xmlFile = null;
        [CommandLineSwitchAttribute("-config", "Override default XML filename", Optional = true, Options = CommandLineSwitchOption.ValidFileName)]
        public string XMLFileName
        {
            get
            {
                return xmlFile;
            }
            set
            {
                xmlFile = value;
            }
        }

        /// <summary>
        /// Virtual so a derived session can serialize a type other than TCertificate; the casts in
        /// Invoke require that type to be assignable to TCertificate.
        /// </summary>
        protected virtual System.Type TypeofCertificate
        {
            get {
                return typeof(TCertificate);
            }
        }

        public void Invoke()
        {
            if (XMLFileName == null)
            {
                // Without -config the relative config folder is used, resolved against the working
                // directory.
                XMLFileName = ConfigDir + DefaultXMLFileName;
            }
            else if (System.IO.Directory.Exists(XMLFileName))
            {
                // A directory given to -config gets the file-name part of the default name
                // appended, e.g. -config out in SessionSignGp gives out/GPImage.xml.
                XMLFileName = System.IO.Path.Combine(XMLFileName, System.IO.Path.GetFileName( DefaultXMLFileName));
            }

            CertificateXmlSerialization.CertificateSerializer serializer = new CertificateXmlSerialization.CertificateSerializer( TypeofCertificate);
            TCertificate tc;

            if (GenerateXML)
            {
                // Check the directory
                string directory = System.IO.Path.GetDirectoryName(XMLFileName);
                // GetDirectoryName returns an empty string for a bare file name, and
                // CreateDirectory rejects an empty path, so that case is skipped.
                if (directory != "")
                {
                    if (!System.IO.Directory.Exists(directory))
                    {
                        System.IO.Directory.CreateDirectory(directory);
                    }
                }

                // The certificate type needs a public parameterless constructor, whose defaults
                // become the file contents; FillParameters is not called on this path.
                tc = (TCertificate)System.Activator.CreateInstance( TypeofCertificate);
                serializer.Serialize( tc, XMLFileName);
                System.Console.WriteLine("Generated XML file at : " + XMLFileName);
            }
            else
            {
                System.Console.WriteLine("Reading XML file from : " + XMLFileName);
                tc = (TCertificate)serializer.Deserialize( XMLFileName);
                FillParameters(tc);
            }
        }

    }
}
