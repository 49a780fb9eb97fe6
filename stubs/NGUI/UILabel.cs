// Stand-in for NGUI's UILabel: keeps its text and the style values set on it. Nothing is drawn.
using UnityEngine;

public class UILabel : UIWidget
{
  public enum Crispness { OnDesktop }
  public enum Effect { None }

  [SerializeField] string mText = "";

  public int fontSize = 16;
  public Crispness keepCrispWhenShrunk = Crispness.OnDesktop;
  public int spacingX;
  public int spacingY;
  public bool supportEncoding = true;
  public bool applyGradient;
  public Effect effectStyle = Effect.None;
  public Color gradientTop = Color.white;
  public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
  public Color effectColor = Color.black;
  public Vector2 effectDistance = Vector2.one;
  /// <summary>The font, bitmap or dynamic.</summary>
  public Object ambigiousFont;

  public string text
  {
    get { return mText; }
    set { if (mText != value) { mText = value; MarkAsChanged(); } }
  }
}
