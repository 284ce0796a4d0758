// Stand-in for the UniWebView plug-in: loads pages for real (a local file must exist, an HTTP page is fetched) and renders nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public delegate void PageFinishedDelegate(UniWebView webView, int statusCode, string url);
    public delegate void PageErrorReceivedDelegate(UniWebView webView, int errorCode, string errorMessage);
    public delegate void MessageReceivedDelegate(UniWebView webView, UniWebViewMessage message);

    public event PageFinishedDelegate OnPageFinished;
    public event PageErrorReceivedDelegate OnPageErrorReceived;
    public event MessageReceivedDelegate OnMessageReceived;

    int loads;

    public string Url { get; private set; }
    public bool Visible { get; private set; }
    /// <summary>The scripts the page was asked to run since it loaded, for the host to print.</summary>
    public List<string> Scripts { get; } = new List<string>();
    public RectTransform ReferenceRectTransform { get; set; }
    public Color BackgroundColor { get; set; }

    public void Load(string url)
    {
        var load = ++loads;
        Url = url;
        Scripts.Clear();
        Task.Run(async () =>
        {
            string failure = null;
            try
            {
                await UnityEngine.Http.GetBytes(url);
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
            Engine.Post(() =>
            {
                if (load != loads || !this) return;
                // The status here is always 200, and an error always -1 with the exception text,
                // whereas UniWebView reports the page's real codes.
                if (failure == null) OnPageFinished?.Invoke(this, 200, url);
                else OnPageErrorReceived?.Invoke(this, -1, failure);
            });
        });
    }

    public void Show()
    {
        Visible = true;
    }

    public void Hide()
    {
        Visible = false;
    }

    /// <summary>
    /// Does nothing in this stub; UniWebView resizes the native view to its frame.
    /// </summary>
    public void UpdateFrame() { }

    public void SetShowToolbar(bool show, bool animated, bool onlyForCurrent, bool adjustInset) { }

    public void SetBouncesEnabled(bool enabled) { }

    /// <summary>
    /// The completion handler is never called here; UniWebView calls it with the script's result.
    /// </summary>
    public void EvaluateJavaScript(string jsString, Action<string> completionHandler)
    {
        Scripts.Add(jsString);
    }

    /// <summary>The page sends a message by going to a uniwebview:// address (host).</summary>
    public void ReceiveMessage(string url)
    {
        OnMessageReceived?.Invoke(this, new UniWebViewMessage(url));
    }
}

/// <summary>A uniwebview://Path?key=value&amp;... address taken apart, values URL-decoded.</summary>
public class UniWebViewMessage
{
    public UniWebViewMessage(string rawMessage)
    {
        var rest = rawMessage.Substring(rawMessage.IndexOf("://", StringComparison.Ordinal) + 3);
        var query = rest.IndexOf('?');
        Path = Uri.UnescapeDataString(query < 0 ? rest : rest.Substring(0, query)).TrimEnd('/');
        Args = (query < 0 ? string.Empty : rest.Substring(query + 1)).Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(kv => kv.Split('=', 2))
            .ToDictionary(kv => Uri.UnescapeDataString(kv[0]), kv => kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : string.Empty);
    }

    public string Path { get; }
    public Dictionary<string, string> Args { get; }
}

public static class UniWebViewHelper
{
    public static string StreamingAssetURLForPath(string path)
    {
        return new Uri(System.IO.Path.Combine(Application.streamingAssetsPath, path)).AbsoluteUri;
    }
}
