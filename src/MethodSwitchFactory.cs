/*
 * Creates method-backed command-line switches, each bound to the one container object given at
 * construction, and reports a method's return type as the switch's value type.
 */
using System;
using System.Reflection;

namespace OmapSign
{
    public class MethodSwitchFactory : ISwitchFactory
    {
        public MethodSwitchFactory(object commandLineSwitchContainer)
        {
            CommandLineSwitchContainer = commandLineSwitchContainer;
        }

        public object CommandLineSwitchContainer;

        public CommandLineSwitch Create(
            MemberInfo member,
            CommandLineSwitchAttribute attribute
        )
        {
            // member must be a MethodInfo; any other member reaches MethodSwitch as null.
            return new MethodSwitch(CommandLineSwitchContainer, member as MethodInfo, attribute);
        }

        public Type GetMemberType(MemberInfo member)
        {
            MethodInfo method = member as MethodInfo;
            return method.ReturnType;
        }
    }
}
