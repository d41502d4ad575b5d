/*
 * Shows exceptions to the user in an error dialog and can copy the full debug text to the
 * clipboard. It also starts an updater program, if one is found, next to the executable.
 */
using System.IO;
using System.Windows.Forms;
using System;
using System.Text;

namespace WELLANO.Shared
{
	public class Utilities
	{
		public static void ShowException(Exception exception, string header = null)
		{
			// The dialog message is capped at 500 characters, while the clipboard copy gets the
			// full ToString output of the exception and its immediate inner exception.
			var message = String.Format("{0}\r\r{1}\r\r{2}\r\rCopy debug information to the clipboard?",
				header == null ? "The following exception occured:" : header,
				exception.GetType().ToString(),
				exception.Message.Substring(0, Math.Min(exception.Message.Length, 500)));

			if (MessageBox.Show(message, String.Empty, MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
			{
				var builder = new StringBuilder();
				builder.Append(exception.ToString());

				if (exception.InnerException != null)
				{
					builder.Append("\r\n\r\nInner exception:\r\n\r\n");
					builder.Append(exception.InnerException.ToString());
				}

				Clipboard.SetText(builder.ToString());
			}
		}

		public static void CheckUpdate()
		{
			// The updater is started with the -autocheck argument only when Update.exe exists
			// beside the running executable, and any failure to start it is ignored.
			var update = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Update.exe");
			if (File.Exists(update))
			{
				try
				{
					System.Diagnostics.Process.Start(update, "-autocheck");
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
