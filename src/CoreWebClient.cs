/*
 * Extends WebClient so that each request it creates gets the configured HTTP method, an optional
 * POST body and the Timeout value. All of these are applied in GetWebRequest before WebClient
 * sends the request.
 */
using System.Net;
using UnityEngine;

public class CoreWebClient : WebClient
{
    public enum HTTPMethod
    {
        NONE,
        GET,
        POST
    }

    public int              Timeout;
    public HTTPMethod       httpMethod;
    public byte[]           postData;

    /// <summary>
    /// The 4000 is in milliseconds, as WebRequest.Timeout uses them.
    /// </summary>
    public CoreWebClient () : this (4000, HTTPMethod.NONE, null)
    {
    }

    public CoreWebClient (int timeout, HTTPMethod method = HTTPMethod.NONE, byte[] postData = null)
    {
        this.Timeout = timeout;
        this.httpMethod = method;
        this.postData = postData;
    }

    protected override WebRequest GetWebRequest(System.Uri uri)
    {
        WebRequest w = base.GetWebRequest(uri);

        // With NONE the method stays as WebClient chose it, and postData is ignored.
        if (httpMethod == HTTPMethod.GET || httpMethod == HTTPMethod.POST)
        {
            w.Method = httpMethod.ToString();
            Utilities.Log.Debug("httpMethod = "+httpMethod.ToString());

            if(w.Method == "POST" && postData != null)
            {
                // ContentLength must be set before the request stream is opened.
                w.ContentLength = postData.Length;
                using (var streamWriter = w.GetRequestStream())
                {
                    streamWriter.Write(postData, 0, postData.Length);
                }
            }
        }

        Utilities.Log.Debug("SETTING TIMEOUT");
        if (w != null)
            {w.Timeout = Timeout;}

        return w;
    }
}
