// Stand-in for NGUI's UISprite: keeps the name of the atlas sprite it shows. There is no atlas, so
// MakePixelPerfect only snaps the position.
using UnityEngine;

public class UISprite : UIWidget
{
  [SerializeField] string mSpriteName;

  public string spriteName
  {
    get { return mSpriteName; }
    set { if (mSpriteName != value) { mSpriteName = value; MarkAsChanged(); } }
  }
}
