// Stand-in for AssetBundleTool, the app's native plugin that unpacks LZMA-compressed asset bundles.
// Reads an LZMA-alone file (5 property bytes, 8-byte little-endian unpacked size, then the data)
// and hands the decoding on to SharpCompress.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

public static class AssetBundleTool
{
  /// <summary>Unpacks inPath into outPath. 0 on success, 1 on a read or data error (no file is left then).</summary>
  public static int Decompress_7zLZMA_CPP(string inPath, string outPath)
  {
    try
    {
      using (FileStream input = new PackedFile(inPath))
      {
        byte[] header = new byte[13];
        if (input.Read(header, 0, 13) != 13)
          return 1;
        byte[] props = new byte[5];
        Array.Copy(header, props, 5);
        long outSize = BitConverter.ToInt64(header, 5); // -1: unknown, the data ends with an end marker
        using (var lzma = new LzmaStream(props, input, input.Length - 13, outSize))
        using (FileStream output = File.Create(outPath))
          lzma.CopyTo(output);
      }
      return 0;
    }
    catch (Exception)
    {
      if (File.Exists(outPath))
        File.Delete(outPath);
      return 1;
    }
  }

  /// <summary>The packed file: reading past its end is a data error, as in the native decoder, not a run of 0xFF bytes.</summary>
  class PackedFile : FileStream
  {
    public PackedFile(string path) : base(path, FileMode.Open, FileAccess.Read) { }

    public override int ReadByte()
    {
      int b = base.ReadByte();
      if (b < 0)
        throw new EndOfStreamException();
      return b;
    }
  }
}
