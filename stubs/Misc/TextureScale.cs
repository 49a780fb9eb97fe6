// Stand-in for TextureScale, the community Unity script that resizes a Texture2D in place on the CPU.
using UnityEngine;

public static class TextureScale
{
  /// <summary>Resizes tex to newWidth x newHeight, each new pixel mixed from the four nearest old ones.</summary>
  public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
  {
    int w = tex.width, h = tex.height;
    Color[] src = tex.GetPixels();
    Color[] dst = new Color[newWidth * newHeight];
    // Corners map to corners: new pixel x sits at old x * (w - 1) / (newWidth - 1).
    float sx = newWidth > 1 ? (float)(w - 1) / (newWidth - 1) : 0f;
    float sy = newHeight > 1 ? (float)(h - 1) / (newHeight - 1) : 0f;
    for (int y = 0; y < newHeight; y++)
    {
      float fy = y * sy;
      int y0 = (int)fy, y1 = Mathf.Min(y0 + 1, h - 1);
      for (int x = 0; x < newWidth; x++)
      {
        float fx = x * sx;
        int x0 = (int)fx, x1 = Mathf.Min(x0 + 1, w - 1);
        Color bottom = Color.Lerp(src[y0 * w + x0], src[y0 * w + x1], fx - x0);
        Color top = Color.Lerp(src[y1 * w + x0], src[y1 * w + x1], fx - x0);
        dst[y * newWidth + x] = Color.Lerp(bottom, top, fy - y0);
      }
    }
    tex.Resize(newWidth, newHeight);
    tex.SetPixels(dst);
    tex.Apply();
  }
}
