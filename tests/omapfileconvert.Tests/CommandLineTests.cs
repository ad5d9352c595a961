using System.IO;
using Xunit;

namespace OmapSign.Tests
{
    public class CommandLineTests : ProgramRun
    {
        [Fact]
        public void HelpListsCommandsAndTheOptionsOfACommand()
        {
            // No arguments lists the commands and exits 0, while an explicit -h exits 2.
            Assert.Equal(0, Run());
            Assert.Contains("-signgp", Output);
            Assert.Contains("-genraw", Output);
            Assert.Contains("-gench", Output);

            Assert.Equal(2, Run("-h"));
            Assert.Contains("Available commands:", Output);

            Assert.Equal(2, Run("-gench", "-h"));
            Assert.Contains("Available options for -gench:", Output);
            Assert.Contains("-config <ValidFileName>", Output);
        }

        [Fact]
        public void ResponseFileIsParsedAsTheCommandLine()
        {
            string header = PathOf("ch.bin");
            // '#' comments out the rest of a line, a quoted path stays one argument, and line
            // breaks separate words like spaces.
            File.WriteAllText(PathOf("opts.txt"), "-gench -omap3 # comment\n-chram_enable true -CHsectionName \"" + header + "\"\n");

            Assert.Equal(0, Run("@" + PathOf("opts.txt")));

            byte[] ch = File.ReadAllBytes(header);
            // The second TOC item starts at byte 32 and its name field at offset 20 inside the
            // item.
            Assert.Equal("CHRAM", System.Text.Encoding.ASCII.GetString(ch, 32 + 20, 5));
        }

        [Fact]
        public void TraceSetsTheTraceLevel()
        {
            Assert.Equal(0, Run("-trace", "Verbose"));
            Assert.Equal(TraceAndDebug.TraceLevel.Verbose, TraceAndDebug.Debug.TraceLevel);
            // TraceLevel is static; resetting it keeps other tests unaffected.
            TraceAndDebug.Debug.TraceLevel = TraceAndDebug.TraceLevel.Off;
        }

        [Fact]
        public void EnumeratorSwitchSetsItsEnumeratorOnTheEnumSwitch()
        {
            SessionSignGp session = new SessionSignGp();
            EnumeratorSwitch peripheral = new EnumeratorSwitch(session, typeof(BootingType).GetField("Peripheral"), new CommandLineSwitchAttribute("-peripheral", "Peripheral booting"));
            peripheral.EnumTypeSwitch = new PropertySwitch(session, typeof(SessionSignGp).GetProperty("BootingType"), new CommandLineSwitchAttribute("-booting", "booting method"));

            // An empty cursor is enough because an enumerator switch reads no argument.
            peripheral.Parse("-peripheral", new Cursor(new string[0]));

            Assert.Equal(BootingType.Peripheral, session.BootingType);
        }

        [Fact]
        public void UserErrorsPrintTheErrorAndHelpAndExitWithTwo()
        {
            // User errors exit 2 and print the error followed by the command's help; a failure
            // while generating exits 1.
            Assert.Equal(2, Run("-genraw", "-o", PathOf("x.raw")));
            Assert.Contains("Mandatory command line Parameter '-i'", Output);
            Assert.Contains("Available options for -genraw:", Output);

            Assert.Equal(2, Run("-gench", "-omap3", "-omap4"));
            Assert.Contains("can not be combined", Output);

            Assert.Equal(2, Run("-gench", "-omap5"));
            Assert.Contains("Error: Unknown command line switch '-omap5'", Output);

            Assert.Equal(2, Run("@" + PathOf("missing.txt")));
            Assert.Contains("Error: Cannot open responce file", Output);
        }
    }
}
