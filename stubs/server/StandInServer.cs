// Stand-in for the company's servers (config server, ad-net server, Crunchy collector, subscription server,
// Sentry store at /api/{project}/store/, post-install tracking): one HTTP program on 127.0.0.1 that serves the data of the folder it is given
// and records every request it gets, so that a test can read them back (GET /_recorded/{route}).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace StandInServer {
  public class Recorded {
    public string method { get; set; }
    public string path { get; set; }
    public Dictionary<string, string[]> query { get; set; }
    public Dictionary<string, string[]> form { get; set; }
    public Dictionary<string, string> headers { get; set; }
    public string body { get; set; }
  }

  public class Server : IDisposable {
    readonly HttpListener listener = new HttpListener();
    readonly string dataDir;
    public readonly int port;
    readonly ConcurrentDictionary<string, ConcurrentQueue<Recorded>> recorded = new ConcurrentDictionary<string, ConcurrentQueue<Recorded>>();
    readonly ConcurrentBag<JsonElement> subscriptions = new ConcurrentBag<JsonElement>();
    readonly ConcurrentDictionary<string, byte> seenTokens = new ConcurrentDictionary<string, byte>();

    public Server(int port, string dataDir) {
      this.port = port;
      this.dataDir = dataDir;
      listener.Prefixes.Add($"http://127.0.0.1:{port}/");
    }

    public string baseUrl => $"http://127.0.0.1:{port}";

    public Server start() {
      listener.Start();
      Task.Run(async () => {
        while (listener.IsListening) {
          HttpListenerContext ctx;
          try { ctx = await listener.GetContextAsync(); } catch (Exception) { return; }
          var _ = Task.Run(() => handle(ctx));
        }
      });
      return this;
    }

    public void Dispose() { try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) {} }

    public IReadOnlyList<Recorded> recordedFor(string route) =>
      recorded.TryGetValue(route, out var q) ? q.ToList() : new List<Recorded>();

    static Dictionary<string, string[]> parseForm(string s) =>
      (s ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
        .Select(p => p.Split(new[] { '=' }, 2))
        .GroupBy(kv => WebUtility.UrlDecode(kv[0]), kv => kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "")
        .ToDictionary(g => g.Key, g => g.ToArray());

    static string[] values(Dictionary<string, string[]> d, string key) => d.TryGetValue(key, out var v) ? v : new string[0];

    void handle(HttpListenerContext ctx) {
      var req = ctx.Request;
      var resp = ctx.Response;
      try {
        string body;
        using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
        var segments = req.Url.AbsolutePath.Trim('/').Split('/');
        var route = segments[0];
        var rec = new Recorded {
          method = req.HttpMethod, path = req.Url.AbsolutePath, query = parseForm(req.Url.Query), form = parseForm(body),
          headers = req.Headers.AllKeys.ToDictionary(k => k, k => req.Headers[k]), body = body
        };
        if (route != "_recorded") recorded.GetOrAdd(route, _ => new ConcurrentQueue<Recorded>()).Enqueue(rec);
        var rest = string.Join("/", segments.Skip(1));
        switch (route) {
          case "_recorded": json(resp, JsonSerializer.Serialize(recordedFor(rest))); break;
          case "config": config(resp, rest); break;
          case "adnet": adnet(resp, rest, rec); break;
          case "subscriptions": subscription(resp, rest, rec); break;
          case "crunchy": crunchy(resp, req, rec); break;
          case "postinstall":
          case "collect": // Google Analytics' measurement protocol
          case "track": text(resp, "OK"); break;
          case "api": json(resp, JsonSerializer.Serialize(new { id = Guid.NewGuid().ToString("N") })); break;
          default: notFound(resp); break;
        }
      }
      catch (Exception e) {
        resp.StatusCode = 500;
        write(resp, "text/plain", e.ToString());
      }
    }

    static void write(HttpListenerResponse resp, string contentType, string s) {
      var bytes = Encoding.UTF8.GetBytes(s);
      resp.ContentType = contentType;
      resp.ContentLength64 = bytes.Length;
      resp.OutputStream.Write(bytes, 0, bytes.Length);
      resp.OutputStream.Close();
    }

    static void text(HttpListenerResponse resp, string s) => write(resp, "text/plain", s);
    static void json(HttpListenerResponse resp, string s) => write(resp, "application/json", s);
    static void notFound(HttpListenerResponse resp) { resp.StatusCode = 404; text(resp, "Not found"); }

    /// A file of data/{folder}, when the path stays inside it.
    bool file(string folder, string rest, out string path) {
      var root = Path.GetFullPath(Path.Combine(dataDir, folder));
      path = Path.GetFullPath(Path.Combine(root, rest));
      return path.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(path);
    }

    /// Config files, with the headers that data/config-headers.json names (e.g. X-Organization, X-IP-Geocode).
    void config(HttpListenerResponse resp, string rest) {
      if (!file("config", rest, out var path)) { notFound(resp); return; }
      var headersFile = Path.Combine(dataDir, "config-headers.json");
      if (File.Exists(headersFile))
        foreach (var h in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(headersFile)))
          resp.Headers[h.Key] = h.Value;
      json(resp, File.ReadAllText(path).Replace("{base}", baseUrl));
    }

    /// The own ad net: GET apps (the package → app id mapping), POST ad (the first ad of data/adnet/ads.json in a
    /// requested format and not shown yet, or null), GET files/..., POST track/{id}/{action}.
    void adnet(HttpListenerResponse resp, string rest, Recorded rec) {
      resp.Headers["X-LORVAREL-AdNet"] = "yes";
      if (rest == "apps" && file("adnet", "apps.json", out var apps)) { json(resp, File.ReadAllText(apps)); return; }
      if (rest.StartsWith("files/") && file("adnet", rest, out var f)) {
        var bytes = File.ReadAllBytes(f);
        resp.ContentLength64 = bytes.Length;
        resp.OutputStream.Write(bytes, 0, bytes.Length);
        resp.OutputStream.Close();
        return;
      }
      if (rest.StartsWith("track/")) { text(resp, "OK"); return; }
      if (rest == "ad" && file("adnet", "ads.json", out var adsFile)) {
        var formats = values(rec.form, "format");
        var shown = values(rec.form, "shown");
        var ad = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(File.ReadAllText(adsFile))
          .FirstOrDefault(a => formats.Contains(a["format"]) && !shown.Contains(a["id"]));
        if (ad == null) { json(resp, "null"); return; }
        var answer = ad.ToDictionary(kv => kv.Key, kv => kv.Value.Replace("{base}", baseUrl));
        json(resp, JsonSerializer.Serialize(answer));
        return;
      }
      notFound(resp);
    }

    /// The Crunchy collector: OK when the X-Crunchy-Auth header is the SHA-256 (hex) of the base64 of
    /// "{crunchy_ver};{query};salt={app}", as the request's own query gives them; else 403.
    static void crunchy(HttpListenerResponse resp, HttpListenerRequest req, Recorded rec) {
      var salted = $"{values(rec.query, "crunchy_ver").FirstOrDefault()};{req.Url.Query.TrimStart('?')};" +
        $"salt={values(rec.query, "app").FirstOrDefault()}";
      var hash = SHA256.HashData(Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(salted))));
      if (req.Headers["X-Crunchy-Auth"] == Convert.ToHexString(hash).ToLowerInvariant()) text(resp, "OK");
      else { resp.StatusCode = 403; text(resp, "Bad auth"); }
    }

    /// POST register (a test's own call: {hashedEmail, purchaseSku, until, freeTrial}, optionally with the purchase's
    /// purchaseToken, priceAmountMicros and priceCurrencyCode) and POST check-v2: the state of a registered
    /// subscription of one of the hashed emails or posted tokens, else null ("not subscribed"); a registered token
    /// posted for the first time makes its SKU new and its price a new payment.
    void subscription(HttpListenerResponse resp, string rest, Recorded rec) {
      if (rest == "register") {
        subscriptions.Add(JsonDocument.Parse(rec.body).RootElement.Clone());
        text(resp, "OK");
        return;
      }
      if (rest == "check-v2") {
        var emails = values(rec.form, "hashedEmails");
        var tokens = values(rec.form, "purchaseToken");
        string str(JsonElement e, string name) => e.TryGetProperty(name, out var v) ? v.GetString() : null;
        var found = subscriptions.FirstOrDefault(s =>
          emails.Contains(str(s, "hashedEmail")) || tokens.Contains(str(s, "purchaseToken")));
        var fresh = subscriptions.Where(s => tokens.Contains(str(s, "purchaseToken")) && seenTokens.TryAdd(str(s, "purchaseToken"), 0))
          .ToArray();
        var state = found.ValueKind == JsonValueKind.Undefined ? "null" : JsonSerializer.Serialize(new {
          until = found.GetProperty("until").GetInt64(), freeTrial = found.GetProperty("freeTrial").GetBoolean(),
          purchaseSku = found.GetProperty("purchaseSku").GetString(),
          purchaseSkusThatAreNew = fresh.Select(s => str(s, "purchaseSku")),
          newPayments = fresh.Select(s => new {
            priceAmountMicros = s.GetProperty("priceAmountMicros").GetInt64(),
            priceCurrencyCode = str(s, "priceCurrencyCode"), sku = str(s, "purchaseSku")
          })
        });
        json(resp, "{\"state\": " + state + "}");
        return;
      }
      notFound(resp);
    }

    public static void Main(string[] args) {
      if (args.Length < 2) {
        Console.Error.WriteLine("usage: Server <port> <data folder>");
        Environment.Exit(2);
      }
      using (var server = new Server(int.Parse(args[0]), args[1]).start()) {
        Console.WriteLine($"Stand-in server on {server.baseUrl}, serving {Path.GetFullPath(args[1])}");
        System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
      }
    }
  }
}
