/*
 * Exception types that Main maps to messages, help output and exit codes.
 * CommandLineSpecificationErrorException derives from CommandLineErrorException, so any handler
 * for the base type also catches it; the other types derive directly from System.Exception.
 */
namespace OmapSign
{
    public class CommandLineErrorException : System.Exception
    {
        public CommandLineErrorException(string message)
            : base(message)
        { }
    }

    public class CommandLineOutputFileErrorException : System.Exception
    {
        public CommandLineOutputFileErrorException(string message)
            : base(message)
        { }
    }


    public class CommandLineMissingArgumensErrorException : System.Exception
    {
        public CommandLineMissingArgumensErrorException(string message)
            : base(message)
        { }
    }

    public class CommandLineSpecificationErrorException : CommandLineErrorException
    {
        public CommandLineSpecificationErrorException(string message)
            : base(message)
        { }
    }

    public class InternalErrorException : System.Exception
    {
        public InternalErrorException(string message)
            : base(message)
        { }
    }
}
