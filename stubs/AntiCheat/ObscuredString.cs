// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredString: a string kept XOR-ed with a random key in memory,
// converting to and from string, written to JSON as the plain text. GetEncrypted gives the text encrypted with
// a fixed key, as ASCII (Base64), and SetEncrypted takes that form back, also in a later run.
using System;
using System.Text;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[JsonConverter(typeof(ObscuredJsonConverter))]
	public sealed class ObscuredString
	{
		static readonly byte[] cryptoKey = Encoding.ASCII.GetBytes("ObscuredStringKey");

		char key;
		char[] hidden;

		ObscuredString(string value)
		{
			Set(value);
		}

		void Set(string value)
		{
			key = (char)System.Random.Shared.Next(1, char.MaxValue);
			hidden = value.ToCharArray();
			for (int i = 0; i < hidden.Length; i++)
				hidden[i] ^= key;
		}

		string Plain()
		{
			var chars = new char[hidden.Length];
			for (int i = 0; i < chars.Length; i++)
				chars[i] = (char)(hidden[i] ^ key);
			return new string(chars);
		}

		static byte[] Xor(byte[] bytes)
		{
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] ^= cryptoKey[i % cryptoKey.Length];
			return bytes;
		}

		public string GetEncrypted()
		{
			return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(Plain())));
		}

		public void SetEncrypted(string encrypted)
		{
			Set(Encoding.UTF8.GetString(Xor(Convert.FromBase64String(encrypted))));
		}

		public static implicit operator ObscuredString(string value) { return value == null ? null : new ObscuredString(value); }
		public static implicit operator string(ObscuredString o) { return o is null ? null : o.Plain(); }

		public static bool operator ==(ObscuredString a, ObscuredString b) { return (string)a == (string)b; }
		public static bool operator !=(ObscuredString a, ObscuredString b) { return (string)a != (string)b; }

		public override bool Equals(object obj) { return obj is ObscuredString o && o.Plain() == Plain(); }
		public override int GetHashCode() { return Plain().GetHashCode(); }
		public override string ToString() { return Plain(); }
	}
}
