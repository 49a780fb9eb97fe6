using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Newtonsoft.Json.Linq;

using Utilities;
using SelvoZa.ORE.Modules.CalleNo.Scanners;

/// <summary>
/// Cloud recognition: while active, sends the camera image to the Vuforia cloud recognition
/// query with the app's keys, and hands each newly recognised target on as a VWSTargetData; a
/// target the cloud stops returning is reported lost, one it returns again found.
/// </summary>
public class VWSScanner : ScannerBase
{
	private const string DefaultQueryURL = "https://cloudreco.vuforia.com/v1/query";

	/// <summary>
	/// PlayerPrefs key of a query URL that replaces the cloud service's one.
	/// </summary>
	private const string QueryURLKey = "VWSQueryURL";

	/// <summary>
	/// Seconds between two queries.
	/// </summary>
	private const float QueryInterval = 1f;

	private static string queryURL = DefaultQueryURL;

	private string accessKey;
	private string secretKey;
	private double errorTimeoutSeconds;

	private readonly Dictionary<string, VWSTargetData> recognized = new Dictionary<string, VWSTargetData>();

	/// <summary>
	/// Called once at start-up, before any configuration: takes the query URL setting.
	/// </summary>
	public static void RegisterForGlobal()
	{
		queryURL = PlayerPrefs.GetString(QueryURLKey, DefaultQueryURL);
	}

	public void Init(string accessKey, string secretKey, double errorTimeoutSeconds, ARManager.ARStateChangedRegister register, Action<ScannerTargetData> addTarget)
	{
		Status = ObjectStatus.Init;
		Init(addTarget);
		RegisterARStateChanged(register);
		this.accessKey = accessKey;
		this.secretKey = secretKey;
		this.errorTimeoutSeconds = errorTimeoutSeconds;
		Status = ObjectStatus.Inactive;
	}

	protected override bool DoActivate()
	{
		Utilities.Log.Debug("VWS Scanner: Activating");
		ARManager.WaitVuforiaInitialized(() =>
		{
			Loom.QueueOnMainThread(() =>
			{
				CameraDevice.Instance.SetFrameFormat(Image.PIXEL_FORMAT.GRAYSCALE, true);
				StopCoroutine("Recognize");
				StartCoroutine("Recognize");
			});
		});
		return true;
	}

	protected override bool DoDeactivate()
	{
		Utilities.Log.Debug("VWS Scanner: Deactivating");
		StopCoroutine("Recognize");
		return true;
	}

	protected override bool DoDestroy()
	{
		if (Status == ObjectStatus.Active)
		{
			Deactivate();
		}
		return true;
	}

	/// <summary>
	/// One query per interval while active. A query with no answer within errorTimeoutSeconds is
	/// dropped and reported as a soft error.
	/// </summary>
	private IEnumerator Recognize()
	{
		while (Status == ObjectStatus.Active)
		{
			Image camImage = CameraDevice.Instance.GetCameraImage(Image.PIXEL_FORMAT.GRAYSCALE);
			if (camImage != null)
			{
				using (WWW query = Query(camImage))
				{
					float started = Time.time;
					while (!query.isDone && Time.time - started < errorTimeoutSeconds)
					{
						yield return null;
					}

					if (!query.isDone)
					{
						ErrorSystem.RaiseSoftError(new TimeoutException("VWS Scanner: Recognize: No answer within " + errorTimeoutSeconds + " seconds."));
					}
					else if (!string.IsNullOrEmpty(query.error))
					{
						ErrorSystem.RaiseSoftError(new Exception("VWS Scanner: Recognize: Query failed: " + query.error));
					}
					else
					{
						HandleResults(JObject.Parse(query.text));
					}
				}
			}
			yield return new WaitForSeconds(QueryInterval);
		}
	}

	/// <summary>
	/// Posts the image as PNG in a multipart form, signed as the cloud service asks: the HMAC-SHA1
	/// of method, body MD5, content type, date and path, keyed by the secret key.
	/// </summary>
	private WWW Query(Image camImage)
	{
		Texture2D texture = new Texture2D(camImage.BufferWidth, camImage.BufferHeight);
		// The camera image's rows run from the top, the texture's from the bottom.
		texture.SetPixels(Enumerable.Range(0, camImage.BufferHeight).Reverse().SelectMany(row => new ArraySegment<byte>(camImage.Pixels, row * camImage.BufferWidth, camImage.BufferWidth)).Select(gray => { float g = gray / 255f; return new Color(g, g, g, 1f); }).ToArray());
		byte[] png = texture.EncodeToPNG();
		UnityEngine.Object.Destroy(texture);

		string boundary = Guid.NewGuid().ToString("N");
		byte[] head = Encoding.ASCII.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"image\"; filename=\"query.png\"\r\nContent-Type: image/png\r\n\r\n");
		byte[] tail = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
		byte[] body = head.Concat(png).Concat(tail).ToArray();

		string contentType = "multipart/form-data; boundary=" + boundary;
		string date = DateTime.UtcNow.ToString("r");
		string contentMD5;
		using (MD5 md5 = MD5.Create())
		{
			contentMD5 = BitConverter.ToString(md5.ComputeHash(body)).Replace("-", string.Empty).ToLowerInvariant();
		}
		string stringToSign = "POST\n" + contentMD5 + "\n" + contentType + "\n" + date + "\n" + new Uri(queryURL).AbsolutePath;
		string signature;
		using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(secretKey ?? string.Empty)))
		{
			signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign)));
		}

		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Authorization"] = "VWS " + accessKey + ":" + signature;
		headers["Content-Type"] = contentType;
		headers["Date"] = date;
		return new WWW(queryURL, body, headers);
	}

	private void HandleResults(JObject answer)
	{
		JArray results = answer["results"] as JArray;
		List<string> targetIDs = results != null ? results.Select(result => (string)result["target_id"]).Where(id => !string.IsNullOrEmpty(id)).ToList() : new List<string>();

		foreach (KeyValuePair<string, VWSTargetData> pair in recognized)
		{
			pair.Value.InView(targetIDs.Contains(pair.Key));
		}

		foreach (string targetID in targetIDs.Where(id => !recognized.ContainsKey(id) || !recognized[id].Taken))
		{
			Utilities.Log.Debug("VWS Scanner: Recognized target " + targetID);
			VWSTargetData data = new VWSTargetData(targetID);
			recognized[targetID] = data;
			addTarget(data);
		}
	}
}
