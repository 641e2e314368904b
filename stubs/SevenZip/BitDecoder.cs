// Stand-in for the LZMA SDK's adaptive bit model (SevenZip.Compression.RangeCoder.BitDecoder) that
// src/SevenZip/Compression/RangeCoder/BitTreeDecoder.cs calls: Init and Decode one bit from a Decoder.
namespace SevenZip.Compression.RangeCoder
{
	struct BitDecoder
	{
		const int ModelBits = 11;
		const uint ModelTotal = 1u << ModelBits;
		const int MoveBits = 5;

		/// <summary>Probability of a 0 bit, out of ModelTotal.</summary>
		uint prob;

		public void Init()
		{
			prob = ModelTotal >> 1;
		}

		/// <summary>Splits the range by the probability, picks the side the code falls in, and moves the
		/// probability toward the bit seen.</summary>
		public uint Decode(Decoder d)
		{
			uint bound = (d.Range >> ModelBits) * prob;
			uint bit;
			if (d.Code < bound)
			{
				d.Range = bound;
				prob += (ModelTotal - prob) >> MoveBits;
				bit = 0;
			}
			else
			{
				d.Range -= bound;
				d.Code -= bound;
				prob -= prob >> MoveBits;
				bit = 1;
			}
			d.Normalize();
			return bit;
		}
	}
}
