// Stands in for the Unity engine's UnityEngine.Networking.UnityWebRequest, handing on to System.Net.Http synchronously.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
  public partial class DownloadHandler
  {
    public string text { get; internal set; }
  }

  public partial class UnityWebRequestAsyncOperation : AsyncOperation
  {
    public UnityWebRequest webRequest { get; }

    internal UnityWebRequestAsyncOperation(UnityWebRequest request)
    {
      webRequest = request;
      isDone = true;
    }
  }

  public partial class UnityWebRequest : IDisposable
  {
    public enum Result
    {
      InProgress,
      Success,
      ConnectionError,
      ProtocolError,
      DataProcessingError
    }

    static readonly HttpClient _client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

    string _body;
    string _contentType;

    public string url { get; }
    public string method { get; }
    public int timeout { get; set; }
    public Result result { get; private set; } = Result.InProgress;
    public string error { get; private set; }
    public long responseCode { get; private set; }
    public DownloadHandler downloadHandler { get; } = new DownloadHandler();

    public UnityWebRequest(string url, string method)
    {
      this.url = url;
      this.method = method;
    }

    public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");

    public static UnityWebRequest Post(string uri, string postData, string contentType) =>
      new UnityWebRequest(uri, "POST") { _body = postData, _contentType = contentType };

    public UnityWebRequestAsyncOperation SendWebRequest()
    {
      using HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url);
      if (_body != null)
        message.Content = new StringContent(_body, Encoding.UTF8, _contentType);
      using CancellationTokenSource cancel = new CancellationTokenSource(TimeSpan.FromSeconds(timeout > 0 ? timeout : 5));
      try
      {
        using HttpResponseMessage response = _client.Send(message, cancel.Token);
        responseCode = (long)response.StatusCode;
        using StreamReader reader = new StreamReader(response.Content.ReadAsStream(cancel.Token));
        downloadHandler.text = reader.ReadToEnd();
        if (response.IsSuccessStatusCode)
          result = Result.Success;
        else
        {
          result = Result.ProtocolError;
          error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
        }
      }
      catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException || e is IOException || e is UriFormatException || e is InvalidOperationException)
      {
        result = Result.ConnectionError;
        error = e.Message;
      }
      // In Unity the send returns at once and the request completes later; here the caller is
      // blocked for the whole exchange, up to the timeout.
      return new UnityWebRequestAsyncOperation(this);
    }

    public void Dispose()
    {
      _body = null;
      downloadHandler.text = null;
    }
  }
}
