// Stand-in for the LZMA SDK's range decoder (SevenZip.Compression.RangeCoder.Decoder) that
// src/SevenZip/Compression/RangeCoder/BitTreeDecoder.cs calls: holds the range and code read from a stream.
using System.IO;

namespace SevenZip.Compression.RangeCoder
{
	class Decoder
	{
		public const uint TopValue = 1u << 24;
		public uint Range;
		public uint Code;
		Stream stream;

		/// <summary>The stream starts with five bytes that fill the code; the range starts full.</summary>
		public void Init(Stream s)
		{
			stream = s;
			Code = 0;
			Range = 0xFFFFFFFF;
			for (int i = 0; i < 5; i++)
				Code = (Code << 8) | (byte)stream.ReadByte();
		}

		/// <summary>Shifts in a byte whenever the range has fallen below 2^24.</summary>
		public void Normalize()
		{
			while (Range < TopValue)
			{
				Code = (Code << 8) | (byte)stream.ReadByte();
				Range <<= 8;
			}
		}
	}
}
