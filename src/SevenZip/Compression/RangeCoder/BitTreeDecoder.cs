/*
 * Decodes fixed-width symbols bit by bit from a range decoder, walking a binary tree of adaptive
 * bit models indexed from 1. Decode yields the most significant bit first, while both
 * ReverseDecode forms put the first bit in the least significant position. Init resets the models
 * that decoding reads.
 */
using System;

namespace SevenZip.Compression.RangeCoder
{
   struct BitTreeDecoder
   {
      BitDecoder[] Models;
      int NumBitLevels;

      public BitTreeDecoder(int numBitLevels)
      {
         NumBitLevels = numBitLevels;
         // Sized 2^levels, but nodes use indexes 1 to 2^levels - 1, so slot 0 is never read.
         Models = new BitDecoder[1 << numBitLevels];
      }

      public void Init()
      {
         for(UInt32 i = 1; i < (1 << NumBitLevels); i++)
            Models[i].Init();
      }
   
      public UInt32 Decode(Decoder rangeDecoder)
      {
         UInt32 m = 1;
         // Each decoded bit picks a child, so node m moves to 2m or 2m + 1.
         for (int bitIndex = NumBitLevels; bitIndex > 0; bitIndex--)
            m = (m << 1) + Models[m].Decode(rangeDecoder);
         // m ends with a leading 1 at bit NumBitLevels, and subtracting removes it; for 3 levels,
         // bits 1, 0, 1 give m = 13, then 5.
         return m - ((UInt32)1 << NumBitLevels);
      }
   
      public UInt32 ReverseDecode(Decoder rangeDecoder)
      {
         UInt32 m = 1;
         UInt32 symbol = 0;
         for(int bitIndex = 0; bitIndex < NumBitLevels; bitIndex++)
         {
            UInt32 bit = Models[m].Decode(rangeDecoder);
            m <<= 1;
            m += bit;
            // Bit i lands at position i, so the first decoded bit is least significant.
            symbol |= (bit << bitIndex);
         }
         return symbol;
      }

      /// <summary>
      /// Same reverse walk over a shared model array, with every node index offset by startIndex.
      /// </summary>
      public static UInt32 ReverseDecode(BitDecoder[] Models, UInt32 startIndex,
         Decoder rangeDecoder, int NumBitLevels)
      {
         UInt32 m = 1;
         UInt32 symbol = 0;
         for(int bitIndex = 0; bitIndex < NumBitLevels; bitIndex++)
         {
            UInt32 bit = Models[startIndex + m].Decode(rangeDecoder);
            m <<= 1;
            m += bit;
            symbol |= (bit << bitIndex);
         }
         return symbol;
      }
   }
}
