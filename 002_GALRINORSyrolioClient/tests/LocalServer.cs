/*
 * The constructor picks a free loopback port, starts the listener and launches the serving loop
 * without awaiting it. Dispose closes the listener, which ends that loop.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace GALRINOR.Syrolio.Client.Tests;

/// <summary>
/// An HTTP server on 127.0.0.1 for the client under test: it keeps the last request it got and
/// answers every request with the status and body that the test handed it.
/// </summary>
internal sealed class LocalServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly int _status;
    private readonly string _body;

    public LocalServer(int status, string body)
    {
        _status = status;
        _body = body;
        // Binding a TcpListener to port 0 lets the system pick a free port, which is released
        // again for HttpListener to take.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseUrl = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(BaseUrl + "/");
        _listener.Start();
        // Not awaited: the constructor returns while the loop waits for requests.
        _ = ServeAsync();
    }

    public string BaseUrl { get; }
    public string? Method { get; private set; }
    public string? Path { get; private set; }
    public string? Authorization { get; private set; }
    public string? RequestBody { get; private set; }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }

            using (var reader = new StreamReader(context.Request.InputStream))
            {
                RequestBody = await reader.ReadToEndAsync();
            }
            // These are set before the response is written, so a test can read them once the
            // client has its reply; each request overwrites the previous values.
            Method = context.Request.HttpMethod;
            Path = context.Request.Url!.AbsolutePath;
            Authorization = context.Request.Headers["Authorization"];

            var bytes = Encoding.UTF8.GetBytes(_body);
            context.Response.StatusCode = _status;
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
