/*
 * Contract for building a command-line switch from a reflected member and its attribute, and for
 * reporting that member's value type.
 */
using System;
using System.Reflection;

namespace OmapSign
{
    public interface ISwitchFactory
    {
        CommandLineSwitch Create(
            MemberInfo member,
            CommandLineSwitchAttribute attribute
        );

        Type GetMemberType(MemberInfo member);
    }
}
