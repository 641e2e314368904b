// Part of the CodeStage Anti-Cheat Toolkit stand-in: lets Newtonsoft.Json write the obscured types as their
// plain values and read them back from plain values.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public class ObscuredJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type t)
		{
			return t == typeof(ObscuredInt) || t == typeof(ObscuredFloat) || t == typeof(ObscuredDouble)
				|| t == typeof(ObscuredBool) || t == typeof(ObscuredString);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value is ObscuredInt i) writer.WriteValue((int)i);
			else if (value is ObscuredFloat f) writer.WriteValue((float)f);
			else if (value is ObscuredDouble d) writer.WriteValue((double)d);
			else if (value is ObscuredBool b) writer.WriteValue((bool)b);
			else writer.WriteValue((string)(ObscuredString)value);
		}

		public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
		{
			object v = reader.Value;
			var c = CultureInfo.InvariantCulture;
			if (t == typeof(ObscuredString)) return v == null ? null : (ObscuredString)Convert.ToString(v, c);
			if (v == null) return Activator.CreateInstance(t);
			if (t == typeof(ObscuredInt)) return (ObscuredInt)Convert.ToInt32(v, c);
			if (t == typeof(ObscuredFloat)) return (ObscuredFloat)Convert.ToSingle(v, c);
			if (t == typeof(ObscuredDouble)) return (ObscuredDouble)Convert.ToDouble(v, c);
			return (ObscuredBool)Convert.ToBoolean(v, c);
		}
	}
}
