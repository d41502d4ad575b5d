namespace WELLANO.Shared
{
	public enum InitialCrcValue { Zeros }

	/// <summary>
	/// Table-driven 16-bit CRC with polynomial 0x1021, shifting the most significant bit first.
	/// </summary>
	public class CRC
	{
		private const ushort _poly = 0x1021;

		private ushort[] _table = new ushort[byte.MaxValue + 1];

		private ushort _initialValue = 0;

		public ushort ComputeChecksum(byte[] bytes, int start, int length)
		{
			ushort base1 = _initialValue;
			for (int i = start; i < start + length; ++i)
				base1 = (ushort)((base1 << 8) ^ _table[(base1 >> 8) ^ (0xff & bytes[i])]);
			return base1;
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
			for (int index1 = 0; index1 < this._table.Length; ++index1)
			{
				ushort num1 = 0;
				ushort num2 = (ushort)(index1 << 8);
				for (int index2 = 0; index2 < 8; ++index2)
				{
					// 32768 tests bit 15 of the CRC XORed with the data bits still to be
					// processed.
					if ((((int)num1 ^ (int)num2) & 32768) != 0)
						num1 = (ushort)((int)num1 << 1 ^ 4129);
					else
						num1 <<= 1;
					num2 <<= 1;
				}
				this._table[index1] = num1;
			}
		}
	}
}
