/*
 * Holds the switches that decide which sections go into a configuration header and whether a GP
 * image starts with one. GPImage reads CHIncluded and CHSectionName, and ConfigurationHeaderBase
 * reads the RAM, Flash and MMCSD flags.
 */
namespace CertificateSerialize
{
    public class CHOptions
    {
        private bool chIncluded = false;
        public bool CHIncluded
        {
            get { return chIncluded; }
            set { chIncluded = value; }
        }

        private bool chRamIncluded = false;
        public bool CHRamIncluded
        {
            get { return chRamIncluded; }
            set { chRamIncluded = value; }
        }

        private bool chFlashIncluded = false;
        public bool CHFlashIncluded
        {
            get { return chFlashIncluded; }
            set { chFlashIncluded = value; }
        }

        private bool chMMCSDIncluded = false;
        public bool CHMMCSDIncluded
        {
            get { return chMMCSDIncluded; }
            set { chMMCSDIncluded = value; }
        }

        /// <summary>
        /// GPImage passes this value to File.ReadAllBytes, so it must name the header file to
        /// prepend.
        /// </summary>
        private string chSectionName = "CHSECTION";
        public string CHSectionName
        {
            get { return chSectionName; }
            set { chSectionName = value; }
        }
    }
}
