// Stand-in for UnityEngine.Texture and Texture2D: real pixels (RGBA bytes, rows bottom-up as in the engine);
// PNG/JPEG decoding by StbImageSharp, PNG encoding by StbImageWriteSharp. Nothing is uploaded to a GPU.
using System;
using System.IO;

namespace UnityEngine
{
  public abstract class Texture : Object
  {
    public abstract int width { get; }
    public abstract int height { get; }
    public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    public TextureWrapMode wrapMode { get; set; }
    /// <summary>No graphics device: the id only tells textures apart.</summary>
    public int GetNativeTextureID() { return GetInstanceID(); }
  }

  public class Texture2D : Texture
  {
    int w, h;
    byte[] data;
    public TextureFormat format { get; private set; }

    public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
    public Texture2D(int width, int height, TextureFormat format, bool mipmap)
    {
      this.format = format;
      Allocate(width, height);
    }

    void Allocate(int width, int height)
    {
      w = Math.Max(width, 0); h = Math.Max(height, 0);
      data = new byte[w * h * 4];
      if (!HasAlpha) for (int i = 3; i < data.Length; i += 4) data[i] = 255;
    }
    bool HasAlpha { get { return format != TextureFormat.RGB24 && format != TextureFormat.RGB565; } }

    public override int width { get { return w; } }
    public override int height { get { return h; } }

    #region Pixels
    public void SetPixel(int x, int y, Color color)
    {
      if (x < 0 || y < 0 || x >= w || y >= h) return;
      Color32 c = color;
      int i = (y * w + x) * 4;
      data[i] = c.r; data[i + 1] = c.g; data[i + 2] = c.b; data[i + 3] = HasAlpha ? c.a : (byte)255;
    }
    /// <summary>All pixels, row by row from the bottom.</summary>
    public Color[] GetPixels()
    {
      var colors = new Color[w * h];
      for (int p = 0, i = 0; p < colors.Length; p++, i += 4) colors[p] = new Color32(data[i], data[i + 1], data[i + 2], data[i + 3]);
      return colors;
    }
    public void SetPixels(Color[] colors)
    {
      if (colors.Length != w * h) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data in the texture");
      for (int p = 0; p < colors.Length; p++) SetPixel(p % w, p / w, colors[p]);
    }
    /// <summary>No screen is rendered: the rectangle read is the cleared (black) frame.</summary>
    public void ReadPixels(Rect source, int destX, int destY)
    {
      for (int y = 0; y < (int)source.height; y++)
        for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.black);
    }
    /// <summary>New size; the content is undefined afterwards, as in the engine (here: cleared).</summary>
    public bool Resize(int width, int height) { Allocate(width, height); return true; }
    public void Apply() { }
    #endregion

    #region Encoding
    /// <summary>Loads a PNG or JPEG, replacing size and pixels. False (and the content unchanged) when the data is no image.</summary>
    public bool LoadImage(byte[] bytes)
    {
      StbImageSharp.ImageResult image;
      try { image = StbImageSharp.ImageResult.FromMemory(bytes, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
      catch (Exception) { return false; }
      if (image == null) return false;
      format = image.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha || image.SourceComp == StbImageSharp.ColorComponents.GreyAlpha
        ? TextureFormat.ARGB32 : TextureFormat.RGB24;
      w = image.Width; h = image.Height;
      data = Flip(image.Data, w, h);
      return true;
    }

    static byte[] Flip(byte[] rows, int w, int h)
    {
      var flipped = new byte[rows.Length];
      int stride = w * 4;
      for (int y = 0; y < h; y++) Buffer.BlockCopy(rows, y * stride, flipped, (h - 1 - y) * stride, stride);
      return flipped;
    }

    public byte[] EncodeToPNG()
    {
      using (var stream = new MemoryStream())
      {
        new StbImageWriteSharp.ImageWriter().WritePng(Flip(data, w, h), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
        return stream.ToArray();
      }
    }
    #endregion
  }
}
