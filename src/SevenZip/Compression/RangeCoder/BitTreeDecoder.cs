/*
 * Decodes fixed-width symbols from a range decoder by walking a binary tree of adaptive bit
 * models, where the children of node m are 2m and 2m+1; Decode reads bits from high to low, and
 * ReverseDecode from low to high.
 */
namespace SevenZip.Compression.RangeCoder
{
  using System;

  struct BitTreeDecoder
  {
    BitDecoder[] Models;
    int NumBitLevels;
    public BitTreeDecoder(int numBitLevels)
    {
      NumBitLevels = numBitLevels;
      // Tree nodes are indexed from 1 up to 2^NumBitLevels - 1, so slot 0 is never used.
      Models = new BitDecoder[1 << numBitLevels];
    }
    public void Init()
    {
      for (uint i = 1; i < (1 << NumBitLevels); i++)
        Models[i].Init();
    }
    public uint Decode(Decoder rangeDecoder)
    {
      uint m = 1;
      for (int bitIndex = NumBitLevels; bitIndex > 0; bitIndex--)
        m = (m << 1) + Models[m].Decode(rangeDecoder);
      // Strips the leading 1 bit: with 3 levels and bits 1,0,1, m goes 1, 3, 6, 13, and 13 - 8
      // gives 5.
      return m - ((uint)1 << NumBitLevels);
    }
    public uint ReverseDecode(Decoder rangeDecoder)
    {
      uint m = 1;
      uint symbol = 0;
      for (int bitIndex = 0; bitIndex < NumBitLevels; bitIndex++)
      {
        uint bit = Models[m].Decode(rangeDecoder);
        m <<= 1;
        m += bit;
        symbol |= (bit << bitIndex);
      }
      return symbol;
    }
    public static uint ReverseDecode(BitDecoder[] Models, UInt32 startIndex,
        Decoder rangeDecoder, int NumBitLevels)
    {
      uint m = 1;
      uint symbol = 0;
      for (int bitIndex = 0; bitIndex < NumBitLevels; bitIndex++)
      {
        uint bit = Models[startIndex + m].Decode(rangeDecoder);
        m <<= 1;
        m += bit;
        symbol |= (bit << bitIndex);
      }
      return symbol;
    }
  }
}
