/*
 * Collects static helpers: listing and deleting downloaded content files, tagged Unity logging,
 * hex conversion of byte arrays, small sequence helpers, and name or predicate searches along a
 * GameObject's hierarchy via Unity.Linq.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Linq;
using UnityEngine;
using ZXing;
using UnityEngine.Networking;


public static class Util
{
    public static IEnumerable<string> EnumerateDownloadedFiles()
    {
        // Lists every file in ContentsPath and all its subfolders; the folders themselves are not
        // returned.
        return Directory.EnumerateFiles(Lip.DeviceInfoService.ContentsPath, "*", SearchOption.AllDirectories);
    }

    /// <summary>
    /// Runs as a coroutine that yields one frame per file, so the work is spread out. A file that
    /// cannot be deleted is logged and skipped, and the folders remain. The count in the log line
    /// walks the tree an extra time.
    /// </summary>
    public static IEnumerator DeleteDownloadedFiles()
    {
        $"remove files on {Lip.DeviceInfoService.ContentsPath}, {EnumerateDownloadedFiles().Count()} files".Log();
        foreach (var file in EnumerateDownloadedFiles())
        {
            try
            {
                $"remove {file}".Log();
                File.Delete(file);
            }
            catch (Exception ex)
            {
                ex.Warn();
            }
            yield return null;
        }
    }

    public static void Log(this string msg)
    {
        Debug.Log($"[Log] {msg}");
    }

    public static void Warn(this string msg)
    {
        Debug.LogWarning($"[Warn] {msg}");
    }

    public static void Warn(this Exception ex)
    {
        Debug.LogWarning($"[Warn] {ex.Message}");
        // Logs the message as a warning, then the full exception with its stack trace.
        Debug.LogException(ex);
    }

    public static byte[] FromHex(this string hex)
    {
        // Reads two characters at each even index, so ff0a gives {255, 10}; an odd length makes
        // the last Substring throw.
        return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
    }

    public static string ToHex(this byte[] bin)
    {
        // Writes each byte as two lowercase hex digits, so {255, 10} gives ff0a, the inverse of
        // FromHex.
        return string.Join(string.Empty, bin.Select(b => b.ToString("x02")));
    }

    /// <summary>
    /// Runs act on every element right away, then returns the same sequence, which a caller
    /// enumerating it again walks anew.
    /// </summary>
    public static IEnumerable<T> Each<T>(this IEnumerable<T> self, Action<T> act)
    {
        foreach (var e in self)
            act(e);
        return self;
    }

    public static IEnumerable<TR> Map<T, TR>(this IEnumerable<T> self, Func<T, TR> func)
    {
        return self.Select(func);
    }

    public static GameObject FindDescendants(this GameObject self, string name)
    {
        // Returns the first match, or null if there is none.
        return self.Descendants().FirstOrDefault(o => o.name == name);
    }

    public static GameObject FindDescendants(this GameObject self, Func<GameObject, bool> cond)
    {
        return self.Descendants().FirstOrDefault(cond);
    }

    public static GameObject FindAncestors(this GameObject self, string name)
    {
        return self.Ancestors().FirstOrDefault(o => o.name == name);
    }

    public static GameObject FindAncestors(this GameObject self, Func<GameObject, bool> cond)
    {
        return self.Ancestors().FirstOrDefault(cond);
    }
}
