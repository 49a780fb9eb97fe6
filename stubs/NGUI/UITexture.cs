// Stand-in for NGUI's UITexture: a widget showing a texture (or the uvRect part of it). Nothing is drawn.
using UnityEngine;

public class UITexture : UIWidget
{
  [SerializeField] Texture mTexture;
  [SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

  public Texture mainTexture
  {
    get { return mTexture; }
    set { if (mTexture != value) { mTexture = value; MarkAsChanged(); } }
  }

  /// <summary>Part of the texture shown, in 0..1 texture coordinates.</summary>
  public Rect uvRect
  {
    get { return mRect; }
    set { mRect = value; MarkAsChanged(); }
  }

  /// <summary>Sizes the widget to the shown part of the texture (rounded up to even pixels).</summary>
  public override void MakePixelPerfect()
  {
    base.MakePixelPerfect();
    Texture tex = mainTexture;
    if (tex == null)
      return;
    int w = Mathf.RoundToInt(tex.width * mRect.width), h = Mathf.RoundToInt(tex.height * mRect.height);
    if ((w & 1) == 1) ++w;
    if ((h & 1) == 1) ++h;
    width = w;
    height = h;
  }
}
