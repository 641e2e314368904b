// Stand-in for the LZMA plug-in's LZMAtools: compresses and decompresses byte arrays with SharpCompress's LZMA
// stream. The output is the classic .lzma layout: 5 property bytes, the plain size (8 bytes, little-endian),
// then the compressed data.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

public static class LZMAtools
{
	public static byte[] CompressByteArrayToLZMAByteArray(byte[] inputBytes)
	{
		var data = new MemoryStream();
		byte[] properties;
		using (var lzma = new LzmaStream(new LzmaEncoderProperties(), false, data))
		{
			lzma.Write(inputBytes, 0, inputBytes.Length);
			properties = lzma.Properties;
		}
		var output = new MemoryStream();
		output.Write(properties, 0, properties.Length);
		output.Write(BitConverter.GetBytes((long)inputBytes.Length), 0, 8);
		byte[] compressed = data.ToArray();
		output.Write(compressed, 0, compressed.Length);
		return output.ToArray();
	}

	public static byte[] DecompressLZMAByteArrayToByteArray(byte[] inputBytes)
	{
		var properties = new byte[5];
		Array.Copy(inputBytes, properties, 5);
		long size = BitConverter.ToInt64(inputBytes, 5);
		var output = new byte[size];
		var input = new MemoryStream(inputBytes, 13, inputBytes.Length - 13);
		using (var lzma = new LzmaStream(properties, input, input.Length, size))
		{
			int read = 0, n;
			while (read < size && (n = lzma.Read(output, read, (int)size - read)) > 0)
				read += n;
		}
		return output;
	}
}
