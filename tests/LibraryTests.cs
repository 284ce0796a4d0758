/*
 * Calls the Lip request classes directly against the test server and turns each reply observable
 * into a value or an exception with Call. It also checks local pieces: the settings repository,
 * the date converter, bundle loading and the decryption proxy. Call and Get poll with Until rather
 * than waiting on the result. Tests that change process-wide state, network reachability or the
 * LIP_API_SERVER variable, set it back before they finish.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Linq;
using Lip;
using Newtonsoft.Json;
using UniRx;
using Xunit;

/// <summary>The Lip calls against the server stand-in, the settings file, the date format, bundles and the proxy.</summary>
public class LibraryTests : AppTest
{
    /// <summary>
    /// Subscribes and polls until a value or an error arrives; the type name labels the wait. An
    /// error is rethrown as it came, and otherwise the response's Content is returned.
    /// </summary>
    static T Call<T>(IObservable<RestResponse<T>> request)
    {
        RestResponse<T> response = null;
        Exception error = null;
        request.Subscribe(r => response = r, e => error = e);
        Until(() => response != null || error != null, typeof(T).FullName);
        if (error != null) throw error;
        return response.Content;
    }

    [Fact]
    public void TheAccountCallsMapTheServersStatesToExceptions()
    {
        // Offline gives RestNoNetworkException, and online with no login
        // RestUnauthorizedException. After LoginNewUser, auto-login returns that user's Identify.
        UnityEngine.Application.internetReachability = UnityEngine.NetworkReachability.NotReachable;
        Assert.Throws<RestNoNetworkException>(() => Call(AutoLogin.RequestAsync()));
        UnityEngine.Application.internetReachability = UnityEngine.NetworkReachability.ReachableViaLocalAreaNetwork;
        Assert.Throws<RestUnauthorizedException>(() => Call(AutoLogin.RequestAsync()));
        var identify = LoginNewUser();
        var me = Call(AutoLogin.RequestAsync());
        Assert.Equal(identify, me.Identify);
        Assert.NotNull(me.CustomerID);

        // The 25-character nickname is refused with RestNGException, while a short one is stored
        // and read back as Nicname.
        Assert.Throws<RestNGException>(() => Call(ChangeNickname.RequestAsync("a name longer than twenty")));
        Call(ChangeNickname.RequestAsync("Nick"));
        Assert.Equal("Nick", Call(AutoLogin.RequestAsync()).Nicname);

        // A wrong current password is refused; the right one changes it to efgh5678, which the
        // later steps use.
        Assert.Throws<RestNGException>(() => Call(ChangePassword.RequestAsync("wrong1234", "efgh5678")));
        Call(ChangePassword.RequestAsync("abcd1234", "efgh5678"));

        // The code for the new address is read from the server's log line. A wrong code gives
        // RestInvalidException, and the right one moves the account, so logging in with the new
        // address and password works.
        var address = $"m{Guid.NewGuid().ToString("N").Substring(0, 8)}@example.com";
        Assert.True(Call(ChangeMailGenerateCode.RequestAsync(address)).isPassword);
        var code = Regex.Match(Log, $@"code for {Regex.Escape(address)}: (\d+)").Groups[1].Value;
        var confirm = new ChangeMailRegister.Request { Identify = identify, Password = "efgh5678", PasswordNumber = "x" };
        Assert.Throws<RestInvalidException>(() => Call(ChangeMailRegister.RequestAsync(confirm)));
        confirm.PasswordNumber = code;
        Call(ChangeMailRegister.RequestAsync(confirm));
        Assert.NotNull(Call(Login.RequestAsync(new Login.Request { UserName = address, Password = "efgh5678" })).Identify);
    }

    [Fact]
    public void TheVersionCheckGivesTheStorePageAndIgnoresErrorStates()
    {
        // Version 0 gets the store URL and version 1 an empty one.
        Assert.Equal(server.BaseUrl + "store", Call(CheckVersion.RequestAsync(new CheckVersion.Request { Version = "0" })).Url);
        Assert.Equal("", Call(CheckVersion.RequestAsync(new CheckVersion.Request { Version = "1" })).Url);

        // A listener on a free port answers one request with State NG. With LIP_API_SERVER pointed
        // at it, the check yields a null Url rather than an error. The finally block points the
        // variable back at the test server for later calls.
        var url = $"http://localhost:{FreePort()}/";
        using (var failing = new HttpListener { Prefixes = { url } })
        {
            failing.Start();
            failing.GetContextAsync().ContinueWith(t =>
            {
                t.Result.Response.OutputStream.Write(System.Text.Encoding.UTF8.GetBytes("{\"State\":\"NG\"}"));
                t.Result.Response.Close();
            });
            Environment.SetEnvironmentVariable("LIP_API_SERVER", url);
            try
            {
                Assert.Null(Call(CheckVersion.RequestAsync(new CheckVersion.Request { Version = "1" })).Url);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LIP_API_SERVER", server.BaseUrl);
            }
        }
    }

    [Fact]
    public void TheSettingsFileIsStoredUpdatedOnlyOnChangeAndCleared()
    {
        var settings = SettingDataRepository.Instance;
        Assert.True(settings.Store(new SettingData { AgreedLicenseVersion = 3 }));
        Assert.Equal(3, settings.Refresh().AgreedLicenseVersion);
        Assert.True(settings.Update(new SettingData { AgreedLicenseVersion = 3 }));
        // A lambda that hands the data back unchanged reports no change, while one that sets a
        // flag reports a change and the flag persists.
        Assert.False(settings.Update(d => d));
        Assert.True(settings.Update(d => { d.AllowAirStreaming = true; }));
        Assert.True(settings.Refresh().AllowAirStreaming);
        // Updating with a fresh SettingData brings the flag back to false, and Clear after a Store
        // brings the version back to 0.
        Assert.True(settings.Update(new SettingData()));
        Assert.False(settings.Refresh().AllowAirStreaming);
        settings.Store(new SettingData { AgreedLicenseVersion = 4 });
        Assert.True(settings.Clear());
        Assert.Equal(0, settings.Refresh().AgreedLicenseVersion);
    }

    /// <summary>
    /// Holds one nullable date, written and read through the converter under test.
    /// </summary>
    public class Stamp
    {
        [JsonConverter(typeof(DatetimeConverter))]
        public DateTime? At { get; set; }
    }

    [Fact]
    public void DatesAreWrittenAndReadInTheServersFormat()
    {
        // The date is written as year/month/day hour:minute:second with leading zeros and reads
        // back as the same local time. Text that isn't a date reads as null rather than throwing.
        var json = JsonConvert.SerializeObject(new Stamp { At = new DateTime(2020, 1, 2, 3, 4, 5) });
        Assert.Equal("{\"At\":\"2020/01/02 03:04:05\"}", json);
        var read = JsonConvert.DeserializeObject<Stamp>(json).At.Value;
        Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), read);
        Assert.Equal(DateTimeKind.Local, read.Kind);
        Assert.Null(JsonConvert.DeserializeObject<Stamp>("{\"At\":\"no date\"}").At);
    }

    [Fact]
    public void ABundleLoadsPlainButNotEncryptedWithoutItsKey()
    {
        var folder = Path.Combine(DeviceInfoService.ContentsPath, "c11asset");
        Directory.CreateDirectory(folder);
        // The bundle file is a zip with one mp3 entry. Loading it by name gives an AudioClip for
        // that path, while the same bundle named with a Ccid, whose key isn't held, loads as null.
        using (var zip = ZipFile.Open(Path.Combine(folder, "c11asset"), ZipArchiveMode.Create)) zip.CreateEntry("assets/audio/11/mic1.mp3");
        var bundle = BundleUtil.Load(new BundleInfo { Name = "c11asset/c11asset" });
        Assert.NotNull(bundle.LoadAssetAsync("assets/audio/11/mic1.mp3").asset as UnityEngine.AudioClip);
        Assert.Null(BundleUtil.Load(new BundleInfo { Name = "c11asset/c11asset", Ccid = "c11data" }));
    }

    /// <summary>
    /// Sends a GET and polls until it completes, then returns the status and the body; the body is
    /// read with .Result once the response is in.
    /// </summary>
    static (HttpStatusCode, byte[]) Get(string url)
    {
        using var http = new HttpClient();
        var task = http.GetAsync(url);
        Until(() => task.IsCompleted, url);
        return (task.Result.StatusCode, task.Result.Content.ReadAsByteArrayAsync().Result);
    }

    [Fact]
    public void TheProxyDecryptsWithItsCallersKeyPassesPlainBytesAndRefusesOtherPathsAndFailedReads()
    {
        var folder = Path.Combine(DeviceInfoService.ContentsPath, "proxy");
        Directory.CreateDirectory(folder);
        var data = new byte[100];
        new Random(1).NextBytes(data);
        // Aes.Create defaults to CBC with PKCS7 padding, so the 100 bytes encrypt to 112. With the
        // 16-byte IV in front, secret.bin holds 128 bytes, the layout the proxy is shown here to
        // read.
        var key = RandomNumberGenerator.GetBytes(16);
        var iv = RandomNumberGenerator.GetBytes(16);
        using (var aes = Aes.Create())
        using (var encryptor = aes.CreateEncryptor(key, iv))
        {
            var sealed_ = encryptor.TransformFinalBlock(data, 0, data.Length);
            File.WriteAllBytes(Path.Combine(folder, "secret.bin"), iv.Concat(sealed_).ToArray());
        }
        File.WriteAllBytes(Path.Combine(folder, "plain.bin"), data);
        var baseUrl = new Uri(folder + "/").AbsoluteUri;

        using (var proxy = new DecryptionProxy(key, baseUrl))
        {
            proxy.Start();
            // With the key, secret.bin comes back as the original 100 bytes.
            Assert.Equal(data, Get(proxy.Url + "secret.bin").Item2);
        }
        using (var proxy = new DecryptionProxy(null, baseUrl))
        {
            var url = proxy.Start();
            Assert.Equal(data, Get(url + "plain.bin").Item2);
            // Without a key plain.bin passes through unchanged, and a path outside the proxy's
            // base gives 404.
            Assert.Equal(HttpStatusCode.NotFound, Get(url.Substring(0, url.Length - 17) + "other/plain.bin").Item1);
        }
        using (var proxy = new DecryptionProxy(null, server.BaseUrl + "files/c10illust/"))
        {
            var url = proxy.Start();
            // Against the server's files, a segment the server lacks gives 404 and an existing one
            // gives 200.
            Assert.Equal(HttpStatusCode.NotFound, Get(url + "seg99.ts").Item1);
            Assert.Equal(HttpStatusCode.OK, Get(url + "seg0.ts").Item1);
        }
    }
}
