// Stand-in for the app's sign-in, catalogue and licence server: users in memory, every answer computed from the request, loopback only.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Server;

public sealed class ApiServer : IDisposable
{
    static readonly Regex MailAddress = new(@"^[A-Za-z0-9._-]+@[A-Za-z0-9-]+(\.[A-Za-z0-9-]+)+$");
    const int Segments = 3;
    static readonly string[] UserEndpoints = { "autologin", "user/change/email/generate", "user/change/email/confirm", "user/change/nicname", "user/change/password", "serial/register", "content/keys" };

    class User
    {
        public string Password, Nicname;
        public long CustomerID;
        public readonly HashSet<string> Devices = new();
    }

    readonly HttpListener listener = new();
    readonly int minVersion;
    readonly Dictionary<string, User> users = new();
    readonly Dictionary<string, string> codes = new();
    readonly Dictionary<string, string> identifies = new();
    readonly Dictionary<string, string> newAddresses = new();
    readonly Dictionary<string, byte[]> layout = new();
    readonly HashSet<string> trials = new();
    readonly JArray catalogue = new();
    long customers;

    /// <summary>Every trial item is an HLS playlist of a few blank segments, made here at start.</summary>
    public ApiServer(int port, int minVersion = 1)
    {
        this.minVersion = minVersion;
        BaseUrl = $"http://localhost:{port}/";
        listener.Prefixes.Add(BaseUrl);
        var playlist = new StringBuilder("#EXTM3U\n#EXT-X-TARGETDURATION:2\n");
        for (var i = 0; i < Segments; i++)
        {
            playlist.Append($"#EXTINF:2.0,\nseg{i}.ts\n");
            layout[$"seg{i}.ts"] = new byte[64 * 1024];
        }
        layout["stream.m3u8"] = Encoding.UTF8.GetBytes(playlist.Append("#EXT-X-ENDLIST\n").ToString());
        foreach (var story in new[] { 1, 2 })
        {
            for (var chapter = 0; chapter <= 4; chapter++) catalogue.Add(Describe(story * 10 + chapter));
        }
    }

    public string BaseUrl { get; }

    /// <summary>Trials (chapter 0) have a blank asset and are served; chapters are described only.</summary>
    JObject Describe(int number)
    {
        var trial = number % 10 == 0;
        JObject Item(string kind, bool served)
        {
            var id = $"c{number}{kind}";
            if (served && trial) trials.Add(id);
            var names = served ? layout.Keys.ToList() : new List<string>();
            return new JObject { ["ContentID"] = id, ["Size"] = names.Sum(n => layout[n].Length), ["Files"] = new JArray(names) };
        }
        var asset = trial
            ? new JObject { ["ContentID"] = "", ["Size"] = 0, ["Files"] = new JArray() }
            : new JObject { ["ContentID"] = $"c{number}asset", ["Size"] = 1 << 20, ["Files"] = new JArray($"c{number}asset") };
        return new JObject
        {
            ["Number"] = number,
            ["Data"] = Item("data", false),
            ["Illust"] = Item("illust", true),
            ["Sound"] = Item("sound", true),
            ["Vr"] = Item("vr", true),
            ["Asset"] = asset,
        };
    }

    public void Start()
    {
        listener.Start();
        Task.Run(Loop);
    }

    public void Dispose()
    {
        listener.Close();
    }

    async Task Loop()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                Handle(context);
                context.Response.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine($"{context.Request.Url?.AbsolutePath} failed: {e.Message}");
                context.Response.Abort();
            }
        }
    }

    void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        var path = request.Url!.AbsolutePath.Trim('/');
        int status;
        string type;
        byte[] data;
        if (request.HttpMethod == "POST")
        {
            var text = new StreamReader(request.InputStream).ReadToEnd();
            var answer = Answer(path, JObject.Parse(text.Length > 0 ? text : "{}"));
            (status, type, data) = answer == null ? (404, "text/plain", Array.Empty<byte>()) : (200, "application/json", Encoding.UTF8.GetBytes(answer.ToString()));
            Console.WriteLine($"POST /{path} -> {answer?["State"] ?? "404"}");
        }
        else
        {
            (status, type, data) = Page(path, request.QueryString["Identify"]);
            Console.WriteLine($"GET /{path} -> {status}");
        }
        context.Response.StatusCode = status;
        context.Response.ContentType = type;
        context.Response.ContentLength64 = data.Length;
        context.Response.OutputStream.Write(data);
    }

    static JObject State(string state, JObject content = null)
    {
        content ??= new JObject();
        content["State"] = state;
        return content;
    }

    static bool GoodPassword(string password)
    {
        return password.Length >= 8 && password.Any(char.IsAsciiLetter) && password.Any(char.IsAsciiDigit);
    }

    /// <summary>Stands in for the mail: the code is printed.</summary>
    JObject Generate(string address)
    {
        if (!MailAddress.IsMatch(address)) return State("Invalid");
        if (users.ContainsKey(address)) return State("NG");
        codes[address] = Random.Shared.Next(1000000).ToString("D6");
        Console.WriteLine($"code for {address}: {codes[address]}");
        return State("OK");
    }

    string NewIdentify(string userName)
    {
        var identify = Guid.NewGuid().ToString("N");
        identifies[identify] = userName;
        return identify;
    }

    JObject Answer(string path, JObject body)
    {
        string Str(string key) => (string)body[key] ?? string.Empty;
        switch (path)
        {
            case "version":
                return State("OK", new JObject { ["Url"] = int.TryParse(Str("Version"), out var v) && v < minVersion ? BaseUrl + "store" : "" });
            case "user/signup/generate":
                return Generate(Str("UserName"));
            case "user/signup/confirm":
                if (!codes.TryGetValue(Str("UserName"), out var code) || code != Str("PasswordNumber")) return State("Invalid");
                if (!GoodPassword(Str("Password"))) return State("NG");
                codes.Remove(Str("UserName"));
                users[Str("UserName")] = new User { Password = Str("Password"), Nicname = Str("Nicname"), CustomerID = ++customers };
                return State("OK", new JObject { ["Identify"] = NewIdentify(Str("UserName")) });
            case "login":
                return users.TryGetValue(Str("UserName"), out var known) && known.Password == Str("Password")
                    ? State("OK", new JObject { ["Identify"] = NewIdentify(Str("UserName")) })
                    : State("NG");
            case "contents":
                return State("OK", new JObject { ["Contents"] = catalogue });
            case "content/url":
                // Only the trials are free; anything else is licensed content, and this server licenses nothing.
                var id = Str("ContentID");
                if (!trials.Contains(id)) return State("NoAuth");
                return State("OK", new JObject
                {
                    ["ContentsID"] = id,
                    ["FileList"] = new JArray(layout.Keys),
                    ["Uri"] = $"{BaseUrl}files/{id}" + ((int?)body["Type"] == 1 ? "/" : ""),
                    ["Cookie"] = $"session={Guid.NewGuid():N}",
                });
        }
        if (!UserEndpoints.Contains(path)) return null;
        var identify = Str("Identify");
        if (!identifies.TryGetValue(identify, out var name)) return State("NoAuth");
        var user = users[name];
        switch (path)
        {
            case "autologin":
                user.Devices.Add(Str("DeviceID"));
                return State("OK", new JObject { ["CustomerID"] = user.CustomerID, ["Nicname"] = user.Nicname, ["Identify"] = identify });
            case "user/change/email/generate":
                var generated = Generate(Str("mailaddress"));
                if ((string)generated["State"] == "OK") newAddresses[identify] = Str("mailaddress");
                generated["isPassword"] = true;
                return generated;
            case "user/change/email/confirm":
                if (!newAddresses.TryGetValue(identify, out var address) || codes.GetValueOrDefault(address) != Str("PasswordNumber")) return State("Invalid");
                if (user.Password != Str("Password")) return State("NG");
                codes.Remove(address);
                newAddresses.Remove(identify);
                users.Remove(name);
                users[address] = user;
                foreach (var i in identifies.Where(kv => kv.Value == name).Select(kv => kv.Key).ToList()) identifies[i] = address;
                return State("OK");
            case "user/change/nicname":
                if (Str("nicname").Length > 20) return State("NG");
                user.Nicname = Str("nicname");
                return State("OK");
            case "user/change/password":
                if (user.Password != Str("oldpassword") || !GoodPassword(Str("newpassword"))) return State("NG");
                user.Password = Str("newpassword");
                return State("OK");
            case "serial/register":
                // The licence server's stand-in refuses every serial.
                return State("OK", new JObject { ["Results"] = new JArray(State("Invalid")) });
            default:
                // content/keys: it licenses nothing.
                return State("OK", new JObject { ["Keys"] = new JArray() });
        }
    }

    (int, string, byte[]) Page(string path, string identify)
    {
        static (int, string, byte[]) Html(string title, string body) =>
            (200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{title}</title></head><body><h1>{title}</h1>{body}</body></html>"));
        var parts = path.Split('/');
        switch (parts[0])
        {
            case "devices" when identify != null && identifies.TryGetValue(identify, out var name):
                return Html("Devices", "<ul>" + string.Concat(users[name].Devices.Select(d => $"<li>{WebUtility.HtmlEncode(d)}</li>")) + "</ul>");
            case "contacts":
                return Html("Contact", "<form><p><textarea name=\"message\"></textarea></p><button type=\"submit\">Send</button></form>");
            case "store":
                return Html("Update", "<p>A newer version of the app is needed. Please update it.</p>");
            case "files" when parts.Length == 3 && trials.Contains(parts[1]) && layout.TryGetValue(parts[2], out var file):
                return (200, parts[2].EndsWith(".m3u8") ? "application/vnd.apple.mpegurl" : "video/mp2t", file);
            default:
                return (404, "text/plain", Array.Empty<byte>());
        }
    }
}
