/*
 * Maps one enum constant to a switch of its own: giving the switch stores that fixed constant
 * through another switch that owns the enum-typed member. Its value type is void, so
 * CheckConstraint marks it unparameterized and no argument is consumed. The constant is read once
 * from a static field, which is how reflection exposes enum members.
 */
using System;
// usign statements for commandline parsing
using System.Reflection;

namespace OmapSign
{
    public class EnumeratorSwitch : CommandLineSwitch
    {
        // references another command line switch that acctuall handles the value of enums.
        public CommandLineSwitch EnumTypeSwitch = null;

        private Object value = null;

        public EnumeratorSwitch(object commandLineSwitchContainer, FieldInfo enumerator, CommandLineSwitchAttribute attribute)
            : base(commandLineSwitchContainer, attribute)
        {
            value = enumerator.GetValue(null);
            CheckConstraint();
        }

        public override MemberInfo Member
        {
            get
            {
                return EnumTypeSwitch.Member;
            }
        }

        public override Type ValueType
        {
            get
            {
                return typeof(void);
            }
        }

        public override Object Value
        {
            get
            {
                return null;
            }

            set
            {
                // The incoming value is ignored; EnumTypeSwitch must be assigned before this
                // setter or Member is used, or the access dereferences null.
                EnumTypeSwitch.Value = this.value;
            }
        }

    }

}
