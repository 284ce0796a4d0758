/*
 * Loads an asset bundle from the device contents folder, first unloading every loaded bundle and
 * its assets. When a content id is set, the file is decrypted in memory with the raw key fetched
 * for that id; otherwise it is loaded straight from disk.
 */
using System;
using UnityEngine;
using System.IO;
using System.Security.Cryptography;
using Lip;

internal static class BundleUtil {
	public static AssetBundle Load(this BundleInfo info) {
		AssetBundle.UnloadAllAssetBundles(true);
		if (info.Ccid != null) {
			try {
				var key = ContentKeysDataRepository.GetRawKey(info.Ccid, CredentialDataRepository.GetDecryptor());
				using (var content = new FileStream(info.FilePath, FileMode.Open, FileAccess.Read))
				using (var crypto = new AesCryptoServiceProvider()) {
					crypto.BlockSize = 128;
					crypto.KeySize = 128;
					crypto.Mode = CipherMode.CBC;
					crypto.Padding = PaddingMode.PKCS7;

					// The file begins with a 16-byte IV and the rest is AES-128-CBC ciphertext
					// with PKCS7 padding, so the IV must be read before the decryptor is built.
					var iv = new byte[16];
					content.Read(iv, 0, iv.Length);

					using (var decryptor = crypto.CreateDecryptor(key, iv))
					using (var cryptoStream = new CryptoStream(content, decryptor, CryptoStreamMode.Read))
					using (var cryptoReader = new BinaryReader(cryptoStream)) {
						// The count is the file length minus the IV; ReadBytes stops at the end of
						// the stream, so padding removal just yields fewer bytes.
						return AssetBundle.LoadFromMemory(cryptoReader.ReadBytes((int)content.Length - 16));
					}
				}
			} catch (Exception exception) {
				// Any exception from key lookup, file reading or decryption is logged, and the
				// caller gets null instead of a bundle.
				Util.Warn(exception);
				return null;
			}
		}
		// Without a content id the file is treated as an unencrypted bundle.
		return AssetBundle.LoadFromFile(info.FilePath);
	}
}
