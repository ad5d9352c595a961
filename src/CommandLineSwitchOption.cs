/*
 * Bit flags for how a switch value is checked; both file checks are marked for String.
 */
using System;


namespace OmapSign
{
    [Flags]
    public enum CommandLineSwitchOption
    {
        PlainValue = 0x00,

        [ApplicableType(typeof(String))]
        ValidFileName = 0x01,

        [ApplicableType(typeof(String))]
        ExistingFile = 0x02
    }
}
