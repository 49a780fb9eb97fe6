// Starts the content server stand-in (ContentServer) from the command line:
//   dotnet run --project stubs/Server -- [rootFolder] [port]
// rootFolder defaults to the content/ folder shipped beside it, port to 8780. Runs until Ctrl+C.
using System;
using System.IO;
using System.Threading;

namespace Server
{
  public static class Program
  {
    public static void Main(string[] args)
    {
      string root = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "content");
      int port = args.Length > 1 ? int.Parse(args[1]) : 8780;
      ContentServer server = new ContentServer { Log = Console.WriteLine };
      server.Start(root, port);
      Console.WriteLine("Content server on " + server.BaseUrl + " serving " + Path.GetFullPath(root) + " (Ctrl+C stops)");
      ManualResetEvent stop = new ManualResetEvent(false);
      Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
      stop.WaitOne();
      server.Stop();
    }
  }
}
