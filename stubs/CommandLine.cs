// Stands in for the 1.9-style CommandLine parser library (namespaces CommandLine and
// CommandLine.Text), with only the members that WELLANO.Shared.CommandLineOptions and the
// toolkit's ShellLineOptions use. It fills [Option] properties from "--name value" and
// "-x value", and fails on unknown options or values that do not convert.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CommandLine
{
    /// <summary>Marks a property filled from "--LongName value" or "-ShortName value".</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OptionAttribute : Attribute
    {
        public OptionAttribute(char shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public char ShortName { get; private set; }
        public string LongName { get; private set; }
        public string HelpText { get; set; }
    }

    /// <summary>Marks the IParserState property that receives the parse errors.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ParserStateAttribute : Attribute
    {
    }

    /// <summary>Marks the method that returns the usage text.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HelpOptionAttribute : Attribute
    {
    }

    public interface IParserState
    {
        IList<ParsingError> Errors { get; }
    }

    public class ParserState : IParserState
    {
        public ParserState()
        {
            Errors = new List<ParsingError>();
        }

        public IList<ParsingError> Errors { get; private set; }
    }

    /// <summary>An option whose value is missing or does not convert to the property's type.</summary>
    public class ParsingError
    {
        public OptionAttribute BadOption { get; set; }
    }

    public class ParserSettings
    {
        /// <summary>Receives the usage text when a parse fails.</summary>
        public TextWriter HelpWriter { get; set; }
        public bool CaseSensitive { get; set; }
        /// <summary>Kept for the callers; no option here belongs to a mutually exclusive set.</summary>
        public bool MutuallyExclusive { get; set; }
    }

    public class Parser
    {
        readonly ParserSettings _settings = new ParserSettings();

        public Parser(Action<ParserSettings> configuration)
        {
            configuration(_settings);
        }

        /// <summary>
        /// Fills the options' [Option] properties from args and returns true when every argument
        /// was used. An unknown option only returns false; a missing or bad value is also recorded
        /// in the [ParserState] property. On failure the usage text goes to HelpWriter.
        /// </summary>
        public bool ParseArguments(string[] args, object options)
        {
            var comparison = _settings.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var properties = options.GetType().GetProperties().Where(p => p.GetCustomAttribute<OptionAttribute>() != null).ToList();
            var state = new ParserState();
            var stateProperty = options.GetType().GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ParserStateAttribute>() != null);
            if (stateProperty != null)
                stateProperty.SetValue(options, state);

            bool ok = true;
            for (int i = 0; i < args.Length && ok; i++)
            {
                string arg = args[i];
                PropertyInfo property = properties.FirstOrDefault(p =>
                {
                    var option = p.GetCustomAttribute<OptionAttribute>();
                    return (arg.StartsWith("--") && string.Equals(arg.Substring(2), option.LongName, comparison))
                        || (arg.Length == 2 && arg[0] == '-' && string.Equals(arg.Substring(1), option.ShortName.ToString(), comparison));
                });
                if (property == null)
                {
                    ok = false;
                    break;
                }

                try
                {
                    property.SetValue(options, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(args[++i]));
                }
                catch (Exception)
                {
                    state.Errors.Add(new ParsingError { BadOption = property.GetCustomAttribute<OptionAttribute>() });
                    ok = false;
                }
            }

            if (!ok && _settings.HelpWriter != null)
            {
                var help = options.GetType().GetMethods().FirstOrDefault(m => m.GetCustomAttribute<HelpOptionAttribute>() != null);
                if (help != null)
                    _settings.HelpWriter.Write(help.Invoke(options, null));
            }
            return ok;
        }
    }
}

namespace CommandLine.Text
{
    /// <summary>Builds a usage text: the pre-option lines, then one line per [Option] property.</summary>
    public class HelpText
    {
        readonly StringBuilder _text = new StringBuilder();

        public bool AdditionalNewLineAfterOption { get; set; }
        public bool AddDashesToOption { get; set; }
        /// <summary>Kept for the callers; the lines written here are short and are not wrapped.</summary>
        public int MaximumDisplayWidth { get; set; }

        public void AddPreOptionsLine(string text)
        {
            _text.AppendLine(text);
        }

        public void AddOptions(object options)
        {
            foreach (var property in options.GetType().GetProperties())
            {
                var option = property.GetCustomAttribute<OptionAttribute>();
                if (option == null)
                    continue;
                _text.AppendLine(string.Format(AddDashesToOption ? "  -{0}, --{1}\t{2}" : "  {0}, {1}\t{2}", option.ShortName, option.LongName, option.HelpText));
                if (AdditionalNewLineAfterOption)
                    _text.AppendLine();
            }
        }

        /// <summary>One line per error recorded in the options' [ParserState] property.</summary>
        public string RenderParsingErrorsText(object options, int indent)
        {
            var stateProperty = options.GetType().GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ParserStateAttribute>() != null);
            var state = (IParserState)stateProperty.GetValue(options);
            var text = new StringBuilder();
            foreach (var error in state.Errors)
                text.AppendLine(string.Format("{0}-{1}/--{2} option has a missing or bad value.", new string(' ', indent), error.BadOption.ShortName, error.BadOption.LongName));
            return text.ToString();
        }

        public override string ToString()
        {
            return _text.ToString();
        }

        public static implicit operator string(HelpText help)
        {
            return help.ToString();
        }
    }
}
