// Stand-in for Unity's HTTP classes (UnityWebRequest, DownloadHandler, WWW, WWWForm): real HTTP through HttpClient.
// The request runs in the background; callers see it done (isDone) and read its results on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking {
  /// One HTTP exchange on HttpClient.
  class HttpExchange {
    /// <summary>
    /// One shared HttpClient with its default 100-second timeout serves every request here. A
    /// slower request ends with the error "Request aborted", unlike Unity, whose requests have no
    /// timeout unless one is set.
    /// </summary>
    static readonly HttpClient client = new HttpClient();

    public Task task;
    public long status;
    public string networkError;
    public byte[] body = new byte[0];
    public readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public void start(string url, string method, byte[] data, IDictionary<string, string> requestHeaders) {
      task = Task.Run(async () => {
        try {
          var msg = new HttpRequestMessage(new HttpMethod(method), url);
          if (data != null) {
            msg.Content = new ByteArrayContent(data);
            msg.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
          }
          if (requestHeaders != null)
            foreach (var h in requestHeaders)
              if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null) {
                msg.Content.Headers.Remove(h.Key);
                msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
              }
          using (var resp = await client.SendAsync(msg)) {
            foreach (var h in resp.Headers.Concat(resp.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
            body = await resp.Content.ReadAsByteArrayAsync();
            status = (long) resp.StatusCode;
          }
        }
        catch (Exception e) { networkError = e is OperationCanceledException ? "Request aborted" : e.Message; }
      });
    }

    public bool isDone => task != null && task.IsCompleted;
  }

  public class DownloadHandler {
    internal HttpExchange exchange;
    public byte[] data => exchange.isDone ? exchange.body : null;
    public string text => data == null ? null : Encoding.UTF8.GetString(data);
  }

  public class UploadHandler {
    internal readonly byte[] data;
    public UploadHandler(byte[] data) { this.data = data; }
  }

  public class UnityWebRequestAsyncOperation {
    readonly Func<bool> done;
    internal UnityWebRequestAsyncOperation(Func<bool> done) { this.done = done; }
    public bool isDone => done();
  }

  public class UnityWebRequest : IDisposable {
    public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST";

    readonly HttpExchange exchange = new HttpExchange();
    public string url { get; set; }
    public string method { get; set; }
    public DownloadHandler downloadHandler { get; set; }
    public UploadHandler uploadHandler { get; set; }

    public UnityWebRequest(string url, string method) {
      this.url = url;
      this.method = method;
      downloadHandler = new DownloadHandler { exchange = exchange };
    }

    public static UnityWebRequest Get(string url) => new UnityWebRequest(url, kHttpVerbGET);

    public static UnityWebRequest Post(string url, WWWForm form) =>
      new UnityWebRequest(url, kHttpVerbPOST) { uploadHandler = new UploadHandler(form.data) };

    public static UnityWebRequest Post(string url, string postData) =>
      new UnityWebRequest(url, kHttpVerbPOST) {
        uploadHandler = new UploadHandler(Encoding.UTF8.GetBytes(postData == null ? "" : Uri.EscapeDataString(postData)))
      };

    public UnityWebRequestAsyncOperation SendWebRequest() {
      exchange.start(url, method, uploadHandler?.data, null);
      return new UnityWebRequestAsyncOperation(() => isDone);
    }

    public UnityWebRequestAsyncOperation Send() => SendWebRequest();

    public bool isDone => exchange.isDone;
    public bool isNetworkError => isDone && exchange.networkError != null;
    public bool isHttpError => isDone && exchange.networkError == null && responseCode >= 400;
    public long responseCode => exchange.status;
    public string error => exchange.networkError ?? (isHttpError ? $"HTTP/1.1 {responseCode}" : null);
    public string GetResponseHeader(string name) => exchange.headers.TryGetValue(name, out var v) ? v : null;
    public void Dispose() {}
  }
}

namespace UnityEngine {
  public class WWWForm {
    readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
    public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    public byte[] data => Encoding.UTF8.GetBytes(string.Join("&",
      fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? ""))
    ));
    public Dictionary<string, string> headers =>
      new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
  }

  /// GET, or POST when given data; starts at once.
  public class WWW : IDisposable {
    readonly HttpExchange exchange = new HttpExchange();
    public readonly string url;

    public WWW(string url) : this(url, null, null) {}
    public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
      this.url = url;
      exchange.start(url, postData == null ? "GET" : "POST", postData, headers);
    }

    public bool isDone => exchange.isDone;
    /// The network error, or the HTTP status line of a failed response; null when all went well.
    public string error => !isDone ? null : exchange.networkError ?? (exchange.status >= 400 ? $"{exchange.status}" : null);
    public byte[] bytes => isDone ? exchange.body : new byte[0];
    public string text => Encoding.UTF8.GetString(bytes);
    /// <summary>
    /// This has no "STATUS" entry here, unlike Unity's WWW, which puts the response status line
    /// under that key.
    /// </summary>
    public Dictionary<string, string> responseHeaders => new Dictionary<string, string>(exchange.headers, StringComparer.OrdinalIgnoreCase);
    public void Dispose() {}
  }
}
