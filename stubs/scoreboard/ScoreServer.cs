// Stand-in for the game's online scoreboard server: keeps posted scores per mode in a JSON file, on loopback only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

public class ScoreServer : IDisposable
{
  public const int PageSize = 10;

  private class Entry
  {
    public string id;
    public string name;
    public int score;
  }

  private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };
  private readonly HttpListener _listener = new HttpListener();
  private readonly string _store;
  private readonly Dictionary<string, List<Entry>> _modes;

  public string Url { get; }

  // port 0 picks a free port
  public ScoreServer(int port, string storeFile)
  {
    _store = storeFile;
    _modes = File.Exists(storeFile)
      ? JsonSerializer.Deserialize<Dictionary<string, List<Entry>>>(File.ReadAllText(storeFile), Json)
      : new Dictionary<string, List<Entry>>();
    if (port == 0)
    {
      TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
    }
    Url = "http://127.0.0.1:" + port;
    _listener.Prefixes.Add(Url + "/");
    _listener.Start();
    Task.Run(Serve);
  }

  public void Dispose()
  {
    _listener.Close();
  }

  private async Task Serve()
  {
    while (true)
    {
      HttpListenerContext context;
      try { context = await _listener.GetContextAsync(); }
      catch (Exception) { return; }
      try { Answer(context.Request, context.Response); }
      catch (Exception) { context.Response.StatusCode = 400; }
      context.Response.Close();
    }
  }

  // GET /scores/MODE?page=N answers page N; POST /scores/MODE?id=ID {"name":..,"score":..} keeps the id's best
  // score and answers the page that holds it. Both answer {"page":N,"scores":[{"name":..,"score":..}]}.
  private void Answer(HttpListenerRequest request, HttpListenerResponse response)
  {
    string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
    if (path.Length != 2 || path[0] != "scores")
    {
      response.StatusCode = 404;
      return;
    }
    string mode = Uri.UnescapeDataString(path[1]);
    object answer;
    lock (_modes)
    {
      if (!_modes.TryGetValue(mode, out List<Entry> scores))
        scores = _modes[mode] = new List<Entry>();
      int page;
      if (request.HttpMethod == "POST")
      {
        Entry posted = JsonSerializer.Deserialize<Entry>(new StreamReader(request.InputStream).ReadToEnd(), Json);
        posted.id = request.QueryString["id"];
        if (string.IsNullOrEmpty(posted.id) || posted.name == null)
          throw new ArgumentException("id and name are required");
        Entry kept = scores.Find(e => e.id == posted.id);
        if (kept == null || posted.score > kept.score)
        {
          scores.Remove(kept);
          int index = scores.FindIndex(e => e.score < posted.score);
          scores.Insert(index < 0 ? scores.Count : index, posted);
          File.WriteAllText(_store, JsonSerializer.Serialize(_modes, Json));
        }
        page = scores.FindIndex(e => e.id == posted.id) / PageSize;
      }
      else
      {
        page = int.Parse(request.QueryString["page"] ?? "0");
        if (page < 0)
          throw new ArgumentException("page");
      }
      answer = new { page, scores = scores.Skip(page * PageSize).Take(PageSize).Select(e => new { e.name, e.score }) };
    }
    byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer, Json));
    response.ContentType = "application/json";
    response.OutputStream.Write(body, 0, body.Length);
  }

  public static void Main(string[] args)
  {
    int port = 0;
    string store = "scores.json";
    for (int i = 0; i + 1 < args.Length; i += 2)
    {
      if (args[i] == "--port")
        port = int.Parse(args[i + 1]);
      else if (args[i] == "--store")
        store = args[i + 1];
    }
    using (ScoreServer server = new ScoreServer(port, store))
    {
      Console.WriteLine(server.Url);
      Thread.Sleep(Timeout.Infinite);
    }
  }
}
