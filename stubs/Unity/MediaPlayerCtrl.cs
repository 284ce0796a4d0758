// Stand-in for Easy Movie Texture's MediaPlayerCtrl: reads the media for real and runs its clock with frame time; it renders nothing.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    public enum MEDIAPLAYER_STATE { NOT_READY, READY, END, PLAYING, PAUSED, STOPPED, ERROR }

    MEDIAPLAYER_STATE state = MEDIAPLAYER_STATE.NOT_READY;
    int duration, loads;
    float position;

    /// <summary>Reads an HLS playlist and its segments over HTTP, or a local mp4 (a bare name lies in StreamingAssets).</summary>
    public void Load(string url)
    {
        var load = ++loads;
        state = MEDIAPLAYER_STATE.NOT_READY;
        duration = 0;
        position = 0;
        Task.Run(async () =>
        {
            try
            {
                var ms = await Measure(url);
                Engine.Post(() =>
                {
                    if (load != loads) return;
                    duration = ms;
                    state = MEDIAPLAYER_STATE.READY;
                });
            }
            catch (Exception e)
            {
                Engine.Post(() =>
                {
                    Debug.LogWarning($"MediaPlayerCtrl: {url}: {e.Message}");
                    if (load == loads) state = MEDIAPLAYER_STATE.ERROR;
                });
            }
        });
    }

    static async Task<int> Measure(string url)
    {
        if (url.StartsWith("http"))
        {
            var lines = Encoding.UTF8.GetString(await Http.GetBytes(url)).Split('\n').Select(l => l.Trim()).ToList();
            var seconds = lines.Where(l => l.StartsWith("#EXTINF:")).Sum(l => double.Parse(l.Substring(8).Split(',')[0], System.Globalization.CultureInfo.InvariantCulture));
            foreach (var segment in lines.Where(l => l.Length > 0 && !l.StartsWith("#")))
                await Http.GetBytes(new Uri(new Uri(url), segment).AbsoluteUri);
            return (int)(seconds * 1000);
        }
        var path = url.StartsWith("file://") ? new Uri(url).LocalPath : Path.Combine(Application.streamingAssetsPath, url);
        return MovieDuration(await File.ReadAllBytesAsync(path));
    }

    /// <summary>The duration in ms from the mp4's mvhd box (version 0 or 1).</summary>
    static int MovieDuration(byte[] mp4)
    {
        var at = Enumerable.Range(4, mp4.Length - 8).First(i => mp4[i] == 'm' && mp4[i + 1] == 'v' && mp4[i + 2] == 'h' && mp4[i + 3] == 'd') + 4;
        Func<int, int, long> read = (offset, size) => Enumerable.Range(offset, size).Aggregate(0L, (v, i) => (v << 8) | mp4[i]);
        var v1 = mp4[at] == 1;
        var scale = read(at + (v1 ? 20 : 12), 4);
        var length = read(at + (v1 ? 24 : 16), v1 ? 8 : 4);
        return (int)(length * 1000 / scale);
    }

    public void Play()
    {
        if (state != MEDIAPLAYER_STATE.NOT_READY && state != MEDIAPLAYER_STATE.ERROR && position < duration) state = MEDIAPLAYER_STATE.PLAYING;
    }

    public void Pause()
    {
        if (state == MEDIAPLAYER_STATE.PLAYING) state = MEDIAPLAYER_STATE.PAUSED;
    }

    public void SeekTo(int ms)
    {
        if (duration > 0) position = Math.Max(0, Math.Min(duration, ms));
    }

    public int GetSeekPosition() => (int)position;
    public int GetDuration() => duration;
    public MEDIAPLAYER_STATE GetCurrentState() => state;

    /// <summary>
    /// Empty here, where the real player sets its audio volume.
    /// </summary>
    public void SetVolume(float volume) { }

    void Update()
    {
        if (state != MEDIAPLAYER_STATE.PLAYING) return;
        position = Math.Min(duration, position + Time.deltaTime * 1000);
        if (position >= duration) state = MEDIAPLAYER_STATE.END;
    }
}
