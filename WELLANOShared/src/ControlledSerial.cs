/*
 * A serial port that keeps its own reference to the base stream opened by Open and suppresses that
 * stream's finalizer. On dispose, it closes that stream and re-enables finalization before the
 * normal port disposal.
 */
using System;
using System.IO;
using System.IO.Ports;

namespace WELLANO.Shared
{
	public class ControlledSerial : SerialPort
	{
		#region Members

		private Stream _baseStream;

		#endregion

		public new void Open()
		{
			base.Open();

			_baseStream = BaseStream;
			GC.SuppressFinalize(BaseStream);
		}

		public new void Dispose()
		{
			Dispose(true);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (Container != null)
				{
					Container.Dispose();
				}
			}

			// If Open never ran, _baseStream is null; the resulting exception, like any close
			// failure, is swallowed so that base disposal still runs.
			try
			{
				// This might fail if the port was opened more than once...
				if (_baseStream.CanRead)
				{
					_baseStream.Close();
					GC.ReRegisterForFinalize(_baseStream);
				}
			}
			catch { }

			base.Dispose(disposing);
		}
	}
}
