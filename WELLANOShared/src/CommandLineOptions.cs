/*
 * Parses process arguments into this object's attributed properties using the CommandLine library.
 * On a parse failure it shows an error dialog and can copy the details to the clipboard. With no
 * arguments, properties keep their defaults.
 */
using System.Text;
using CommandLine;
using CommandLine.Text;
using System;
using System.IO;
using System.Windows.Forms;

namespace WELLANO.Shared
{
	public class CommandLineOptions
	{
		#region Using CommandLine

		[ParserState]
		public IParserState LastParserState { get; set; }

		[HelpOption]
		public string GetUsage()
		{
			var help = new HelpText
			{
				AdditionalNewLineAfterOption = false,
				AddDashesToOption = true,
				MaximumDisplayWidth = 120 // assume 120 characters in the console/dialog
			};

			help.AddPreOptionsLine("Command-line options:");
			help.AddOptions(this);

			return help;
		}

		#endregion

		public CommandLineOptions()
			: this(GetCommandLineArgs())
		{
		}

		/// <summary>
		/// The first element is the executable path, so it is dropped; a null result means no
		/// options were passed.
		/// </summary>
		protected static string[] GetCommandLineArgs()
		{
			var clargs = Environment.GetCommandLineArgs();
			if (clargs == null || clargs.Length < 2)
				return null;

			var args = new string[clargs.Length - 1];
			Array.Copy(clargs, 1, args, 0, args.Length);

			return args;
		}

		public CommandLineOptions(string[] args)
		{
			if (args == null)
				return;

			using (var helpWriter = new StringWriter())
			{
				// Filter the dashes '-' out of the commands and get the requested
				// arguments
				var parser = new Parser(with =>
				{
					with.HelpWriter = helpWriter;
					with.CaseSensitive = false;
					with.MutuallyExclusive = true;
				});
				// On success, the parsed values are already written into this instance's
				// properties, so nothing else is needed.
				if (parser.ParseArguments(args, this))
					return;

				var message = new StringBuilder();
				message.Append("The following command-line options were specified:\r\n\r\n");
				foreach (var cmd in args)
				{
					message.Append(cmd);
					message.Append("\r\n");
				}
				message.Append("\r\n");

				// Parser errors are filled in through the LastParserState property, which is
				// marked ParserState; otherwise a generic message is used.
				if (LastParserState != null && LastParserState.Errors != null && LastParserState.Errors.Count > 0)
				{
					var errors = new HelpText();
					message.Append("The following error occured:\r\n\r\n");
					message.Append(errors.RenderParsingErrorsText(this, 2));
					message.Append("\r\n");
				}
				else
					message.Append("One or more of these options were not recognized.\r\n");

				// The dialog shows only the argument list and the errors; the help text captured
				// by helpWriter is added only to the clipboard copy.
				if (MessageBox.Show(message + "\r\nCopy to the clipboard?", String.Empty, MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
				{
					message.AppendLine(helpWriter.ToString());
					Clipboard.SetText(message.ToString());
				}
			}
		}
	}
}
