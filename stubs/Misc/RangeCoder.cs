// Stand-in for the range decoder half of the LZMA SDK (SevenZip.Compression.RangeCoder), the part that
// src/SevenZip/Compression/RangeCoder/BitTreeDecoder.cs calls: an adaptive binary range decoder.
using System.IO;

namespace SevenZip.Compression.RangeCoder
{
  /// <summary>Reads the coded byte stream: a 32-bit window (Code) inside the current interval (Range). Nothing in
  /// src opens one on a stream (BitTreeDecoder, its only user, has no caller), so it holds no Init.</summary>
  public class Decoder
  {
    const uint kTopValue = 1u << 24;
    internal uint Range;
    internal uint Code;
    Stream Stream;

    /// <summary>Shifts in one more byte while the interval is narrower than 2^24.</summary>
    internal void Normalize()
    {
      while (Range < kTopValue)
      {
        Code = (Code << 8) | (byte)Stream.ReadByte();
        Range <<= 8;
      }
    }
  }

  /// <summary>One adaptive bit: Prob is the chance of a 0, out of 2^11, moved 1/32 towards each decoded bit.</summary>
  public struct BitDecoder
  {
    const int kNumBitModelTotalBits = 11;
    const uint kBitModelTotal = 1u << kNumBitModelTotalBits;
    const int kNumMoveBits = 5;
    uint Prob;

    public void Init() { Prob = kBitModelTotal >> 1; }

    public uint Decode(Decoder rangeDecoder)
    {
      uint bound = (rangeDecoder.Range >> kNumBitModelTotalBits) * Prob;
      uint bit;
      if (rangeDecoder.Code < bound)
      {
        rangeDecoder.Range = bound;
        Prob += (kBitModelTotal - Prob) >> kNumMoveBits;
        bit = 0;
      }
      else
      {
        rangeDecoder.Range -= bound;
        rangeDecoder.Code -= bound;
        Prob -= Prob >> kNumMoveBits;
        bit = 1;
      }
      rangeDecoder.Normalize();
      return bit;
    }
  }
}
