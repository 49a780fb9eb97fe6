// Stand-in for NGUI's UILocalize: puts the Localization text of its key on the UILabel (or the sprite
// name of the UISprite) of its object, at Start, at each later enable and when Localize is called.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
  /// <summary>Localization key; if empty, the label's own text is taken as the key.</summary>
  public string key;

  bool mStarted;

  void OnEnable()
  {
    if (mStarted)
      Localize();
  }

  void Start()
  {
    mStarted = true;
    Localize();
  }

  public void Localize()
  {
    UIWidget w = GetComponent<UIWidget>();
    UILabel lbl = w as UILabel;
    UISprite sp = w as UISprite;
    if (string.IsNullOrEmpty(key) && lbl != null)
      key = lbl.text;
    string val = string.IsNullOrEmpty(key) ? "" : Localization.instance.Get(key);
    if (lbl != null)
      lbl.text = val;
    else if (sp != null)
    {
      sp.spriteName = val;
      sp.MakePixelPerfect();
    }
  }
}
