/*
 * Builds the standard menu from data. StandardMenuGenerator holds groups keyed by index, and each
 * group is a header plus buttons keyed by index. Instantiate asks the branch to spawn one header
 * per group and one button per element, under names that encode the indices, such as "2 Header"
 * and "2:3 Button". When a spawned Header or Button enables, its parent's name is parsed back into
 * indices and the matching data sets its text, icon and link and builds its intro and outro clips.
 * Layout position and delay are static and run on across these callbacks, so elements stack in the
 * order they enable.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Utilities;
using UI.AppMenu.WebView;
using DownloadSystem;
using UI.Cards;

#region Namespace
namespace UI
{
namespace AppMenu
{
namespace StandardMenu
{
#endregion // Namespace

/// <summary>
/// One menu button's data. The indices that name its branch are the ones used to find it again when
/// the spawned button asks to be set up.
/// </summary>
public class ElementData
{
	private const string buttonName = " Button";
	private const string buttonPath = "_StandardMenuElements/Element Button";
	private const float buttonIntroDelay = 0.1f;
	
	private string	 textKey	    = string.Empty;
	private string	 icon			= string.Empty;
	private string	 linkView		= string.Empty;
	private CardColumnType	 cardColumnType	= CardColumnType.Invalid;
	private string	 webViewURL     = string.Empty;
	private bool	 	 allowZoom		= false;
	private bool	 	 allowPan		= false;
	private bool	 	 externalWebView    = false;

	public override string ToString()
	{
		return string.Format("[ElementData: textKey={0}, icon={1}, linkView={2}, " +
			"cardColumnType={3}, webViewURL={4}, allowZoom={5}, allowPan={6}, " +
                             "externalWebView={7}]",
			textKey, icon, linkView, cardColumnType, 
			webViewURL, allowZoom, allowPan, externalWebView);
	}

	public static string GetBranchName(int parentIndex, int index)
	{
		return string.Format("{0}:{1}{2}", parentIndex, index, buttonName);
	}

	public static void GetIndex(Elements.Button button, out int parentIndex, out int elementIndex)
	{
		parentIndex = -1;
		elementIndex = -1;
		if (button.transform.parent == null)
		{
			return;
		}
		// Removes " Button" and splits on ':', so "2:3 Button" yields parentIndex 2 and
		// elementIndex 3. A parent name with fewer than two tokens leaves both at -1.
		string name = button.transform.parent.name.Replace(buttonName, string.Empty);
		string[] tokenized = name.Split(new[]{':'}, System.StringSplitOptions.RemoveEmptyEntries);
		if (tokenized.Length < 2)
		{
			return;
		}
		
		int.TryParse(tokenized[0], out parentIndex);
		int.TryParse(tokenized[1], out elementIndex);
	}
	
	public void Instantiate(ViewElementBranch branch, int parentIndex, int index, ref float totalDelay)
	{
		branch.SetBranchElements(GetBranchName(parentIndex, index), new[]{buttonPath});
		// Each button adds 0.1 seconds to the menu's total, which later sets the length of the
		// menu outro.
		totalDelay = totalDelay + buttonIntroDelay;
	}
	
	public void GetOutroEventTime(ref AnimationClip animationClip, ref AnimationEvent animEvent, 
		int groupIndex, int index)
	{
		// Adds a CloseBranch event for this button at the current time, then moves the shared time
		// on by 0.1 so the next call lands later.
		animEvent.stringParameter = GetBranchName(groupIndex, index);
		animationClip.AddEvent(animEvent);
		animEvent.time += buttonIntroDelay;
	}
	
	public void SetupButton(Elements.Button button, string iconResourcePath, ref float currentElementPosition, ref float currentDelay)
	{
		SetupText(button);
		SetupIcon(button, iconResourcePath);
		SetupLink(button);

		// Builds the intro and outro clips at the shared position and delay, moving both on for
		// the next element.
		ElementGroupData.GenerateAnimations(button, ref currentElementPosition, ref currentDelay, buttonIntroDelay);
	}

	private void SetupText(Elements.Button button)
	{
		UILocalize text = button.gameObject.GetComponentInChildren<UILocalize>(true);
		if (text)
		{
			text.key = textKey;
			text.Localize();
		}
		else
		{
			Log.Error("UI.AppMenu.StandardMenu.ElementData: SetupButton: Failed to locate the UILocalize component within the button.");
		}
	}

    private void SetupIcon(Elements.Button button, string iconResourcePath)
	{
		if (button.iconTexture != null)
        {
		    // An empty icon name hides the icon object. A name that loads no texture leaves the
		    // object shown and logs an error.
		    if (!string.IsNullOrEmpty(icon))
		    {
                Texture2D tex = Resources.Load<Texture2D>(string.Format("{0}/{1}", iconResourcePath, icon));
			    if (tex != null)
			    {
				    button.iconTexture.mainTexture = tex;
				
				    // Set layout to perfected pixels size
				    button.iconTexture.MakePixelPerfect();
			    }
			    else
			    {
				    Log.Error(string.Format("UI.AppMenu.StandardMenu.ElementData: SetupIcon: Failed to locate the texture within the resource folder {0} for the button {1}.", iconResourcePath, ToString()));
			    }
		    }
		    else
		    {
				button.iconTexture.gameObject.SetActive(false);
		    }
		}
		else
		{
			Log.Error(string.Format("UI.AppMenu.StandardMenu.ElementData: SetupIcon: Failed to locate the component type UITexture"));
		}
	}
	
	private void SetupLink(Elements.Button button)
	{
        if (!string.IsNullOrEmpty(linkView))
        {
			button.linkView = linkView;
        }
		// The column reaches the button only when it lies strictly between Invalid and
		// NUMBER_OF_CARD_COLUMNS and CardManager has it configured; otherwise the button keeps
		// Invalid.
		if (cardColumnType > CardColumnType.Invalid && cardColumnType < CardColumnType.NUMBER_OF_CARD_COLUMNS)
		{
			if (CardManager.HasCardColumn(cardColumnType))
			{
				button.cardColumnType = cardColumnType;
			}
			else
			{
				Log.Error(string.Format("UI.AppMenu.StandardMenu.ElementData: SetupButton: Button is set to open card column {0} and the CardManager does not have that column configured.", cardColumnType));
			}
		}
        if (!string.IsNullOrEmpty(webViewURL))
		{
			// Zoom, pan and external flags are copied only together with a URL, and the URL passes
			// through PathDeserializer first.
			button.webViewSettings.webViewURL = PathDeserializer.Deserialize(webViewURL);
			button.webViewSettings.allowZoom = allowZoom;
			button.webViewSettings.allowPan = allowPan;
			button.webViewSettings.externalWebView = externalWebView;
        }
	}
}

/// <summary>
/// A header and its buttons. GetDefault gives an empty key and an empty element table, while
/// default(ElementGroupData) has both null.
/// </summary>
public struct ElementGroupData
{
	public const string resourcePath = "_StandardMenuElements/";
	private const string headerPath = "_StandardMenuElements/Element Header";
	private const string headerName = " Header";
	private const float  headerIntroDelay = 0.15f;
	private const float  timeToBounceStart = 0.33f;
	private const float  bounceLength = 0.25f;
	
	/// <summary>
	/// 0.15 + 0.33 + 0.25 = 0.73 seconds. It is added once to the menu's total delay to size the
	/// menu outro.
	/// </summary>
	public static float headerAnimationLength
	{
		get
		{
			return headerIntroDelay + timeToBounceStart + bounceLength;
		}
	}
	
    private string textKey;
    private Dictionary<int, ElementData> elements; 
	
	public static ElementGroupData GetDefault()
	{
		return new ElementGroupData(){ textKey = string.Empty, elements = new Dictionary<int, ElementData>()};
	}
	
    public static string GetBranchName(int index)
    {
		return string.Format("{0}{1}", index, headerName);
    }
	
	/// <summary>
	/// Reads "3 Header" as 3. A missing parent, or a name that is not a number once " Header" is
	/// removed, gives -1.
	/// </summary>
	public static int GetIndex(Elements.Header header)
	{
		if (header.transform.parent == null)
		{
			return -1;
		}
		string name = header.transform.parent.name.Replace(headerName, string.Empty);
		int index = -1;
		if (int.TryParse(name, out index))
		{
			return index;
		}
		return -1;
	}
	
	/// <summary>
	/// Spawns the header before its buttons. The header adds 0.15 seconds and each button 0.1 to
	/// totalDelay, so a group with two buttons adds 0.35.
	/// </summary>
	public void Instantiate(ViewElementBranch branch, int index, ref float totalDelay)
	{
		branch.SetBranchElements(GetBranchName(index), new[]{headerPath});
		totalDelay = totalDelay + headerIntroDelay;
		foreach (var pair in elements)
		{
        	pair.Value.Instantiate(branch, index, pair.Key, ref totalDelay);
		}
	}
	
	public void GetOutroEventTime(ref AnimationClip animationClip, ref AnimationEvent animEvent, int index)
	{
        // Buttons are walked in reverse and the header comes last, so a group closes from the
        // bottom up. For group 2 with buttons 0 and 1 starting at time 0, "2:1 Button" fires at 0,
        // "2:0 Button" at 0.1 and "2 Header" at 0.2, leaving the time at 0.35.
        foreach (var pair in elements.Reverse())
		{
        	pair.Value.GetOutroEventTime(ref animationClip, ref animEvent, index, pair.Key);
		}
		
		animEvent.stringParameter = GetBranchName(index);
		animationClip.AddEvent(animEvent);
		animEvent.time += headerIntroDelay;
	}
	
	public void SetupHeader(Elements.Header header, ref float currentElementPosition, ref float currentDelay)
	{
		UILocalize text = header.gameObject.GetComponentInChildren<UILocalize>(true);
		if (text)
		{
			text.key = textKey;
			text.Localize();
		}
		else
		{
			Log.Error("UI.AppMenu.StandardMenu.ElementGroupData: SetupHeader: Failed to locate the UILocalize component within the header.");
		}
		
		GenerateAnimations(header, ref currentElementPosition, ref currentDelay, headerIntroDelay);
	}
	
	public void SetupButton(Elements.Button button, int elementIndex, string iconResourcePath, ref float currentElementPosition, ref float currentDelay)
	{
		// An element index absent from this group is ignored without logging.
		if (elements.ContainsKey(elementIndex))
		{
			elements[elementIndex].SetupButton(button, iconResourcePath, ref currentElementPosition, ref currentDelay);
		}
	}
	
	/// <summary>
	/// Needs an Animation on the element and descendants named "Menu Anchor" and "Element", each
	/// with a UIWidget. If any is missing it logs and returns before the shared position or delay
	/// changes, so the next element takes this one's slot.
	/// </summary>
	public static void GenerateAnimations(MonoBehaviour element, ref float currentElementPosition, ref float currentDelay, float introDelay)
	{	
		Animation elementAnim = element.GetComponent<Animation>();
		if (!elementAnim)
		{
			Log.Error("UI.AppMenu.StandardMenu.ElementGroupData: GenerateAnimation: Could not locate the Animation component.");
			return;
		}
		
		string anchorName = GetRelativePathToTransform(element.transform, "Menu Anchor");
		Transform anchorTransform = !string.IsNullOrEmpty(anchorName) ? element.transform.FindChild(anchorName) : null;
		var anchor = anchorTransform != null ? anchorTransform.GetComponent<UIWidget>() : null;
		if (!anchor)
		{
			Log.Error("UI.AppMenu.StandardMenu.ElementGroupData: GenerateAnimation: Could not locate The menu anchor within the header.");
			return;
		}
		
		string elementName = GetRelativePathToTransform(element.transform, "Element");
		if (string.IsNullOrEmpty(elementName))
		{
			Log.Error(string.Format("UI.AppMenu.StandardMenu.ElementGroupData: GenerateAnimation: Could not locate a child with the name \"{0}\" in the header.", "Element"));
			return;
		}
		
		Transform elementTransform = element.transform.FindChild(elementName);
		var elementWidget = elementTransform != null ? elementTransform.GetComponent<UIWidget>() : null;
		if (!elementWidget)
		{
			Log.Error("UI.AppMenu.StandardMenu.ElementGroupData: GenerateAnimation: Could not locate The element to animate within the header.");
			return;
		}
		

		// The intro uses the shared delay and then advances it. The outro gets this element's own
		// slot, read before its height is subtracted below.
		GenerateIntro(ref currentElementPosition, ref currentDelay, introDelay, elementAnim, anchor, elementName, elementWidget);
		
		GenerateOutro(elementAnim, anchor, elementName, currentElementPosition);
		
		// Stacks elements downward. Starting at -50, a header 80 high moves the next element to
		// -130.
		currentElementPosition = currentElementPosition - elementWidget.height;
	}
	
	private static void GenerateOutro(Animation animation, UIWidget menuAnchor, string path, float currentElementPosition)
	{
		List<Keyframe> animationKeyFrames = new List<Keyframe>();
		float animationTime = 0.0f;
		
		// Outro keys: the element's slot at time 0 with flat tangents, then minus the anchor
		// height at 0.33 seconds; the end key is smoothed.
		Keyframe keyFrame = new Keyframe(animationTime, currentElementPosition);
		keyFrame.inTangent = keyFrame.outTangent = 0.0f;
		animationKeyFrames.Add(keyFrame);
		
		animationTime += timeToBounceStart;
		keyFrame = new Keyframe(animationTime, -menuAnchor.height);
		animationKeyFrames.Add(keyFrame);
		
		AnimationCurve anim = new AnimationCurve(animationKeyFrames.ToArray());
		anim.SmoothTangents(1, 0.0f);
		
		AnimationClip clip = new AnimationClip();
		clip.name = "outro";
		// ClampForever holds the last key once the clip ends, so the element stays where the clip
		// left it.
		clip.wrapMode = WrapMode.ClampForever;
		// The curve drives localPosition.y of the child at path, relative to the object holding
		// the Animation.
		clip.SetCurve(path, typeof(Transform), "localPosition.y", anim);
		animation.AddClip(clip, "outro");
	}

	private static void GenerateIntro(ref float currentElementPosition, ref float currentDelay, float introDelay, Animation animation, 
	    UIWidget menuAnchor, string path, UIWidget widget)
	{
		List<Keyframe> animationKeyFrames = new List<Keyframe>();
		float animationTime = 0.0f;
		
		// Intro keys: held at minus the anchor height until currentDelay, rising to the slot by
		// currentDelay + 0.33, then held until currentDelay + 0.58. For the first button after one
		// header, currentDelay is 0.15, so the keys sit at 0, 0.15, 0.48 and 0.73.
		Keyframe keyFrame = new Keyframe(animationTime, -menuAnchor.height);
		keyFrame.inTangent = keyFrame.outTangent = 0.0f;
		animationKeyFrames.Add(keyFrame);
		
		animationTime += currentDelay;
		keyFrame = new Keyframe(animationTime, -menuAnchor.height);
		keyFrame.inTangent = keyFrame.outTangent = 0.0f;
		animationKeyFrames.Add(keyFrame);
		// Advanced right after use, so the next element starts its rise introDelay later.
		currentDelay = currentDelay + introDelay;
		
		animationTime += timeToBounceStart;
		keyFrame = new Keyframe(animationTime, currentElementPosition);
		animationKeyFrames.Add(keyFrame);

		animationTime += bounceLength;
		keyFrame = new Keyframe(animationTime, currentElementPosition);
		keyFrame.outTangent = 0.0f;
		animationKeyFrames.Add(keyFrame);
		
		AnimationCurve anim = new AnimationCurve(animationKeyFrames.ToArray());
		anim.SmoothTangents(2, 0.0f);
		
		AnimationClip clip = new AnimationClip();
		clip.name = "intro";
		clip.wrapMode = WrapMode.ClampForever;
		clip.SetCurve(path, typeof(Transform), "localPosition.y", anim);
		animation.AddClip(clip, "intro");
	}
	
	/// <summary>
	/// Depth-first search below transform, which is itself excluded. Returns the path relative to
	/// it, such as "Content/Element", or null. The first match in child order wins, and a node is
	/// tested before its children.
	/// </summary>
	private static string GetRelativePathToTransform(Transform transform, string name)
	{
		for (int i = 0; i < transform.childCount; ++i)
		{	
			string path = GetPathOfTransform(transform.GetChild(i), name);
			if (!string.IsNullOrEmpty(path))
			{
				return path;
			}
		}
		return null;
	}
	
	private static string GetPathOfTransform(Transform transform, string name)
	{
		if (name.Equals(transform.name))
		{
			return name;
		}
		for (int i = 0; i < transform.childCount; ++i)
		{
			string path = GetPathOfTransform(transform.GetChild(i), name);
			if (!string.IsNullOrEmpty(path))
			{
				// Prefixes each ancestor's name on the way back up, giving a path that
				// Transform.FindChild can resolve.
				return string.Format("{0}/{1}", transform.name, path);
			}
		}
		return null;
	}
}

/// <summary>
/// Static state shared by the whole menu: the group table set by Init, the icon folder, and the
/// running layout position and intro delay that each SetupHeader and SetupButton call uses and
/// advances.
/// </summary>
public static class StandardMenuGenerator
{
	private static Dictionary<int, ElementGroupData> groups =
		new Dictionary<int, ElementGroupData>();
	private static string iconResourcePath = null;
	private static float currentElementPosition = 0.0f;
	private static float currentElementDelay = 0.0f;

	public static int groupCount
	{
		get
		{
			return groups.Count;
		}
	}

	public static void Init(Dictionary<int, ElementGroupData> groups, string iconResourcePath)
	{
		StandardMenuGenerator.groups = groups;
		StandardMenuGenerator.iconResourcePath = iconResourcePath;
	}
	
	public static void Instantiate(ViewElementBranch branch)
	{
		// Reset before spawning, so the first element enabled afterwards sits at -50 with no intro
		// delay.
		currentElementPosition = -50.0f;
		currentElementDelay = 0.0f;
        float totalDelay = 0.0f;
		foreach (var pair in groups)
		{
        	pair.Value.Instantiate(branch, pair.Key, ref totalDelay);
		}
		// The menu outro lasts the summed spawn delays plus one header's 0.73 seconds: one group
		// with two buttons gives 0.35 + 0.73 = 1.08. If the branch has no Animation, an error is
		// logged and no clip is added.
		GenerateMenuAnimation(branch.GetComponent<Animation>(), totalDelay + ElementGroupData.headerAnimationLength);
	}
	
	public static void SetupHeader(Elements.Header header)
	{
		int index = ElementGroupData.GetIndex(header);
		if (index != -1)
		{	
			// The header's index must be a key of groups, or the dictionary indexer throws.
			groups[index].SetupHeader(header, ref currentElementPosition, ref currentElementDelay);
		}
		else
		{
			Log.Error("UI.AppMenu.StandardMenu.StandardMenuGenerator: SetupHeader: Failed to determine index of header");
		}
	}
	
	public static void SetupButton(Elements.Button button)
    {
		int groupIndex;
		int elementIndex;
		ElementData.GetIndex(button, out groupIndex, out elementIndex);
		
		if (groupIndex != -1 && elementIndex != -1)
		{	
			groups[groupIndex].SetupButton(button, elementIndex, iconResourcePath, ref currentElementPosition, ref currentElementDelay);
		}
		else
		{
			Log.Error("UI.AppMenu.StandardMenu.StandardMenuGenerator: SetupButton: Failed to determine index of button");
		}
    }
	
	private static void GenerateMenuAnimation(Animation animation, float totalDelay)
	{
		if (animation == null)
		{
			Log.Error("UI.AppMenu.StandardMenu.StandardMenuGenerator: GenerateMenuAnimation: Could not locate the menu animation.");
			return;
		}
		AnimationClip outroClip = new AnimationClip();
		outroClip.name = "outro";
		outroClip.wrapMode = WrapMode.ClampForever;
		
		List<Keyframe> keyFrames = new List<Keyframe>();
		// A flat curve holding localPosition.z at 1.0 from 0 to totalDelay spans the clip's
		// length, and the CloseBranch events added below fall inside that span.
		Keyframe keyFrame = new Keyframe(0.0f, 1.0f);
		keyFrame.inTangent = keyFrame.outTangent = 0.0f;
		keyFrames.Add(keyFrame);
		keyFrame = new Keyframe(totalDelay, 1.0f);
		keyFrame.inTangent = keyFrame.outTangent = 0.0f;
		keyFrames.Add(keyFrame);		
		
        outroClip.SetCurve(string.Empty, typeof(Transform), "localPosition.z", new AnimationCurve(keyFrames.ToArray()));
		
		var outroEventTime = new AnimationEvent();
		// One event object is reused. Each GetOutroEventTime call sets its branch name, adds it
		// and moves its time on, starting from 0.
		outroEventTime.functionName = "CloseBranch";
		
		outroEventTime.time = 0.0f;
		// Groups are walked in reverse, so the last group closes first and the first header closes
		// last.
		foreach (var pair in groups.Reverse())
		{
        	pair.Value.GetOutroEventTime(ref outroClip, ref outroEventTime, pair.Key);
		}
		animation.AddClip(outroClip, "outro");
	}
}

#region Namespace
}
}
}
#endregion // Namespace
