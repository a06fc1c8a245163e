// Stands in for the game's receipt-validation server: on a free loopback port, it refuses every receipt ("false") and records what was posted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

public sealed class ReceiptServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    public readonly string Url;
    public readonly List<string> Posted = new List<string>();

    public ReceiptServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add(Url);
        listener.Start();
        listener.BeginGetContext(Answer, null);
    }

    void Answer(IAsyncResult ar)
    {
        HttpListenerContext c;
        try { c = listener.EndGetContext(ar); }
        catch (Exception) { return; }
        listener.BeginGetContext(Answer, null);
        using (var r = new StreamReader(c.Request.InputStream)) lock (Posted) Posted.Add(WebUtility.UrlDecode(r.ReadToEnd()));
        byte[] body = Encoding.UTF8.GetBytes("false");
        c.Response.OutputStream.Write(body, 0, body.Length);
        c.Response.Close();
    }

    public void Dispose()
    {
        listener.Close();
    }
}
