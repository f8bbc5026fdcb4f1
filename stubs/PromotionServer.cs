// Stand-in for the promotion server: answers every POST with the promotion list of a folder
// (list.txt) and serves that folder's files by name; records and prints what it receives.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;

public class PromotionServer
{
    public string folder;
    public readonly string url;
    /// <summary>Every form posted, and its events as (code, value).</summary>
    public readonly List<NameValueCollection> posts = new List<NameValueCollection>();
    public readonly List<(int code, string value)> events = new List<(int code, string value)>();
    readonly HttpListener listener = new HttpListener();
    readonly Func<int, string> eventName;

    public PromotionServer(string folder, Func<int, string> eventName)
    {
        this.folder = folder;
        this.eventName = eventName;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(Serve);
    }

    async Task Serve()
    {
        while (true)
        {
            var context = await listener.GetContextAsync();
            var body = context.Request.HttpMethod == "POST" ? Post(context.Request) : Get(context.Request.Url.AbsolutePath);
            if (body == null) context.Response.StatusCode = 404;
            context.Response.OutputStream.Write(body ?? new byte[0]);
            context.Response.Close();
        }
    }

    byte[] Post(HttpListenerRequest request)
    {
        var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
        var received = (form["event"] ?? "").Split('^', StringSplitOptions.RemoveEmptyEntries)
            .Select(e => e.Split('|')).Select(p => (int.Parse(p[0]), p.Length > 1 ? p[1] : "")).ToList();
        lock (events)
        {
            posts.Add(form);
            events.AddRange(received);
        }
        var list = Path.Combine(folder, "list.txt");
        Console.WriteLine("server: received " + string.Join(", ", received.Select(e => eventName(e.Item1) + " " + e.Item2)) + " | "
            + string.Join(" ", form.AllKeys.Where(k => k != "event").Select(k => k + "=" + form[k])) + (File.Exists(list) ? "; answers with list.txt" : ""));
        return File.Exists(list) ? File.ReadAllBytes(list) : new byte[0];
    }

    byte[] Get(string path)
    {
        var file = Path.Combine(folder, Path.GetFileName(path));
        Console.WriteLine("server: sends " + Path.GetFileName(path) + (File.Exists(file) ? "" : " (not found)"));
        return File.Exists(file) ? File.ReadAllBytes(file) : null;
    }
}
