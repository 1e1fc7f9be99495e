// Stand-in for the command server at commands.example: keeps the latest command for each device ID and
// app, and serves the files of a folder (the picture that DetectInternetSpeed downloads).
// usage: dotnet run --project stubs/CommandServer -- <port> [folder]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

public class CommandServer
{
    public readonly ConcurrentDictionary<string, string> commands = new ConcurrentDictionary<string, string>();
    public readonly ConcurrentDictionary<string, bool> inactive = new ConcurrentDictionary<string, bool>();
    readonly HttpListener listener = new HttpListener();
    readonly string folder;

    static void Main(string[] args)
    {
        new CommandServer(int.Parse(args[0]), args.Length > 1 ? args[1] : ".");
        Thread.Sleep(Timeout.Infinite);
    }

    public CommandServer(int port, string folder)
    {
        this.folder = Path.GetFullPath(folder);
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("Command server on http://127.0.0.1:" + port + "/, serving " + this.folder);
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop() { listener.Close(); }

    void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception) { return; }
            using (HttpListenerResponse response = context.Response)
            {
                byte[] body = Answer(context.Request, response);
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
        }
    }

    byte[] Answer(HttpListenerRequest request, HttpListenerResponse response)
    {
        string path = request.Url.AbsolutePath;
        string[] parts = path.Trim('/').Split('/');
        string key = parts.Length == 3 ? parts[1] + "/" + parts[2] : null;
        string command;
        switch (key == null ? "" : parts[0])
        {
            case "getLatestCommand":
                return Json(commands.TryGetValue(key, out command) ? JsonSerializer.Serialize(new { command }) : "{}");
            case "clearLatestCommand":
                commands.TryRemove(key, out command);
                return Json("{}");
            case "setInactive":
                inactive[key] = true;
                Console.WriteLine("Inactive: " + key);
                return Json("{}");
            case "setLatestCommand":
                using (StreamReader reader = new StreamReader(request.InputStream)) commands[key] = reader.ReadToEnd();
                Console.WriteLine("Queued for " + key + ": " + commands[key]);
                return Json("{}");
        }
        string file = Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(path).TrimStart('/')));
        if (file.StartsWith(folder) && File.Exists(file)) return File.ReadAllBytes(file);
        response.StatusCode = 404;
        return new byte[0];
    }

    static byte[] Json(string json) { return Encoding.UTF8.GetBytes(json); }
}
