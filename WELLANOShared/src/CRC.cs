/*
 * A table-driven 16-bit CRC over byte ranges with polynomial 0x1021, processed most significant
 * bit first, starting from a zero register. The constructor fills the 256-entry table once, and
 * each checksum call then does one lookup per byte.
 */
namespace WELLANO.Shared
{
	public enum InitialCrcValue { Zeros }

	public class CRC
	{
		private const ushort _poly = 0x1021;

		private ushort[] _table = new ushort[byte.MaxValue + 1];

		private ushort _initialValue = 0;

		public ushort ComputeChecksum(byte[] bytes, int start, int length)
		{
			ushort crc = _initialValue;
			for (int i = start; i < start + length; ++i)
				crc = (ushort)((crc << 8) ^ _table[(crc >> 8) ^ (0xff & bytes[i])]);
			return crc;
		}

		public ushort ComputeChecksum(byte[] bytes)
		{
			return ComputeChecksum(bytes, 0, bytes.Length);
		}

		public CRC()
			: this(InitialCrcValue.Zeros)
		{
		}

		public CRC(InitialCrcValue initialValue)
		{
			this._initialValue = (ushort)initialValue;
			for (int index = 0; index < this._table.Length; ++index)
			{
				ushort crc = 0;
				ushort data = (ushort)(index << 8);
				for (int bit = 0; bit < 8; ++bit)
				{
					// 32768 is bit 15, so the polynomial is applied whenever the bit about to be
					// shifted out is set.
					if (((crc ^ data) & 32768) != 0)
						crc = (ushort)(crc << 1 ^ _poly);
					else
						crc <<= 1;
					data <<= 1;
				}
				this._table[index] = crc;
			}
		}
	}
}
