// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredDouble: a double whose bits are kept XOR-ed with a random
// key in memory, converting to and from double, ordered by its value, written to JSON as the plain number.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[JsonConverter(typeof(ObscuredJsonConverter))]
	public struct ObscuredDouble : IComparable, IComparable<ObscuredDouble>
	{
		long key;
		long hidden;

		ObscuredDouble(double value)
		{
			key = System.Random.Shared.NextInt64();
			hidden = BitConverter.DoubleToInt64Bits(value) ^ key;
		}

		public static implicit operator ObscuredDouble(double value) { return new ObscuredDouble(value); }
		public static implicit operator double(ObscuredDouble o) { return BitConverter.Int64BitsToDouble(o.hidden ^ o.key); }

		public int CompareTo(ObscuredDouble other) { return ((double)this).CompareTo((double)other); }
		public int CompareTo(object obj) { return CompareTo((ObscuredDouble)obj); }

		public override bool Equals(object obj) { return obj is ObscuredDouble o && ((double)o).Equals((double)this); }
		public override int GetHashCode() { return ((double)this).GetHashCode(); }
		public override string ToString() { return ((double)this).ToString(); }
	}
}
