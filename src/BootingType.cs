/*
 * Lists the two booting types, memory and peripheral, with explicit values 0 and 1.
 */
using System;


namespace OmapSign
{
    public enum BootingType
    {
        Memory = 0,
        Peripheral = 1
    }
}
