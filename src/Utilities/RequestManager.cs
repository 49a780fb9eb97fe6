/*
 * Looks up the device's public IP address. The constructor starts an asynchronous request to an
 * external IP-check page. The completion reads the page, extracts the dotted-quad address and
 * hands either that address or IP_ADDRESS_ERROR to setIPAction. Abort clears both delegates, so a
 * response that arrives later is read by nobody and reported to nobody.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Utilities
{
	internal class RequestManager
	{
		internal const string IP_ADDRESS_ERROR = "error";

		/// <summary>
		/// BeginGetResponse is given FinishUpdatingIP, which calls through this field, so clearing
		/// the field in Abort disconnects the completion.
		/// </summary>
		private Action<IAsyncResult> finishedUpdateAction;
		private Action<string> setIPAction;

		internal RequestManager(Action<string> setIPAction)
		{
			this.setIPAction = setIPAction;

			this.finishedUpdateAction = ProcessFinishedUpdatingIP;

			var request = WebRequest.Create("http://checkip.dyndns.org/");
			request.Timeout = 5000;
			request.BeginGetResponse(FinishUpdatingIP, request);
		}

		internal void Abort()
		{
			this.finishedUpdateAction = null;
			this.setIPAction = null;
		}

		/// <summary>
		/// Returns an empty string on every failure path: a null result, a state that is not a
		/// WebRequest, or an exception, which is logged as a warning. ParseIpAddress turns that
		/// empty string into IP_ADDRESS_ERROR.
		/// </summary>
		static string ReadResponseStream(IAsyncResult result)
		{
			string webData = string.Empty;

			if (result == null)
			{
				Log.Warning("Utilities.RequestManager: ReadResponseStream: result was null.");
				return webData;
			}

			if (!(result.AsyncState is WebRequest))
			{
				Log.Warning("Utilities.RequestManager: ReadResponseStream: result.AsyncState was not a Web request.");
				return webData;
			}

			WebRequest request = (WebRequest)result.AsyncState;
			if (request != null)
			{
				try
				{
					using (WebResponse response = request.EndGetResponse(result))
					{
						if (response != null)
						{
							using (StreamReader reader = new StreamReader(response.GetResponseStream()))
							{
								if (reader != null)
								{
									webData = reader.ReadToEnd();
								}

								reader.Close();
							}
						}
					}
				}
				catch (WebException e)
				{
					string uri = ((e.Response != null) && (e.Response.ResponseUri != null)) ? e.Response.ResponseUri.ToString() : "null";
					Log.Warning("Finish Updating IP: WebException raised! " + e.Message + " " + e.Status + " Source : " + e.Source + " ResponseUri: " + uri);
				}
				catch (Exception e)
				{
					Log.Warning("Finish Updating IP: Exception raised! Source : " + e.Source + "Message : " + e.Message);
				}
			}

			return webData;
		}

		static string ParseIpAddress(string webData)
		{
			if (string.IsNullOrEmpty(webData))
			{
				return RequestManager.IP_ADDRESS_ERROR;
			}

			var parseIndex = webData.IndexOf("Address: ");
			var parseEndIndex = webData.LastIndexOf("</body>");
			if ((parseIndex == -1) || (parseEndIndex == -1))
			{
				return RequestManager.IP_ADDRESS_ERROR;
			}

			// 9 is the length of "Address: ", so the substring starts just after it.
			parseIndex = parseIndex + 9;
			var address = webData.Substring(parseIndex, parseEndIndex - parseIndex);
			IPAddress currentAddress;
			// The regex only requires a word-bounded dotted quad somewhere in the text, while
			// IPAddress.TryParse must accept the whole extracted string.
			if (string.IsNullOrEmpty(address) ||
				!Regex.IsMatch(address, @"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b") ||
				!IPAddress.TryParse(address, out currentAddress))
			{
				return RequestManager.IP_ADDRESS_ERROR;
			}

			return address;
		}

		private void FinishUpdatingIP(IAsyncResult result)
		{
			// The null-conditional call reads the field once, so an Abort between the check and
			// the call cannot cause a null reference.
			this.finishedUpdateAction?.Invoke(result);
		}

		private void ProcessFinishedUpdatingIP(IAsyncResult result)
		{
			if (result != null && result.AsyncState is WebRequest)
			{
				string webData = ReadResponseStream(result);
				string address = ParseIpAddress(webData);

				// Read once: Abort may clear the field from another thread.
				this.setIPAction?.Invoke(address);
			}
		}
	}
}
