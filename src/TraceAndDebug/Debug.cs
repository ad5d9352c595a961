/*
 * Keeps one process-wide trace level in a static field, defaulting to Off, that any caller can
 * read or change.
 */
namespace TraceAndDebug
{
    /// <summary>
    /// The members run from least to most detailed.
    /// </summary>
    public enum TraceLevel
    {
        Off,
        Error,
        Warning,
        Info,
        Verbose
    }

    public static class Debug
    {
        private static TraceLevel traceLevel = TraceLevel.Off;
        public static TraceLevel TraceLevel
        {
            get
            {
                return traceLevel;
            }
            set
            {
                traceLevel = value;
            }
        }
    }
}
