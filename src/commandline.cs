/*
 * Reflection-based command-line switch model. Attributes mark fields, properties and methods as
 * switches, with aliases, requirements and exclusions. CommandLineSwitch wraps one marked member,
 * and its Field, Property and Method subclasses define how a value is read from or written to that
 * member on its container object. Each subclass constructor calls CheckConstraint, which dry-runs
 * DoParse to decide whether the switch takes an argument and rejects unsupported member types at
 * construction. At parse time, Parse enforces single use and exclusions, records the alias used in
 * Option, and stores the value DoParse reads from the Cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace OmapSign
{

    [AttributeUsage(AttributeTargets.Field, Inherited = false)]
    public class ApplicableTypeAttribute : Attribute
    {
        public ApplicableTypeAttribute(Type _type)
        {
            Type = _type;
        }

        public Type Type { get; set; }
    }

    /// <summary>
    /// CheckConstraint may set AllowMultiple on an attribute instance after construction, for
    /// list-typed members.
    /// </summary>
    [AttributeUsage( AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, Inherited=false)]
    public class CommandLineSwitchAttribute : Attribute
    {
        public CommandLineSwitchAttribute(string _name, string _description)
        {
            Name = _name;
            Description = _description;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public bool AllowMultiple { get; set; }
        public bool Optional { get; set; }
        /// <summary>
        /// Flags are tested bitwise; DoParse acts on ExistingFile.
        /// </summary>
        public CommandLineSwitchOption Options { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, Inherited = false)]
    public class CommandLineAliasAttribute : Attribute
    {
        public CommandLineAliasAttribute(string _alias)
        {
            Name = _alias;
        }

        public string Name { get; set; }
    }

    /// <summary>
    /// With no AttributeUsage attribute, this class and CommandLineExclusiveAttribute take the
    /// defaults: any target, one per member, inherited.
    /// </summary>
    public class CommandLineRequire : Attribute
    {
        public CommandLineRequire(string _requirement)
        {
            Name = _requirement;
        }

        public string Name { get; set; }
    }

    public class CommandLineExclusiveAttribute : Attribute
    {
        public CommandLineExclusiveAttribute(string _exclusive)
        {
            Name = _exclusive;
        }

        public string Name { get; set; }
    }

    /// <summary>
    /// Walks the argument array: Shift returns the current string and advances, Peek reads without
    /// advancing, and both throw IndexOutOfRangeException past the end, so callers check AtEnd
    /// first.
    /// </summary>
    public class Cursor
    {
        public int Index;
        public string[] Strings;
        public Cursor(string[] strings)
        {
            Index = 0;
            Strings = strings;
        }

        public string Shift()
        {
            return Strings[Index++];
        }

        public string Peek()
        {
            return Strings[Index];
        }

        public bool AtEnd()
        {
            return Index == Strings.Length;
        }
    }

    public abstract class CommandLineSwitch
    {
        /// <summary>
        /// Subclasses bind these to a field, property or method, and Value reads or writes it on
        /// CommandLineSwitchContainer.
        /// </summary>
        public abstract MemberInfo Member { get; }
        public abstract Type ValueType { get; }
        public abstract object Value { get; set;}

        /// <summary>
        /// AddRequire appends here without a duplicate check, while AddExclusive keeps exclusive
        /// free of repeats.
        /// </summary>
        internal readonly List<CommandLineSwitch> Required = new List<CommandLineSwitch>();
        internal readonly List<CommandLineSwitch> exclusive = new List<CommandLineSwitch>();

        public CommandLineSwitch(object commandLineSwitchContainer, CommandLineSwitchAttribute attribute)
        {
            CommandLineSwitchContainer = commandLineSwitchContainer;
            this.attribute = attribute;
        }

        /// <summary>
        /// The name or alias the switch was given under; null means not given yet, which Parse
        /// relies on to detect repeats and conflicts.
        /// </summary>
        public string Option = null;

        private CommandLineSwitchAttribute attribute;
        public CommandLineSwitchAttribute Attribute
        {
            get
            {
                return attribute;
            }
        }

        private object commandLineSwitchContainer;
        public object CommandLineSwitchContainer
        {
            get
            {
                return commandLineSwitchContainer;
            }
            private set
            {
                commandLineSwitchContainer = value;
            }
        }

        List<CommandLineAliasAttribute> aliases;
        public List<CommandLineAliasAttribute> Aliases
        {
            get
            {
                return aliases;
            }
            set
            {
                aliases = value;
            }
        }

        /// <summary>
        /// Set by CheckConstraint: true when the switch consumes an argument.
        /// </summary>
        bool parameterized;
        public bool Parameterized
        {
            get
            {
                return parameterized;
            }
            private set
            {
                parameterized = value;
            }
        }

        /// <summary>
        /// Unwraps List&lt;T&gt; and Nullable&lt;T&gt; to T, so List&lt;string&gt; is parsed as
        /// string and uint? as uint.
        /// </summary>
        public Type ParameterType
        {
            get
            {
                Type valueType = ValueType;
                if( valueType.IsGenericType
                    && ( valueType.GetGenericTypeDefinition().Equals( typeof(List<>))
                         || valueType.GetGenericTypeDefinition().Equals( typeof( Nullable<>))))
                {
                    Debug.Assert( valueType.GetGenericArguments().Length == 1, "Unexpected number of generic arguments");
                    return valueType.GetGenericArguments()[0];
                }
                else
                {
                    return valueType;
                }
            }
        }

        public void Parse(string option, Cursor cursor)
        {
            // A second use fails unless AllowMultiple is set; the message names the earlier alias
            // when it differs from the current one.
            if (Option != null && !attribute.AllowMultiple)
            {
                if (Option != option)
                {
                    throw new CommandLineErrorException("command line switch '" + option + "' has already been specified using alias '" + Option + "'");
                }
                else
                {
                    throw new CommandLineErrorException("command line switch '" + option + "' has already been specified");
                }
            }

            // Only switches in this switch's exclusive list that were already given are checked.
            foreach (CommandLineSwitch commandLineSwitch in exclusive)
            {
                if (commandLineSwitch.Option != null)
                {
                    throw new CommandLineErrorException("command line switch '" + option + "' and '" + commandLineSwitch.Option + "' can not be combined");
                }
            }
            // Option is set before the value is parsed, so a failed parse still leaves the switch
            // marked as given.
            Option = option;
            Type valueType = ValueType;
            // For List<string> each occurrence appends, e.g. '-x a -x b' yields [a, b]; the list
            // is created on first use when the member is null.
            if (valueType.Equals(typeof(List<string>)))
            {
                Object value = DoParse(option, cursor, false);

                Object listcontainer = Value;
                if (listcontainer == null)
                {
                    listcontainer = new List<string>();
                    Value = listcontainer;
                }
                List<string> list = listcontainer as List<string>;
                list.Add(value as string);
            }
            else
            {
                Value = DoParse(option, cursor, false);
            }
        }

        public void AddExclusive(CommandLineSwitch commandLineSwitch)
        {
            if (!exclusive.Contains(commandLineSwitch))
            {
                exclusive.Add(commandLineSwitch);
            }
        }

        public void AddRequire(CommandLineSwitch commandLineSwitch)
        {
            Required.Add(commandLineSwitch);
        }

        /// <summary>
        /// Shared zero-length argument array for reflection calls that take no arguments.
        /// </summary>
        protected static readonly object[] emptyObjects = new object[0];

        /// <summary>
        /// With checkConstraint true, returns null for every type that takes an argument and true
        /// for flags, without parsing; that difference is what CheckConstraint reads. Unsupported
        /// types throw in both modes.
        /// </summary>
        public object DoParse(string option, Cursor cursor, bool checkConstraint)
        {
            Type type = ParameterType;
            // A bool member is a flag that reads no argument and becomes true. A bool? member
            // unwraps to bool, skips this test and is parsed from text in the bool branch below.
            if (ValueType.Equals(typeof(bool)))
            {
                return true;
            }
            else if (type.Equals(typeof(void)))
            {
                return true;
            }

            // The argument is consumed before the type checks, so a dry run shifts off the
            // placeholder string.
            string argument = cursor.Shift();
            if (type.Equals(typeof(int)))
            {
                if (checkConstraint)
                    return null;
                int value = Int32.Parse(argument);
                return value;
            }
            else if (type.Equals(typeof(uint)))
            {
                if (checkConstraint)
                    return null;
                // Hex with no 0x prefix, e.g. '1F' gives 31.
                uint value = UInt32.Parse(argument, System.Globalization.NumberStyles.HexNumber);
                return value;
            }
            else if (type.Equals(typeof(long)))
            {
                if (checkConstraint)
                    return null;
                long value = Int64.Parse(argument);
                return value;
            }
            else if (type.Equals(typeof(bool)))
            {
                if (checkConstraint)
                    return null;
                bool value = Boolean.Parse(argument);
                return value;
            }
            else if (type.IsEnum)
            {
                if (checkConstraint)
                    return null;
                // Case-insensitive match against the enum's member names.
                Object value = Enum.Parse(type, argument, true);
                return value;
            }
            else if (type.Equals(typeof(string)))
            {
                if (checkConstraint)
                    return null;
                // File.Exists resolves relative names against the working directory.
                if ((attribute.Options & CommandLineSwitchOption.ExistingFile) == CommandLineSwitchOption.ExistingFile && !File.Exists(argument))
                {
                    throw new CommandLineErrorException("Argument '" + argument + "' to command line switch '" + option + "' must be an existing file");
                }
                if (argument == null)
                    throw new System.ArgumentNullException();
                // Rejects values that begin with '-', so a switch followed directly by another
                // switch fails here; Main reports this type as an internal error.
                if (argument.StartsWith("-"))
                    throw new CommandLineSpecificationErrorException("Input command is not in a correct format.");

                return argument;
            }
            else
            {
                throw new CommandLineSpecificationErrorException("Unsuported command line switch type '" + type.Name + "'");
            }
        }

        /// <summary>
        /// Called from each subclass constructor after its member is stored, because ValueType
        /// reads that member.
        /// </summary>
        protected void CheckConstraint()
        {
            Type type = ValueType;
            // List members always allow repeats; method switches cannot take lists.
            if (type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(List<>)))
            {
                Attribute.AllowMultiple = true;
                if (this is MethodSwitch)
                {
                    throw new CommandLineSpecificationErrorException("Method with " + type.Name + " parameter not supported");
                }
            }
            // A one-element dummy cursor lets DoParse shift once without running off the end.
            Cursor cursor = new Cursor(new string[1] { "<CheckConstraint>" });
            parameterized = DoParse("<CheckConstraint>", cursor, true) == null;
            // Repeating a switch only makes sense when each use supplies a value.
            if (Attribute.AllowMultiple && !parameterized)
            {
                throw new CommandLineSpecificationErrorException("AllowMultiple can not be combined with unparameterised switch '" + Attribute.Name + "'");
            }
        }
    }


    /// <summary>
    /// Reads and writes the field on CommandLineSwitchContainer through reflection.
    /// </summary>
    public class FieldSwitch : CommandLineSwitch
    {
        public FieldInfo Field;

        public FieldSwitch(object commandLineSwitchContainer, FieldInfo field, CommandLineSwitchAttribute attribute)
            : base(commandLineSwitchContainer, attribute)
        {
            this.Field = field;
            CheckConstraint();
        }

        public override MemberInfo Member
        {
            get
            {
                return Field;
            }
        }

        public override Type ValueType
        {
            get
            {
                return Field.FieldType;
            }
        }

        public override Object Value
        {
            get
            {
                return Field.GetValue(CommandLineSwitchContainer);
            }
            set
            {
                Field.SetValue(CommandLineSwitchContainer, value);
            }
        }

    }

    /// <summary>
    /// Reads and writes the property on CommandLineSwitchContainer through reflection, with no
    /// index arguments.
    /// </summary>
    public class PropertySwitch : CommandLineSwitch
    {
        public PropertyInfo Property;

        public PropertySwitch(object commandLineSwitchContainer, PropertyInfo property, CommandLineSwitchAttribute attribute)
            : base(commandLineSwitchContainer, attribute)
        {
            this.Property = property;
            CheckConstraint();
        }

        public override MemberInfo Member
        {
            get
            {
                return Property;
            }
        }

        public override Type ValueType
        {
            get
            {
                return Property.PropertyType;
            }
        }

        public override Object Value
        {
            get
            {
                return Property.GetValue(CommandLineSwitchContainer, emptyObjects);
            }
            set
            {
                Property.SetValue(CommandLineSwitchContainer, value, emptyObjects);
            }
        }

    }

    /// <summary>
    /// Giving the switch calls the method: with no parameter it acts as a flag, and with one
    /// parameter it receives the parsed argument. The getter returns null because there is nothing
    /// to read back.
    /// </summary>
    public class MethodSwitch : CommandLineSwitch
    {
        public MethodInfo Method;

        public MethodSwitch(object commandLineSwitchContainer, MethodInfo method, CommandLineSwitchAttribute attribute)
            : base(commandLineSwitchContainer, attribute)
        {
            this.Method = method;
            CheckConstraint();
        }

        public override MemberInfo Member
        {
            get
            {
                return Method;
            }
        }

        public override Type ValueType
        {
            get
            {
                ParameterInfo[] parameters = Method.GetParameters();
                if (parameters.Length == 0)
                {
                    return typeof(void);
                }
                else if (parameters.Length == 1)
                {
                    return parameters[0].ParameterType;
                }
                else
                {
                    // Reached from CheckConstraint at construction, so such a method is rejected
                    // before any parsing.
                    throw new Exception("invalid number of parameters (" + parameters.Length + ") for command line switch on method");
                }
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
                if (Method.GetParameters().Length == 0)
                {
                    Method.Invoke(CommandLineSwitchContainer, emptyObjects);
                }
                else
                {
                    Method.Invoke(CommandLineSwitchContainer, new object[] { value });
                }
            }
        }

    }
}
