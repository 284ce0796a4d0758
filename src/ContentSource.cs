/*
 * Fetches a file by path relative to a base URL, sending an optional cookie header, and optionally
 * decrypts the bytes before passing them on. The request is started on the main thread and
 * decryption runs on the thread pool. The result arrives as a single value, which is null when
 * decryption is on and fails.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;
using UniRx;

internal class ContentSource {
	private Uri baseUrl;
	private Dictionary<string, string> header;
	private Func<byte[], ICryptoTransform> getDecryptor;
	/// <summary>
	/// getDecryptor may be null, which turns decryption off; it is given the IV and must return a
	/// decryptor with the key already bound.
	/// </summary>
	public ContentSource(string baseUrl, Func<byte[], ICryptoTransform> getDecryptor, string cookie) {
		this.baseUrl = new Uri(baseUrl);
		this.getDecryptor = getDecryptor;

		header = new Dictionary<string, string>();
		if (cookie != null) {
			header["Cookie"] = cookie;
		}
	}

	public IObservable<byte[]> Read(string path) {
		return Observable.Return(new Uri(baseUrl, path))
			.ObserveOnMainThread()
			.ContinueWith(url => ObservableWWW.GetAndGetBytes(url.AbsoluteUri, header))
			.ObserveOn(Scheduler.ThreadPool)
			.Select(data => {
				// With decryption off, the downloaded bytes pass through as they are, even if
				// null.
				if (getDecryptor == null) {
					return data;
				} else if (data == null || data.Length < 32) {
					return null;
				}
				try {
					using (var content = new MemoryStream(data)) {
						var iv = new byte[16];
						content.Read(iv, 0, iv.Length);

						using (var decryptor = getDecryptor(iv))
						using (var cryptoStream = new CryptoStream(content, decryptor, CryptoStreamMode.Read))
						using (var cryptoReader = new BinaryReader(cryptoStream)) {
							// For example, 48 bytes leaves 32 of ciphertext, and padding removal
							// makes ReadBytes return fewer.
							return cryptoReader.ReadBytes((int)content.Length - 16);
						}
					}
				} catch (Exception exception) {
					Util.Warn(exception);
					return null;
				}
			});
	}
}
