/*
 * Factories that turn a reflected field or property into the matching switch, bound to one
 * container object. Each factory keeps the container it was given at construction and passes it to
 * every switch it creates, so all of its switches read and write the same instance.
 */
using System;
using System.Reflection;

namespace OmapSign
{
    public class FieldSwitchFactory : ISwitchFactory
    {
        public object CommandLineSwitchContainer;
        public FieldSwitchFactory(object commandLineSwitchContainer)
        {
            this.CommandLineSwitchContainer = commandLineSwitchContainer;
        }
        public CommandLineSwitch Create(MemberInfo member, CommandLineSwitchAttribute attribute)
        {
            // The cast uses 'as', so a member of the wrong kind becomes null and the switch
            // constructor then fails in CheckConstraint when it reads the member type.
            return new FieldSwitch(CommandLineSwitchContainer, member as FieldInfo, attribute);
        }
        public Type GetMemberType(MemberInfo member)
        {
            FieldInfo field = member as FieldInfo;
            return field.FieldType;
        }
    }

    public class PropertySwitchFactory : ISwitchFactory
    {
        public object CommandLineSwitchContainer;
        public PropertySwitchFactory(object commandLineSwitchContainer)
        {
            this.CommandLineSwitchContainer = commandLineSwitchContainer;
        }
        public CommandLineSwitch Create(MemberInfo member, CommandLineSwitchAttribute attribute)
        {
            return new PropertySwitch(CommandLineSwitchContainer, member as PropertyInfo, attribute);
        }
        public Type GetMemberType(MemberInfo member)
        {
            PropertyInfo property = member as PropertyInfo;
            return property.PropertyType;
        }
    }
}
