/*
 * Generates an OMAP3 or OMAP4 configuration header from command-line switches. The -omap3 or
 * -omap4 flag selects both the default XML file name and the concrete header type. FillParameters
 * then overrides header options only for switches actually given, generates the header at its
 * section name, and prints that path. Without either flag, both selections throw
 * CommandLineErrorException.
 */
using System;

using CertificateSerialize;

namespace OmapSign
{
    public class SessionGenCH : CertificateSession<IConfigurationHeader>
    {
        #region Parameters
        /// <summary>
        /// Nullable so that an omitted switch leaves the header's own value in place instead of
        /// forcing false.
        /// </summary>
        private Nullable<bool> cHRamEnable;
        [CommandLineSwitchAttribute("-chram_enable", "CH RAM Enable", Optional = true)]
        public Nullable<bool> CHRamEnable
        {
            get { return cHRamEnable; }
            set { cHRamEnable = value; }
        }

        private Nullable<bool> cHFlashEnable;
        [CommandLineSwitchAttribute("-chflash_enable", "CH Flash Enable", Optional = true)]
        public Nullable<bool> CHFlashEnable
        {
            get { return cHFlashEnable; }
            set { cHFlashEnable = value; }
        }

        private Nullable<bool> cHMmcEnable;
        [CommandLineSwitchAttribute("-chmmc_enable", "CH MMC Enable", Optional = true)]
        public Nullable<bool> CHMmcEnable
        {
            get { return cHMmcEnable; }
            set { cHMmcEnable = value; }
        }

        /// <summary>
        /// Stays null when -CHsectionName is omitted, which keeps the header's existing section
        /// name.
        /// </summary>
        private string sectionName;
        [CommandLineSwitchAttribute("-CHsectionName", "Configuration header file path", Optional = true)]
        public String SectionName
        {
            get { return sectionName; }
            set { sectionName = value; }
        }

        private bool omap3;
        /// <summary>
        /// Declared exclusive with -omap4; the getters below also test Omap3 first.
        /// </summary>
        [CommandLineSwitchAttribute("-omap3", "Format for OMAP3", Optional = true)]
        [CommandLineExclusive("-omap4")]
        public bool Omap3
        {
            get { return omap3; }
            set { omap3 = value; }
        }

        private bool omap4;
        [CommandLineExclusive("-omap3")]
        [CommandLineSwitchAttribute("-omap4", "Format for OMAP4", Optional = true)]
        public bool Omap4
        {
            get { return omap4; }
            set { omap4 = value; }
        }
        #endregion Parameters

        protected override string DefaultXMLFileName 
        {
            get 
            {
                // Omap3 is tested before Omap4, and with neither flag set this throws rather than
                // returning a default.
                if (Omap3)
                    return "CHConfigOMAP3.xml";
                if (Omap4)
                    return "CHConfigOMAP4.xml";
                throw new CommandLineErrorException("Omap type not specified!");
            }
        }

        protected override Type TypeofCertificate
        {
            get
            {
                // Same test order as DefaultXMLFileName, so the chosen XML file and header type
                // always match.
                if (Omap3)
                    return typeof(CertificateSerialize.Omap3430.ConfigurationHeader);
                if (Omap4)
                    return typeof(CertificateSerialize.Omap4430.ConfigurationHeader);
                throw new CommandLineErrorException("Omap type not specified!");
            }
        }

        protected override void FillParameters(IConfigurationHeader ch)
        {
            // For example, -chram_enable given as false sets CHRamIncluded to false, while
            // omitting the switch keeps whatever ch already holds.
            if (CHRamEnable.HasValue)
                ch.CHOptions.CHRamIncluded = CHRamEnable.Value;
            if (CHFlashEnable.HasValue)
                ch.CHOptions.CHFlashIncluded = CHFlashEnable.Value;
            if (CHMmcEnable.HasValue)
                ch.CHOptions.CHMMCSDIncluded = CHMmcEnable.Value;
            if (sectionName != null)
                ch.CHOptions.CHSectionName = sectionName;
            Console.WriteLine("\n\rGenerating configuration Header");
            // Reads the section name after any override above, so the printed path is the one just
            // generated.
            ch.GenerateConfigurationHeader(ch.CHOptions.CHSectionName);
            Console.WriteLine(System.Environment.NewLine + "Successfully Generated Configuration Header at : " + ch.CHOptions.CHSectionName);
        }

    }
}
