// Stand-in for the studio's log service (FSPostService): a local HTTP listener on 127.0.0.1 that keeps each posted log submission.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

public static class LogService {
    const string Endpoint = "/FSPostService.svc/FSPost/requestlogssubmission";
    static HttpListener _listener;

    /// <summary>Host-side record: the JSON body of every submission taken, in order.</summary>
    public static readonly List<string> Submissions = new List<string>();

    /// <summary>Host hook: starts the listener on a free port (once) and returns its base address.</summary>
    public static string Start() {
        if (_listener != null) return Url;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        _listener = new HttpListener();
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _listener.BeginGetContext(OnRequest, _listener);
        return Url;
    }

    /// <summary>The base address of the last start; after Stop, posts to it are refused.</summary>
    public static string Url { get; private set; }

    /// <summary>Host hook: stops the listener (the service is down).</summary>
    public static void Stop() { _listener?.Close(); _listener = null; }

    static void OnRequest(IAsyncResult ar) {
        var listener = (HttpListener)ar.AsyncState;
        HttpListenerContext context;
        try { context = listener.EndGetContext(ar); listener.BeginGetContext(OnRequest, listener); }
        catch (Exception e) when (e is ObjectDisposedException || e is HttpListenerException) { return; }   // stopped
        string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
        bool taken = context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == Endpoint && body.StartsWith("{");
        if (taken) lock (Submissions) Submissions.Add(body);
        context.Response.StatusCode = taken ? 200 : 404;
        context.Response.ContentType = "application/json";
        byte[] answer = Encoding.UTF8.GetBytes(taken ? "{\"success\":true}" : "{\"success\":false}");
        context.Response.OutputStream.Write(answer, 0, answer.Length);
        context.Response.Close();
    }
}
