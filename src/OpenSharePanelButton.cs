/*
 * On click, opens the share panel titled with the localized share subject. A null or empty
 * imagePath shares url; otherwise the image at imagePath, resolved under the streaming assets
 * folder, is shared. Both cases pass message and shareType.
 */
using UnityEngine;
using Utilities;
using System.IO;


public class OpenSharePanelButton : MonoBehaviour
{
	public string url;
	public string imagePath;
	public string message;
	public GlobalDataKeys.ShareType shareType = GlobalDataKeys.ShareType.ALL;
	
	public OpenSharePanelButton()
	{
	}
	
	private void OnClick()
	{
		string header = Localization.instance.Get(GlobalDataKeys.MessageKeys.SHARE_SUBJECT);
		if(string.IsNullOrEmpty(imagePath))
		{
			SharePanels.ShowSharePanelForURL(url, message, header, shareType);
		}
		else 
		{
			SharePanels.ShowSharePanelForImage(Path.Combine(DeviceData.StreamingAssetsPath, imagePath), message, header, shareType);	
		}
	}
}
