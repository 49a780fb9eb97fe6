/*
 * Network helpers. The active network type comes from the plugin binding. AsyncGetHeaders sends a
 * HEAD request off the main thread and delivers the headers back on the main thread through Loom.
 * RegisterURLHandler registers a URL pattern natively and stores the handler on Core.instance
 * under the id that registration returns.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Net;

namespace Utilities
{
    public class Network
    {
        private static INativePluginBindings plugins = PluginFactory.UtilityPlugins;

        public static string ActiveNetworkType
        {
            get
            {
                return plugins.ActiveNetworkType;
            }
        }

        /// <summary>
        /// Asynchronously calls the handler with the response headers to a request to the URL specified
        /// </summary>
        /// <param name="url">targetURL.</param>
        /// <param name="handler">Handler.</param>
        public static void AsyncGetHeaders(string url, Action<Dictionary<string, string>> handler)
        {
            // If the URL yields a request that is not an HttpWebRequest, the method returns
            // without ever calling the handler.
            if (WebRequest.Create(url) is HttpWebRequest request)
            {
                request.Credentials = CredentialCache.DefaultCredentials;
                request.Method = "HEAD";

                DoWithResponse(request, headerDictionary =>
                {
                    Log.Debug($"Got response dictionary with {headerDictionary.Count} entries");
                    // The response callback runs on a background thread, so the handler is queued
                    // to run on Unity's main thread.
                    Loom.QueueOnMainThread(() =>
                    {
                        handler(headerDictionary);
                    });
                });
            }
        }

        /// <summary>
        /// Registers the URL handler for the given pattern.
        ///
        ///     pattern:    URL pattern to listen for
        ///     handler:    Handler that will be called when a URL matching the pattern is opened
        ///</summary>
        public static void RegisterURLHandler(string pattern, Action<string> handler)
        {
            // Without a Core instance, the pattern is not registered natively at all.
            if (Core.instance)
            {
                var id = plugins.RegisterURLHandler(pattern);
                Core.instance.registerURLHandler(id, handler);
            }
        }

        /// <summary>
        /// responseAction always receives a dictionary. On success it holds the response headers.
        /// On failure it holds an "error" message, plus "statusCode" when the server sent an HTTP
        /// error response, so callers tell the two apart by checking for "error".
        /// </summary>
        private static void DoWithResponse(HttpWebRequest request, Action<Dictionary<string, string>> responseAction)
        {
            var process = new Action(() =>
            {
                var headerDictionary = new Dictionary<string, string>();
                request.BeginGetResponse(iar =>
                {
                    try
                    {
                        // AsyncState is the request passed as the state argument of
                        // BeginGetResponse.
                        var response = (HttpWebResponse)((HttpWebRequest)iar.AsyncState).EndGetResponse(iar);
                        foreach (var key in response.Headers.AllKeys)
                        {
                            headerDictionary.Add(key, response.Headers[key]);
                        }
                        response.Close();

                        responseAction(headerDictionary);
                    }
                    catch (WebException e)
                    {
                        if (e.Response is HttpWebResponse response)
                        {
                            // HttpStatusCode.ToString yields the enum name, e.g. "NotFound" for a
                            // 404.
                            headerDictionary["statusCode"] = response.StatusCode.ToString();
                            response.Close();
                        }

                        headerDictionary["error"] = e.Message;
                        responseAction(headerDictionary);
                    }
                    catch (Exception e)
                    {
                        headerDictionary["error"] = e.Message;
                        responseAction(headerDictionary);
                    }
                }, request);
            });

            // Runs the request start on the thread pool.
            System.Threading.Tasks.Task.Run(process);
        }
    }
}
