// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredFloat: a float whose bits are kept XOR-ed with a random
// key in memory, converting to and from float, written to JSON as the plain number.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[JsonConverter(typeof(ObscuredJsonConverter))]
	public struct ObscuredFloat
	{
		int key;
		int hidden;

		ObscuredFloat(float value)
		{
			key = System.Random.Shared.Next();
			hidden = BitConverter.SingleToInt32Bits(value) ^ key;
		}

		public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
		public static implicit operator float(ObscuredFloat o) { return BitConverter.Int32BitsToSingle(o.hidden ^ o.key); }

		public override bool Equals(object obj) { return obj is ObscuredFloat o && ((float)o).Equals((float)this); }
		public override int GetHashCode() { return ((float)this).GetHashCode(); }
		public override string ToString() { return ((float)this).ToString(); }
	}
}
