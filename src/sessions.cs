/*
 * Program entry point and top-level command dispatch. Main runs a Sessions object and turns each
 * exception type into a console message, an optional help listing and an exit code. Sessions
 * registers itself and the parser as switch containers. Its method switches choose a session, and
 * SetSession then swaps that session in as the parser's container in place of Sessions. After
 * parsing, the chosen session's Invoke does the work; with no arguments only help is printed.
 */
namespace OmapSign
{
    public static class program
    {

        enum ExitCode
        {
            NoError         = 0,
            InternalError   = 1,
            Error           = 2
        }

        public static int Main(string[] args)
        {
            int retCode = (int)ExitCode.NoError;
            Sessions session = new Sessions();
            try
            {
                session.Run(args);
            }
            catch (CommandLineSpecificationErrorException exception)
            {
                // Specification errors derive from CommandLineErrorException, so this catch must
                // come first; C# rejects a catch for a derived type placed after its base.
                System.Console.WriteLine("Internal Error: " + exception.Message);
                retCode = (int)ExitCode.InternalError;
            }
            catch (CommandLineErrorException exception)
            {
                System.Console.WriteLine("Error: " + exception.Message);
                // Help lists the chosen session's options if a command was already selected, and
                // the command list otherwise.
                session.Help();
                retCode = (int)ExitCode.Error;

            }
            catch (CommandLineMissingArgumensErrorException exception)
            {
                System.Console.WriteLine(exception.Message);
                session.Help();
                retCode = (int)ExitCode.Error;
            }
            catch (CommandLineOutputFileErrorException exception)
            {
                System.Console.WriteLine("Internal Error: Unexpected exception");
                System.Console.WriteLine(exception.Message);
                retCode = (int)ExitCode.InternalError;
            }
            catch (InternalErrorException exception)
            {
                System.Console.WriteLine("Error: " + exception.Message);
                retCode = (int)ExitCode.Error;
            }
            catch (System.Exception exception)
            {
                System.Console.WriteLine("Internal Error: Unexpected exception");
                // Prints the whole inner-exception chain, e.g. a TargetInvocationException from a
                // reflected setter followed by the exception the setter threw.
                for (System.Exception e = exception; e != null; e = e.InnerException)
                {
                    System.Console.WriteLine(e.Message);
                }
                retCode = (int)ExitCode.InternalError;
            }
            return retCode;

        }
    }


    public class Sessions
    {

        public ISession session = null;
        public string sessionName = null;       
        void SetSession<TSession>() where TSession: class, ISession, new()
        {
            session = new TSession();
            // CurrentOption is the switch being parsed, so sessionName is the exact alias typed,
            // e.g. -signgp, which Help shows in its syntax line.
            sessionName = commandLineParser.CurrentOption.Option;
            // Removing this container leaves the session's members as the switch source;
            // SessionSignGp declares its own -signgp flag, the same name as the command here.
            commandLineParser.RemoveContainer(this);
            commandLineParser.AddContainer(session);
        }

        CommandLineParser commandLineParser = new CommandLineParser();

        public void Run(string[] args)
        {
            // Both containers are added before Parse; the parser is itself a switch container.
            commandLineParser.AddContainer(this);
            commandLineParser.AddContainer(commandLineParser);

            // With no arguments only help is printed, and Main returns 0.
            if (args.Length == 0)
            {
                Help();
            }
            else
            {
                commandLineParser.Parse(args);
                // Null when no command switch was given, in which case nothing runs.
                if (session != null)
                {
                    session.Invoke();
                }
            }
        }

        public void Help()
        {
            if (session == null)
            {
                System.Console.WriteLine("Command line syntax:");
                System.Console.WriteLine("  OMAPFlash -command <options>");
                System.Console.WriteLine("Available commands:");
                commandLineParser.Help();
                System.Console.WriteLine("Use '-command -h' to list individual command options");
                System.Console.WriteLine("Use '@option.txt' to read command and/or options from file");
            }
            else
            {
                System.Console.WriteLine("Command line syntax:");
                System.Console.WriteLine("  OMAPFlash " + sessionName + " <options>");
                System.Console.WriteLine("Available options for " + sessionName + ":");
                commandLineParser.Help();
            }
        }

        [CommandLineSwitch("-signgp", "Sign GP image", Optional = true)]
        public void SignGP()
        {
            SetSession<SessionSignGp>();
        }

        [CommandLineSwitch("-genraw", "Generate raw image", Optional = true)]
        public void GenRaw()
        {
            SetSession<SessionGenRaw>();
        }

        [CommandLineSwitch("-gench", "Generate coniguration header", Optional = true)]
        public void GenCH()
        {
            SetSession<SessionGenCH>();
        }

    }

}
