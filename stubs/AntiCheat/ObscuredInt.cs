// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredInt: an int kept XOR-ed with a random key in memory,
// converting to and from int, ordered by its value, written to JSON as the plain number.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[JsonConverter(typeof(ObscuredJsonConverter))]
	public struct ObscuredInt : IComparable, IComparable<ObscuredInt>
	{
		int key;
		int hidden;

		ObscuredInt(int value)
		{
			key = System.Random.Shared.Next();
			hidden = value ^ key;
		}

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt o) { return o.hidden ^ o.key; }

		public static ObscuredInt operator ++(ObscuredInt o) { return (int)o + 1; }
		public static ObscuredInt operator --(ObscuredInt o) { return (int)o - 1; }

		public int CompareTo(ObscuredInt other) { return ((int)this).CompareTo((int)other); }
		public int CompareTo(object obj) { return CompareTo((ObscuredInt)obj); }

		public override bool Equals(object obj) { return obj is ObscuredInt o && (int)o == (int)this; }
		public override int GetHashCode() { return ((int)this).GetHashCode(); }
		public override string ToString() { return ((int)this).ToString(); }
		public string ToString(string format) { return ((int)this).ToString(format); }
	}
}
