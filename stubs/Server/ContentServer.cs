// Stand-in for the app's content server, and for the outside services the app calls by name (the IP lookup,
// the Mixpanel track endpoint, the Vuforia cloud recognition query). A small HTTP/1.1 server on 127.0.0.1;
// it also takes proxy-style requests (absolute URI), so a run's HTTP proxy setting sends those hosts here.
// Everything it answers comes from the folder it serves or from what it was sent. Routes:
//   GET/HEAD <path>                 the file root/<path> with Content-Length, ETag (MD5 of the content),
//                                   Last-Modified; 404 when missing
//   POST <dir>/target               body type=..&id=..&platform=.. (form, not encoded): the file
//                                   root/<dir>/target/<type>/<id>/<platform>, as GET <dir>/target/vws_target/<id>/android
//   POST <dir>/screenshots.json     multipart (fields + one file): stored as root/<dir>/screenshots/<n>.<ext>
//                                   with a share page <n>.html; answers {"id","shareUrl","imageUrl"}
//   any  /track (any host)          Mixpanel: data= (query or form; base64 JSON or JSON) recorded; "1", or "0"
//   any  host checkip.dyndns.org    "Current IP Address: <caller>" page
//   POST /v1/query (any host)       cloud recognition: multipart part "image"; answers
//                                   {"result_code":"Success","transaction_id","results":[{"target_id"}]} with the
//                                   target whose image root/vws/targets/<target_id>.<ext> equals it (bytes or
//                                   decoded pixels), or "results":[] when none does
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using StbImageSharp;

namespace Server
{
  /// <summary>An analytics (Mixpanel track) request as received; Data is the decoded JSON, null if it did not decode.</summary>
  public sealed class AnalyticsPost
  {
    public string Url;
    public string Body;
    public string Data;
  }

  public sealed class ContentServer : IDisposable
  {
    private const string IpLookupHost = "checkip.dyndns.org";

    private readonly object recordLock = new object();
    private readonly List<string> requests = new List<string>();
    private readonly List<AnalyticsPost> analyticsPosts = new List<AnalyticsPost>();
    private TcpListener listener;

    /// <summary>Optional sink for one line per request.</summary>
    public Action<string> Log;
    public string Root { get; private set; }
    public int Port { get; private set; }
    public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }

    /// <summary>Every request received, as "METHOD url".</summary>
    public string[] Requests { get { lock (recordLock) return requests.ToArray(); } }
    public AnalyticsPost[] AnalyticsPosts { get { lock (recordLock) return analyticsPosts.ToArray(); } }

    /// <summary>Serves rootFolder on 127.0.0.1:port (0 takes a free port; see Port).</summary>
    public void Start(string rootFolder, int port)
    {
      Root = Path.GetFullPath(rootFolder).TrimEnd(Path.DirectorySeparatorChar);
      listener = new TcpListener(IPAddress.Loopback, port);
      listener.Start();
      Port = ((IPEndPoint)listener.LocalEndpoint).Port;
      TcpListener accepting = listener;
      Task.Run(() => AcceptLoop(accepting));
    }

    public void Stop()
    {
      if (listener != null)
        listener.Stop();
      listener = null;
    }

    public void Dispose()
    {
      Stop();
    }

    private async Task AcceptLoop(TcpListener accepting)
    {
      while (true)
      {
        TcpClient client;
        try
        {
          client = await accepting.AcceptTcpClientAsync();
        }
        catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
        {
          return;
        }
        _ = Task.Run(() => Serve(client));
      }
    }

    #region HTTP

    private sealed class Request
    {
      public string Method;
      public Uri Uri;
      public bool Proxied;
      public IPAddress Remote;
      public byte[] Body = new byte[0];
      public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

      public string Header(string name)
      {
        string value;
        return Headers.TryGetValue(name, out value) ? value : null;
      }
    }

    private sealed class Response
    {
      public int Status;
      public string Reason;
      public string ContentType;
      public byte[] Body;
      public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();
    }

    private void Serve(TcpClient client)
    {
      using (client)
      using (NetworkStream stream = client.GetStream())
      {
        try
        {
          stream.ReadTimeout = 10000;
          Request request = ReadRequest(stream, ((IPEndPoint)client.Client.RemoteEndPoint).Address);
          if (request == null)
            return;
          lock (recordLock)
            requests.Add(request.Method + " " + request.Uri);
          Response response = Handle(request);
          if (Log != null)
            Log(request.Method + " " + request.Uri + " -> " + response.Status);
          Write(stream, request, response);
        }
        catch (Exception e) when (e is IOException || e is FormatException || e is IndexOutOfRangeException)
        {
          // a broken or abandoned request: the connection is dropped
        }
      }
    }

    private static Request ReadRequest(Stream stream, IPAddress remote)
    {
      string line = ReadLine(stream);
      if (string.IsNullOrEmpty(line))
        return null;
      string[] parts = line.Split(' ');
      Request request = new Request { Method = parts[0].ToUpperInvariant(), Remote = remote.MapToIPv4() };
      for (string header; !string.IsNullOrEmpty(header = ReadLine(stream));)
      {
        int colon = header.IndexOf(':');
        if (colon > 0)
          request.Headers[header.Substring(0, colon).Trim()] = header.Substring(colon + 1).Trim();
      }
      request.Proxied = parts[1].StartsWith("http://", StringComparison.OrdinalIgnoreCase);
      request.Uri = new Uri(request.Proxied ? parts[1] : "http://" + (request.Header("Host") ?? "127.0.0.1") + parts[1]);
      if (string.Equals(request.Header("Expect"), "100-continue", StringComparison.OrdinalIgnoreCase))
        stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
      if (string.Equals(request.Header("Transfer-Encoding"), "chunked", StringComparison.OrdinalIgnoreCase))
      {
        MemoryStream body = new MemoryStream();
        for (int size; (size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16)) > 0; ReadLine(stream))
        {
          byte[] chunk = new byte[size];
          stream.ReadExactly(chunk);
          body.Write(chunk);
        }
        while (!string.IsNullOrEmpty(ReadLine(stream))) { }
        request.Body = body.ToArray();
      }
      else if (request.Header("Content-Length") != null)
      {
        request.Body = new byte[long.Parse(request.Header("Content-Length"))];
        stream.ReadExactly(request.Body);
      }
      return request;
    }

    private static string ReadLine(Stream stream)
    {
      StringBuilder line = new StringBuilder();
      for (int b; (b = stream.ReadByte()) != '\n';)
      {
        if (b < 0)
          throw new IOException("connection closed");
        if (b != '\r')
          line.Append((char)b);
      }
      return line.ToString();
    }

    private static void Write(Stream stream, Request request, Response response)
    {
      StringBuilder head = new StringBuilder();
      head.Append("HTTP/1.1 ").Append(response.Status).Append(' ').Append(response.Reason).Append("\r\n");
      head.Append("Content-Type: ").Append(response.ContentType).Append("\r\n");
      head.Append("Content-Length: ").Append(response.Body.Length).Append("\r\n");
      foreach (KeyValuePair<string, string> header in response.Headers)
        head.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
      head.Append("Connection: close\r\n\r\n");
      stream.Write(Encoding.ASCII.GetBytes(head.ToString()));
      if (request.Method != "HEAD")
        stream.Write(response.Body);
    }

    private static Response Text(int status, string reason, string text, string contentType = "text/plain; charset=utf-8")
    {
      return new Response { Status = status, Reason = reason, ContentType = contentType, Body = Encoding.UTF8.GetBytes(text) };
    }

    private static Response Json(object value)
    {
      return Text(200, "OK", JsonSerializer.Serialize(value), "application/json; charset=utf-8");
    }

    #endregion

    private Response Handle(Request request)
    {
      string path = Uri.UnescapeDataString(request.Uri.AbsolutePath);
      if (string.Equals(request.Uri.Host, IpLookupHost, StringComparison.OrdinalIgnoreCase))
        return Text(200, "OK", "<html><head><title>Current IP Check</title></head><body>Current IP Address: " + request.Remote + "</body></html>", "text/html");
      if (path == "/track" || path == "/track/")
        return Track(request);
      if (request.Method == "POST" && path == "/v1/query")
        return CloudQuery(request);
      if (request.Proxied && !request.Uri.IsLoopback)
        return Text(404, "Not Found", "No such host here: " + request.Uri.Host);
      if (request.Method == "POST" && path.EndsWith("/target"))
        return PostTarget(request, path);
      if (request.Method == "POST" && path.EndsWith("/screenshots.json"))
        return Upload(request, path);
      if (request.Method == "GET" || request.Method == "HEAD")
        return FileResponse(path);
      return Text(405, "Method Not Allowed", "");
    }

    private Response FileResponse(string urlPath)
    {
      string file = LocalPath(urlPath);
      if (file == null || !File.Exists(file))
        return Text(404, "Not Found", "Not Found: " + urlPath);
      byte[] content = File.ReadAllBytes(file);
      Response response = new Response { Status = 200, Reason = "OK", ContentType = ContentType(file), Body = content };
      response.Headers["ETag"] = "\"" + Convert.ToHexString(MD5.HashData(content)).ToLowerInvariant() + "\"";
      response.Headers["Last-Modified"] = File.GetLastWriteTimeUtc(file).ToString("R");
      return response;
    }

    /// <summary>The file under the root for a URL path, null when it would leave the root.</summary>
    private string LocalPath(string urlPath)
    {
      string full = Path.GetFullPath(Path.Combine(Root, urlPath.TrimStart('/')));
      return full.StartsWith(Root + Path.DirectorySeparatorChar) ? full : null;
    }

    private static string ContentType(string file)
    {
      switch (Path.GetExtension(file).ToLowerInvariant())
      {
        case ".json": return "application/json";
        case ".png": return "image/png";
        case ".jpg": case ".jpeg": return "image/jpeg";
        case ".xml": return "text/xml";
        case ".html": return "text/html; charset=utf-8";
        case ".txt": return "text/plain; charset=utf-8";
        default: return "application/octet-stream";
      }
    }

    /// <summary>The value of name in a form (a=b&c=d), or null.</summary>
    private static string Field(string form, string name)
    {
      foreach (string pair in form.TrimStart('?').Split('&'))
        if (pair.StartsWith(name + "="))
          return Uri.UnescapeDataString(pair.Substring(name.Length + 1).Replace('+', ' '));
      return null;
    }

    private Response PostTarget(Request request, string path)
    {
      string body = Encoding.ASCII.GetString(request.Body);
      string id = Field(body, "id");
      if (string.IsNullOrEmpty(id))
        return Text(400, "Bad Request", "no id");
      return FileResponse(path + "/" + (Field(body, "type") ?? "vws_target") + "/" + id + "/" + (Field(body, "platform") ?? "android"));
    }

    private Response Track(Request request)
    {
      string body = Encoding.UTF8.GetString(request.Body);
      string data = (Field(request.Uri.Query, "data") ?? Field(body, "data") ?? "").Trim();
      string json = null;
      try
      {
        json = data.StartsWith("{") || data.StartsWith("[") ? data : Encoding.UTF8.GetString(Convert.FromBase64String(data.Replace(' ', '+')));
        JsonDocument.Parse(json).Dispose();
      }
      catch (Exception e) when (e is FormatException || e is JsonException)
      {
        json = null;
      }
      lock (recordLock)
        analyticsPosts.Add(new AnalyticsPost { Url = request.Uri.ToString(), Body = body, Data = json });
      return Text(200, "OK", json != null ? "1" : "0");
    }

    #region Multipart

    private sealed class Part
    {
      public string Name;
      public string FileName;
      public string ContentType;
      public byte[] Content;
    }

    private static List<Part> MultipartParts(Request request)
    {
      List<Part> parts = new List<Part>();
      Match boundary = Regex.Match(request.Header("Content-Type") ?? "", "boundary=\"?([^\";]+)\"?");
      if (!boundary.Success)
        return parts;
      byte[] body = request.Body;
      byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary.Groups[1].Value);
      for (int at = IndexOf(body, delimiter, 0); at >= 0;)
      {
        int start = at + delimiter.Length + 2;
        int next = IndexOf(body, delimiter, start);
        int headerEnd = next < 0 ? -1 : IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
        if (headerEnd < 0 || headerEnd > next)
          break;
        string headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
        parts.Add(new Part
        {
          Name = Regex.Match(headers, "\\bname=\"([^\"]*)\"").Groups[1].Value,
          FileName = Regex.Match(headers, "filename=\"([^\"]*)\"") is Match f && f.Success ? f.Groups[1].Value : null,
          ContentType = Regex.Match(headers, "Content-Type:\\s*([^\\r\\n]+)", RegexOptions.IgnoreCase).Groups[1].Value.Trim(),
          Content = body[(headerEnd + 4)..(next - 2)]
        });
        at = next;
      }
      return parts;
    }

    private static int IndexOf(byte[] data, byte[] value, int from)
    {
      if (from > data.Length)
        return -1;
      int index = data.AsSpan(from).IndexOf(value);
      return index < 0 ? -1 : from + index;
    }

    #endregion

    private Response Upload(Request request, string path)
    {
      List<Part> parts = MultipartParts(request);
      Part file = parts.FirstOrDefault(p => p.FileName != null);
      if (file == null)
        return Text(400, "Bad Request", "no file");
      string urlDir = path.Substring(0, path.LastIndexOf('/')) + "/screenshots";
      string dir = LocalPath(urlDir);
      string ext = file.ContentType == "image/png" ? ".png" : file.ContentType == "image/jpeg" ? ".jpg" : Path.GetExtension(file.FileName);
      string id;
      lock (recordLock)
      {
        Directory.CreateDirectory(dir);
        int last = Directory.GetFiles(dir, "*.html").Select(f => int.TryParse(Path.GetFileNameWithoutExtension(f), out int n) ? n : 0).DefaultIfEmpty(0).Max();
        id = (last + 1).ToString();
        File.WriteAllBytes(Path.Combine(dir, id + ext), file.Content);
        string fields = string.Concat(parts.Where(p => p.FileName == null).Select(p => "<p>" + WebUtility.HtmlEncode(p.Name + ": " + Encoding.UTF8.GetString(p.Content)) + "</p>"));
        File.WriteAllText(Path.Combine(dir, id + ".html"), "<html><body><img src=\"" + id + ext + "\"/>" + fields + "</body></html>");
      }
      string url = "http://" + request.Uri.Authority + urlDir + "/" + id;
      return Json(new { id, shareUrl = url + ".html", imageUrl = url + ext });
    }

    /// <summary>
    /// The Vuforia cloud recognition query rejects requests that lack a valid VWS Authorization
    /// signature and a Date header, but this stub checks neither header. It also ignores
    /// max_num_results and every form part other than "image", and answers with at most one target.
    /// </summary>
    private Response CloudQuery(Request request)
    {
      Part image = MultipartParts(request).FirstOrDefault(p => p.Name == "image");
      if (image == null)
        return Text(400, "Bad Request", "no image");
      string dir = Path.Combine(Root, "vws", "targets");
      // A target matches only when its stored file has the same bytes, or the same decoded RGBA
      // pixels, as the query image; the real service recognizes a target in any camera photo that
      // shows it. So a photo that differs even slightly gives an empty results list here. For
      // example, a JPEG re-encoded from a target PNG decodes to slightly different pixels and
      // gives "results":[].
      string match = Directory.Exists(dir) ? Directory.GetFiles(dir).Where(f => SameImage(File.ReadAllBytes(f), image.Content)).Select(Path.GetFileNameWithoutExtension).FirstOrDefault() : null;
      object[] results = match == null ? new object[0] : new object[] { new { target_id = match } };
      return Json(new { result_code = "Success", transaction_id = Guid.NewGuid().ToString("N"), results });
    }

    /// <summary>Equal bytes, or equal pixels once both are decoded (PNG, JPEG, ...).</summary>
    private static bool SameImage(byte[] a, byte[] b)
    {
      if (a.AsSpan().SequenceEqual(b))
        return true;
      try
      {
        ImageResult x = ImageResult.FromMemory(a, ColorComponents.RedGreenBlueAlpha);
        ImageResult y = ImageResult.FromMemory(b, ColorComponents.RedGreenBlueAlpha);
        return x.Width == y.Width && x.Height == y.Height && x.Data.AsSpan().SequenceEqual(y.Data);
      }
      catch (Exception)
      {
        return false;
      }
    }
  }
}
