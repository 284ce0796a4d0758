using System;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using UniRx;

internal class DecryptionProxy : IDisposable {
	private AesCryptoServiceProvider crypto;
	private ContentSource source;
	private string host;
	private string prefix;
	private HttpListener listener;
	private Task loopTask;
	private bool alive = true;

	public DecryptionProxy(byte[] key, string baseUrl, string cookie = null) {
		crypto = new AesCryptoServiceProvider();
		crypto.BlockSize = 128;
		crypto.KeySize = 128;
		crypto.Mode = CipherMode.CBC;
		crypto.Padding = PaddingMode.PKCS7;

		listener = new HttpListener();
		Func<byte[], ICryptoTransform> getDecryptor = null;
		if (key != null) {
			// A null key leaves the factory null, so ContentSource passes content through without
			// decrypting it.
			getDecryptor = (byte[] iv) => crypto.CreateDecryptor(key, iv);
		}
		source = new ContentSource(baseUrl, getDecryptor, cookie);
	}

	public string Url {
		get {
			return this.host + this.prefix;
		}
	}

	public void Dispose() {
		alive = false;

		listener?.Stop();
		listener = null;

		crypto?.Dispose();
		crypto = null;
	}

	public string Start() {
		// Up to ten tries, each with a port from 10000 to 19999 and a 16-hex-character path
		// segment, so a taken port just leads to another try.
		var tryCount = 10;
		var random = new Random();
		while (this.host == null && tryCount-- > 0) {
			var port = 10000 + random.Next(10000);
			var name = Guid.NewGuid().ToString("N").Substring(0, 16);
			var uriPrefix = string.Format("http://127.0.0.1:{0}/{1}/", port, name);
			try {
				this.listener.Prefixes.Clear();
				this.listener.Prefixes.Add(uriPrefix);
				this.listener.Start();
				this.host = string.Format("http://127.0.0.1:{0}", port);
				this.prefix = string.Format("/{0}/", name);
			} catch (Exception ex) {
				Console.WriteLine(ex.Message);
			}
		}

		// Handles one request at a time on a pool thread while alive is set and a listener started.
		this.loopTask = Task.Run(() => {
			this.loop();
		});

		// If every try failed, host and prefix stay null and this returns an empty string.
		return this.host + prefix;
	}

	private void loop() {
		while (this.alive && this.host != null) {
			try {
				// Wait blocks until the request is finished, which keeps requests strictly one
				// after another; an exception is logged and the loop checks alive again.
				this.process().Wait();
			} catch (Exception ex) {
				Console.WriteLine(ex.Message);
				continue;
			}
		}
	}

	private async Task process() {
		var context = await this.listener.GetContextAsync();
		var request = context.Request;
		var response = context.Response;

		if (request.HttpMethod == "GET" && request.Url.AbsolutePath.StartsWith(this.prefix)) {
			// For example, prefix /ab12/ and path /ab12/seg1.ts give seg1.ts, which is then
			// resolved against the base URL.
			var path = request.Url.AbsolutePath.Substring(this.prefix.Length);

			byte[] buffer = null;
			try {
				if (string.IsNullOrWhiteSpace(path)) {
					buffer = await (source == null ? null : source.Read("stream.m3u8"));
				} else {
					buffer = await (source == null ? null : source.Read(path));
				}
			} catch (Exception ex) {
				Console.WriteLine(ex.Message);
			}

			if (buffer != null) {
				response.StatusCode = 200;
				response.ContentLength64 = buffer.Length;
				response.OutputStream.Write(buffer, 0, buffer.Length);
			}
		}
		// Anything with no body written ends as 404, including other methods, other prefixes, null
		// or empty results and failed fetches.
		if (response.ContentLength64 == 0) {
			response.StatusCode = 404;
		}
		response.Close();
	}
}
