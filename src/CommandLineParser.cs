/*
 * Parses command-line arguments and response files into switches declared by attributes on the
 * public fields, properties and methods of registered container objects. AddContainer fills a
 * name-to-switch dictionary in two passes: first it creates switches and aliases, then it links
 * exclusive and required constraints, so a constraint may name a switch declared further down.
 * Parse walks the tokens with a cursor and hands each recognised name to its switch. It expands
 * @file tokens through ParseFile line by line and sends unrecognised tokens to a switch registered
 * as "<default>" if one exists. After the last token, Parse raises exceptions for a help request,
 * missing mandatory switches and unmet requirements.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Reflection;
using System.IO;

using TraceAndDebug;

namespace OmapSign
{
    /// <summary>
    /// The class is itself a container: its -h field and -trace method become switches only once
    /// the instance is passed to AddContainer.
    /// </summary>
    public class CommandLineParser
    {
        #region options

        /// <summary>
        /// Parse checks this after all tokens are consumed; when set, validation stops with a
        /// missing-arguments exception carrying an empty message.
        /// </summary>
        [CommandLineSwitchAttribute("-h", "Print help text", Optional = true)]
        public bool HelpOption;

        #region trace control

        [CommandLineSwitchAttribute("-trace", "Set trace level", Optional = true)]
        public void SetTraceLevel(TraceLevel traceLevel)
        {
            // Changes the static Debug.TraceLevel rather than storing the value on the parser.
            Debug.TraceLevel = traceLevel;
        }

        #endregion

        #endregion

        #region process switches

        /// <summary>
        /// ParseArgs sets this just before the named switch's Parse call, so code running in that
        /// call can see which switch is active; the default-switch path leaves it unchanged.
        /// </summary>
        private CommandLineSwitch _currentOption;
        public CommandLineSwitch CurrentOption
        {
            get { return _currentOption; }
            private set { _currentOption = value; }
        }

        /// <summary>
        /// Prints one row per switch, not per name. Aliases share the switch under other keys, so
        /// only the entry whose key equals the switch's own name is printed, with its aliases
        /// listed beneath it.
        /// </summary>
        public void Help()
        {
            foreach (KeyValuePair<string, CommandLineSwitch> pair in this.dictionary)
            {
                if (pair.Key == pair.Value.Attribute.Name)
                {
                    if (pair.Value.Parameterized)
                    {
                        Type type = pair.Value.ParameterType;
                        // The placeholder prefers the ExistingFile flag, then ValidFileName, and
                        // otherwise shows the parameter type name; for example, an int parameter
                        // prints as "<Int32>" after the switch name, padded to 30 columns.
                        if ((pair.Value.Attribute.Options & CommandLineSwitchOption.ExistingFile) != 0)
                            Console.Write("  {0,-30}", pair.Value.Attribute.Name + " <ExistingFile>");
                        else if ((pair.Value.Attribute.Options & CommandLineSwitchOption.ValidFileName) != 0)
                            Console.Write("  {0,-30}", pair.Value.Attribute.Name + " <ValidFileName>");
                        else
                            Console.Write("  {0,-30}", pair.Value.Attribute.Name + " <" + type.Name + ">");
                    }
                    else
                    {
                        Console.Write("  {0,-30}", pair.Value.Attribute.Name);
                    }
                    Console.WriteLine(" : " + pair.Value.Attribute.Description);
                    if (pair.Value.Attribute.AllowMultiple)
                    {
                        Console.WriteLine("{0,-20} : {1}", "", "may ocour multiple times");
                    }
                    // Aliases is assigned only for members that carry alias attributes, hence the
                    // null check.
                    if (pair.Value.Aliases != null)
                    {
                        Console.Write("{0,-20} : {1}", "", "aliasses: ");
                        foreach (var alias in pair.Value.Aliases)
                        {
                            Console.Write(alias.Name + " ");
                        }
                        Console.WriteLine();
                    }
                }
            }
        }

        /// <summary>
        /// Treats every line of the response file as a separate argument list, so a switch and its
        /// parameters must be on the same line. Tokens split at unquoted whitespace, double quotes
        /// group text and are themselves dropped, and '#' ends the line.
        /// </summary>
        public void ParseFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                string[] lines = File.ReadAllLines(fileName);
                int lineNumber = 0;
                foreach (string line in lines)
                {
                    lineNumber++;
                    List<string> args = new List<string>();
                    bool inQuote = false;
                    int quotePos = 0;
                    bool gotParameter = false;
                    string parameter = "";
                    for (int i = 0; i < line.Length; i++)
                    {
                        char p = line[i];
                        if (p == '"')
                        {
                            // quotePos keeps the 1-based column of the most recent quote, which is
                            // the position the unmatched-quote message reports.
                            quotePos = i + 1;
                            inQuote = !inQuote;
                            gotParameter = true;
                            // A quote that opens a section and is immediately followed by another
                            // adds one literal quote, so the token "" yields a single quote
                            // character. Inside an open section the same pair just closes and
                            // reopens it, so "a""b" yields ab.
                            if (inQuote && i + 1 < line.Length && line[i + 1] == '"')
                            {
                                parameter += '"';
                            }
                            continue;
                        }
                        // '#' ends the line even inside quotes; a '#' within an open quote leaves
                        // inQuote set, so the line fails with the unmatched-quote error.
                        if (p == '#')
                        {
                            break;
                        }
                        if (!inQuote && char.IsWhiteSpace(p))
                        {
                            // Runs of whitespace add nothing, because gotParameter is false after
                            // the first whitespace character flushes the token.
                            if (gotParameter)
                            {
                                args.Add(parameter);
                                gotParameter = false;
                                parameter = "";
                            }
                            continue;
                        }
                        gotParameter = true;
                        parameter += p;

                    }
                    if (inQuote)
                        throw new CommandLineErrorException("Unmatched quote in " + fileName + " line: " + lineNumber + " pos: " + quotePos);
                    // The last token on a line has no trailing whitespace to flush it, so it is
                    // added here.
                    if (gotParameter)
                        args.Add(parameter);
                    // Errors from ParseArgs get the file name and line number appended, and other
                    // exceptions are rewrapped as internal errors. A failure in a nested @file
                    // therefore carries one suffix per file level.
                    try
                    {
                        ParseArgs(args.ToArray());
                    }
                    catch (CommandLineErrorException ex)
                    {
                        throw new CommandLineErrorException(ex.Message + " while parsing " + fileName + " line: " + lineNumber);
                    }
                    catch (Exception ex)
                    {
                        throw new InternalErrorException(ex.Message + " while parsing " + fileName + " line: " + lineNumber);
                    }
                }
            }
            else
            {
                throw new CommandLineErrorException("Cannot open responce file " + fileName);
            }
        }
        /// <summary>
        /// Consumes tokens until the cursor is exhausted. A switch's Parse receives the cursor
        /// positioned after the switch name and takes its parameters from it.
        /// </summary>
        private void ParseArgs(string[] args)
        {
            Cursor cursor = new Cursor(args);
            while (!cursor.AtEnd())
            {
                // The @ test comes before the dictionary lookup, so any token starting with '@' is
                // read as a response-file name, and that file's switches are applied at this point
                // in the sequence.
                if (cursor.Peek().StartsWith("@"))
                {
                    string key = cursor.Shift();
                    this.ParseFile(key.Substring(1));
                } 
                else if (this.dictionary.ContainsKey(cursor.Peek()))
                {
                    string option = cursor.Shift();
                    CurrentOption = dictionary[option];
                    this.dictionary[option].Parse(option, cursor);
                } 
                else if (this.dictionary.ContainsKey(defaultKey))
                {
                    this.dictionary[defaultKey].Parse(defaultKey, cursor);
                }
                else
                {
                    throw new CommandLineErrorException("Unknown command line switch '" + cursor.Peek() + "'");
                }
            }
        }

        /// <summary>
        /// Validation covers only switches already in the dictionary, so every AddContainer call
        /// must come before this.
        /// </summary>
        public void Parse(string[] args)
        {
            ParseArgs(args);

            // find missing arguments
            List<string> missingArgument = new List<string>();
            foreach (var pair in this.dictionary)
            {
                // A switch whose Option is still null counts as not given. Non-optional ones are
                // collected so that all of them are reported together.
                if (pair.Value.Option == null && !pair.Value.Attribute.Optional)
                    missingArgument.Add(pair.Value.Attribute.Name);
                // Because this check runs inside the loop, -h stops validation at the first
                // dictionary entry, before any mandatory or requirement error can be thrown.
                if (this.HelpOption)
                    throw new CommandLineMissingArgumensErrorException("");

                if (pair.Value.Option != null)
                {
                    // Requirements are one-way: a given switch fails if any switch in its Required
                    // list was not given, but not the reverse.
                    foreach (var required in pair.Value.Required)
                    {
                        if (required.Option == null)
                            throw new CommandLineErrorException("Command line switch '" + pair.Value.Attribute.Name + "' requires '" + required.Attribute.Name + "'");
                    }
                }
            }
            // One missing switch gets the singular message; two, such as -i and -o, give
            // "Parameters '-i', '-o'".
            if (missingArgument.Count == 1)
                throw new CommandLineMissingArgumensErrorException("Mandatory command line Parameter '" + missingArgument[0] + "'");
            if (missingArgument.Count > 0)
                throw new CommandLineMissingArgumensErrorException("Mandatory command line Parameters '" + String.Join("', '", missingArgument.ToArray()) + "'");
        }
        #endregion

        #region construction of dictionary

        /// <summary>
        /// Keys are switch names and alias names. An alias key maps to the same CommandLineSwitch
        /// object as its switch's name.
        /// </summary>
        private Dictionary<string, CommandLineSwitch> dictionary = new Dictionary<string, CommandLineSwitch>();
        /// <summary>
        /// A switch registered under this name receives every token that matches no other key.
        /// </summary>
        static private string defaultKey = "<default>";
        public CommandLineParser()
        {
        }

        /// <summary>
        /// GetFields, GetProperties and GetMethods without binding flags return public members,
        /// including inherited ones. Every member is registered before any constraint is attached.
        /// A constraint may therefore name a switch from this container or an earlier one, but not
        /// one from a container added later.
        /// </summary>
        public void AddContainer(object commandLineSwitchContainer)
        {
            FieldSwitchFactory fieldFactory = new FieldSwitchFactory(commandLineSwitchContainer);
            foreach (FieldInfo member in commandLineSwitchContainer.GetType().GetFields())
            {
                AddMember(member, fieldFactory);
            }

            PropertySwitchFactory propertyFactory = new PropertySwitchFactory(commandLineSwitchContainer);
            foreach (PropertyInfo member in commandLineSwitchContainer.GetType().GetProperties())
            {
                AddMember(member, propertyFactory);
            }

            MethodSwitchFactory methodFactory = new MethodSwitchFactory(commandLineSwitchContainer);
            foreach (MethodInfo member in commandLineSwitchContainer.GetType().GetMethods())
            {
                AddMember(member, methodFactory);
            }

            foreach (FieldInfo member in commandLineSwitchContainer.GetType().GetFields())
            {
                AddConstraint(member, fieldFactory);
            }
            foreach (PropertyInfo member in commandLineSwitchContainer.GetType().GetProperties())
            {
                AddConstraint(member, propertyFactory);
            }
            foreach (MethodInfo member in commandLineSwitchContainer.GetType().GetMethods())
            {
                AddConstraint(member, methodFactory);
            }
        }

        /// <summary>
        /// Drops the container's own switches, then drops every switch that requires one of them,
        /// and strips exclusive links that point into the container. The ToArray snapshots allow
        /// entries to be removed while iterating.
        /// </summary>
        public void RemoveContainer(object commandLineSwitchContainer)
        {
            foreach (var pair in dictionary.ToArray())
                if (pair.Value.CommandLineSwitchContainer == commandLineSwitchContainer)
                {
                    dictionary.Remove(pair.Key);
                }
            foreach (var pair in dictionary.ToArray())
            {
                if (pair.Value.Required.Exists(required => required.CommandLineSwitchContainer == commandLineSwitchContainer))
                {
                    dictionary.Remove(pair.Key);
                }
                pair.Value.exclusive.RemoveAll(exclusive => exclusive.CommandLineSwitchContainer == commandLineSwitchContainer);
            }
        }
        /// <summary>
        /// Each CommandLineSwitchAttribute creates a switch through the factory. A name already in
        /// the dictionary, from any container, is rejected.
        /// </summary>
        private void AddMember(MemberInfo member, ISwitchFactory factory)
        {
            CommandLineSwitch switchTemplate = null;
            foreach (CommandLineSwitchAttribute attribute in
                member.GetCustomAttributes(typeof(CommandLineSwitchAttribute), false))
            {
                if (dictionary.ContainsKey(attribute.Name))
                    throw new CommandLineSpecificationErrorException("repeated command line switch '" + attribute.Name + "'");
                switchTemplate = factory.Create(member, attribute);
                dictionary[attribute.Name] = switchTemplate;
            }
            List<CommandLineAliasAttribute> aliasList = new List<CommandLineAliasAttribute>();
            foreach (CommandLineAliasAttribute attribute in
                member.GetCustomAttributes(typeof(CommandLineAliasAttribute), false))
            {
                if (dictionary.ContainsKey(attribute.Name))
                    throw new CommandLineSpecificationErrorException("repeated command line switch '" + attribute.Name + "'");
                // Alias names are checked for clashes first, then must follow a switch attribute
                // on the same member; they attach to the last switch created for it.
                if (switchTemplate == null)
                    throw new CommandLineSpecificationErrorException("command line alias '" + attribute.Name + "' without command line switch");
                aliasList.Add(attribute);
                dictionary[attribute.Name] = switchTemplate;
                // The same list is reassigned on every alias, so after the loop Aliases holds
                // every alias of the member.
                switchTemplate.Aliases = aliasList;
            }

            Type memberType = factory.GetMemberType(member);
            if (memberType.IsEnum)
            {
                MemberInfo[] members = memberType.GetMembers(BindingFlags.Static);
            }
        }

        /// <summary>
        /// Runs after AddMember has registered every switch of the container, so looking up the
        /// attribute name finds this member's switch. A member with more than one switch attribute
        /// is rejected here.
        /// </summary>
        private void AddConstraint(MemberInfo member, ISwitchFactory factory)
        {
            CommandLineSwitch switchTemplate = null;
            foreach (CommandLineSwitchAttribute attribute in
                member.GetCustomAttributes(typeof(CommandLineSwitchAttribute), false))
            {
                if (switchTemplate == null)
                    switchTemplate = dictionary[attribute.Name];
                else
                    throw new CommandLineSpecificationErrorException("Multiple CommandLineSwitchAttribute on '" + member.Name + "'");
            }

            foreach (CommandLineExclusiveAttribute attribute in
                member.GetCustomAttributes(typeof(CommandLineExclusiveAttribute), false))
            {
                if (switchTemplate == null)
                    throw new CommandLineSpecificationErrorException("command line exclusive '" + attribute.Name + "' without command line switch");
                if (!dictionary.ContainsKey(attribute.Name))
                    throw new CommandLineSpecificationErrorException("undefined switch '" + attribute.Name + "' specified as exclusive");
                CommandLineSwitch exclusiveSwitch = dictionary[attribute.Name];
                // Exclusivity is recorded on both switches, so declaring it on either member is
                // enough.
                switchTemplate.AddExclusive(exclusiveSwitch);
                exclusiveSwitch.AddExclusive(switchTemplate);
            }
            foreach (CommandLineRequire attribute in
                member.GetCustomAttributes(typeof(CommandLineRequire), false))
            {
                if (switchTemplate == null)
                    throw new CommandLineSpecificationErrorException("command line exclusive '" + attribute.Name + "' without command line switch");
                if (!dictionary.ContainsKey(attribute.Name))
                    throw new CommandLineSpecificationErrorException("undefined switch '" + attribute.Name + "' specified as exclusive");
                // The name may be an alias, which resolves to the same switch object.
                CommandLineSwitch requireSwitch = dictionary[attribute.Name];
                switchTemplate.AddRequire(requireSwitch);
            }
        }
        #endregion

    }
}
