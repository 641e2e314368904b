// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredBool: a bool kept XOR-ed with a random key in memory,
// converting to and from bool, written to JSON as the plain value.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[JsonConverter(typeof(ObscuredJsonConverter))]
	public struct ObscuredBool
	{
		int key;
		int hidden;

		ObscuredBool(bool value)
		{
			key = System.Random.Shared.Next();
			hidden = (value ? 1 : 0) ^ key;
		}

		public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
		public static implicit operator bool(ObscuredBool o) { return (o.hidden ^ o.key) != 0; }

		public override bool Equals(object obj) { return obj is ObscuredBool o && (bool)o == (bool)this; }
		public override int GetHashCode() { return ((bool)this).GetHashCode(); }
		public override string ToString() { return ((bool)this).ToString(); }
	}
}
