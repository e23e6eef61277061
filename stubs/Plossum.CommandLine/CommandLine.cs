// A stand-in for the Plossum CommandLine library, which no package registry here serves: only the
// members that UpdateDotNetConfig calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Plossum.CommandLine
{
    /// <summary>
    /// Names the program on the options class; the header is built from it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CommandLineManagerAttribute : Attribute
    {
        public string ApplicationName { get; set; }
        public string Copyright { get; set; }
    }

    /// <summary>
    /// Marks a property or field as an option named after the member, in any case.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class CommandLineOptionAttribute : Attribute
    {
        public string Description { get; set; }
        public int MinOccurs { get; set; }
    }

    /// <summary>
    /// Thrown by an option's setter; the parser reports its message as an error.
    /// </summary>
    public class InvalidOptionValueException : Exception
    {
        public bool PrefixOptionName { get; private set; }

        public InvalidOptionValueException(string message, bool prefixOptionName) : base(message)
        {
            PrefixOptionName = prefixOptionName;
        }
    }

    /// <summary>
    /// Reads the process command line, written /name:value or --name value, into the options
    /// object; a bool option given alone is set true. Errors are collected, not thrown.
    /// </summary>
    public class CommandLineParser
    {
        object target;
        List<MemberInfo> options = new List<MemberInfo>();
        List<string> errors = new List<string>();

        public CommandLineParser(object options)
        {
            target = options;
            foreach (MemberInfo member in options.GetType().GetMembers())
            {
                if (member.IsDefined(typeof(CommandLineOptionAttribute), false))
                    this.options.Add(member);
            }
            UsageInfo = new UsageInfo(this);
        }

        public bool HasErrors { get { return errors.Count > 0; } }

        public UsageInfo UsageInfo { get; private set; }

        internal object Target { get { return target; } }
        internal List<MemberInfo> Options { get { return options; } }
        internal List<string> Errors { get { return errors; } }

        public void Parse()
        {
            string[] args = Environment.GetCommandLineArgs();
            Dictionary<MemberInfo, int> counts = new Dictionary<MemberInfo, int>();
            // Index 0 is the program's own path.
            for (int i = 1; i < args.Length; i++)
            {
                string arg = args[i];
                string name;
                string value = null;
                if (arg.StartsWith("--"))
                {
                    name = arg.Substring(2);
                }
                else if (arg.StartsWith("/"))
                {
                    name = arg.Substring(1);
                    int colon = name.IndexOf(':');
                    if (colon >= 0)
                    {
                        value = name.Substring(colon + 1);
                        name = name.Substring(0, colon);
                    }
                }
                else
                {
                    errors.Add("Unexpected argument \"" + arg + "\".");
                    continue;
                }

                MemberInfo option = options.Find(
                    m => String.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
                if (option == null)
                {
                    errors.Add("Unknown option \"" + arg + "\".");
                    continue;
                }
                int count;
                counts.TryGetValue(option, out count);
                counts[option] = count + 1;

                Type type = option is PropertyInfo
                    ? ((PropertyInfo)option).PropertyType : ((FieldInfo)option).FieldType;
                if (value == null)
                {
                    if (type == typeof(bool))
                        value = "true";
                    else if (arg.StartsWith("--") && i + 1 < args.Length)
                        value = args[++i];
                    else
                    {
                        errors.Add("Missing value for option \"" + name + "\".");
                        continue;
                    }
                }
                Set(option, type, value);
            }

            foreach (MemberInfo option in options)
            {
                int count;
                counts.TryGetValue(option, out count);
                if (count < ((CommandLineOptionAttribute)option.GetCustomAttributes(
                        typeof(CommandLineOptionAttribute), false)[0]).MinOccurs)
                    errors.Add("Missing required option \"" + option.Name.ToLowerInvariant() + "\".");
            }
        }

        void Set(MemberInfo option, Type type, string value)
        {
            try
            {
                object converted = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                if (option is PropertyInfo)
                    ((PropertyInfo)option).SetValue(target, converted, null);
                else
                    ((FieldInfo)option).SetValue(target, converted);
            }
            catch (FormatException)
            {
                errors.Add("Invalid value \"" + value + "\" for option \"" + option.Name.ToLowerInvariant() + "\".");
            }
            catch (TargetInvocationException e)
            {
                InvalidOptionValueException invalid = e.InnerException as InvalidOptionValueException;
                if (invalid == null)
                    throw;
                errors.Add((invalid.PrefixOptionName ? option.Name.ToLowerInvariant() + ": " : "") +
                    invalid.Message);
            }
        }
    }

    /// <summary>
    /// Texts for the console, each wrapped to the width given.
    /// </summary>
    public class UsageInfo
    {
        CommandLineParser parser;

        internal UsageInfo(CommandLineParser parser)
        {
            this.parser = parser;
        }

        public string GetHeaderAsString(int width)
        {
            object[] managers = parser.Target.GetType().GetCustomAttributes(
                typeof(CommandLineManagerAttribute), false);
            if (managers.Length == 0)
                return "";
            CommandLineManagerAttribute manager = (CommandLineManagerAttribute)managers[0];
            return Wrap(manager.ApplicationName + "\n" + manager.Copyright, width, 0);
        }

        public string GetOptionsAsString(int width)
        {
            StringBuilder text = new StringBuilder("Options:");
            foreach (MemberInfo option in parser.Options)
            {
                CommandLineOptionAttribute attribute = (CommandLineOptionAttribute)
                    option.GetCustomAttributes(typeof(CommandLineOptionAttribute), false)[0];
                text.Append("\n  /" + option.Name.ToLowerInvariant().PadRight(12) + attribute.Description);
            }
            return Wrap(text.ToString(), width, 15);
        }

        public string GetErrorsAsString(int width)
        {
            StringBuilder text = new StringBuilder("Errors:");
            foreach (string error in parser.Errors)
                text.Append("\n  * " + error);
            return Wrap(text.ToString(), width, 4);
        }

        static string Wrap(string text, int width, int indent)
        {
            StringBuilder result = new StringBuilder();
            foreach (string line in text.Split('\n'))
            {
                string rest = line;
                while (rest.Length > width)
                {
                    int cut = rest.LastIndexOf(' ', width);
                    if (cut <= indent)
                        cut = width;
                    result.Append(rest.Substring(0, cut).TrimEnd()).Append('\n');
                    rest = new string(' ', indent) + rest.Substring(cut).TrimStart();
                }
                result.Append(rest).Append('\n');
            }
            return result.ToString().TrimEnd('\n');
        }
    }
}
