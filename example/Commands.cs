using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZXing;

namespace Example
{
    /// <summary>
    /// The typed commands: what the phone's user does (touches, keys, network, camera) and what the
    /// engine's editor would show (show).
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// Number of frames still to skip before the next command is run; only "wait" sets it and
        /// only Waiting counts it down.
        /// </summary>
        static int waitFrames;

        /// <summary>True while a wait command still holds the next frame's command back.</summary>
        public static bool Waiting()
        {
            // Each call spends one frame, so a count of 3 answers true three times and then false.
            if (waitFrames == 0) return false;
            waitFrames--;
            return true;
        }

        /// <summary>
        /// The invariant culture makes "0.5" parse the same on every locale; text that is not a
        /// number throws.
        /// </summary>
        static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        static T Active<T>(string name) where T : Component
        {
            // Objects that are inactive or lack a T are skipped, and when several objects share a
            // name the first match in AllObjects order wins; null means none.
            return Engine.AllObjects().Where(o => o.name == name && o.activeInHierarchy).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
        }

        /// <summary>Runs one command line; false for quit.</summary>
        public static bool Run(string line)
        {
            // Dropping empty entries means repeated spaces do not shift the arguments, and a blank
            // line does nothing but still returns true.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            // A missing argument becomes empty, so name lookups just report that nothing was
            // found.
            var arg = words.Length > 1 ? words[1] : string.Empty;
            switch (words[0])
            {
                case "show":
                    Console.Write(Show());
                    break;
                case "click":
                    var button = Active<Button>(arg);
                    if (button == null) Console.WriteLine($"no active button {arg}");
                    else Engine.Guard(button.onClick.Invoke);
                    break;
                case "toggle":
                    var toggle = Active<Toggle>(arg);
                    if (toggle == null) Console.WriteLine($"no active toggle {arg}");
                    else toggle.isOn = words.Length > 2 && words[2] == "on";
                    break;
                case "slide":
                    var slider = Active<Slider>(arg);
                    if (slider == null) Console.WriteLine($"no active slider {arg}");
                    else slider.value = Number(words[2]);
                    break;
                case "web":
                    var view = WebView();
                    // Each word after the second is split at its first '=' only, and only the
                    // value is percent-escaped, so "web close id=7 msg=a&b" gives the query
                    // "id=7&msg=a%26b"; a word without '=' gets an empty value.
                    var query = string.Join("&", words.Skip(2).Select(kv => kv.Split('=', 2)).Select(kv => kv[0] + "=" + Uri.EscapeDataString(kv.Length > 1 ? kv[1] : string.Empty)));
                    if (view == null) Console.WriteLine("no visible web view");
                    else Engine.Guard(() => view.ReceiveMessage($"uniwebview://{arg}?{query}"));
                    break;
                case "touch":
                    // Both x and y must be given.
                    Input.SetTouch(Number(words[1]), Number(words[2]));
                    break;
                case "release":
                    Input.ReleaseTouch();
                    break;
                case "select":
                    // First throws when the scene has no EventSystem; current is set as well, so
                    // code that reads EventSystem.current sees the same system that holds the
                    // selection.
                    var eventSystem = Engine.AllObjects().Select(o => o.GetComponent<EventSystem>()).First(e => e != null);
                    EventSystem.current = eventSystem;
                    eventSystem.SetSelectedGameObject(GameObject.Find(arg));
                    break;
                case "key":
                    // The name must match a KeyCode member exactly, e.g. "Escape"; other names
                    // throw.
                    Input.PressKey(Enum.Parse<KeyCode>(arg));
                    break;
                case "net":
                    // "wifi" means local network, "mobile" means carrier data, and any other word,
                    // or none, means not reachable.
                    Application.internetReachability = arg == "wifi" ? NetworkReachability.ReachableViaLocalAreaNetwork
                        : arg == "mobile" ? NetworkReachability.ReachableViaCarrierDataNetwork : NetworkReachability.NotReachable;
                    break;
                case "permit":
                    // Only "yes" grants the permission; anything else refuses it.
                    UniAndroidPermission.Answer = arg == "yes";
                    break;
                case "qr":
                    // The text is taken from the raw line after the first "qr" and trimmed, so
                    // spaces inside it survive, unlike the split words.
                    ShowQr(line.Substring(line.IndexOf("qr", StringComparison.Ordinal) + 2).Trim());
                    break;
                case "wait":
                    // Seconds become frames, truncated toward zero, at about 60 frames per second;
                    // a span shorter than one frame waits for none.
                    waitFrames = (int)(Number(arg) / Program.FrameTime);
                    break;
                case "scene":
                    Engine.LoadScene(arg);
                    break;
                case "quit":
                    // False tells the frame loop to stop.
                    return false;
                default:
                    // An unknown command is reported, but the loop goes on.
                    Console.WriteLine($"unknown command {words[0]}");
                    break;
            }
            return true;
        }

        /// <summary>The camera sees a QR code of the text.</summary>
        public static void ShowQr(string text)
        {
            // The writer is asked for a 300 by 300 image.
            var writer = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 300, Height = 300 } };
            var image = writer.Write(text);
            // Each pixel takes four bytes of the buffer; bytes 2, 1, 0 and 3 become red, green,
            // blue and alpha.
            var pixels = new Color32[image.Width * image.Height];
            for (var i = 0; i < pixels.Length; i++)
                pixels[i] = new Color32(image.Pixels[i * 4 + 2], image.Pixels[i * 4 + 1], image.Pixels[i * 4], image.Pixels[i * 4 + 3]);
            WebCamTexture.ShowFrame(pixels, image.Width, image.Height);
        }

        /// <summary>The web view on screen, if any.</summary>
        public static UniWebView WebView()
        {
            // Hidden web views are skipped, so null means none is on screen.
            return Engine.AllObjects().Select(o => o.GetComponent<UniWebView>()).FirstOrDefault(v => v != null && v.Visible);
        }

        /// <summary>The active objects as a tree with the state of their UI parts, then the visible web view.</summary>
        public static string Show()
        {
            var text = new StringBuilder();
            // Each root starts at depth 0, in Engine.Roots order.
            foreach (var root in Engine.Roots) Show(root, 0, text);
            var view = WebView();
            // The web view is listed after the tree, with every script it ran.
            if (view != null)
            {
                text.AppendLine($"web view: {view.Url}");
                foreach (var script in view.Scripts) text.AppendLine($"  ran: {script}");
            }
            return text.ToString();
        }

        static void Show(GameObject go, int depth, StringBuilder text)
        {
            // Returning here skips the whole subtree of an inactive object, of one whose name
            // starts with "_", and of a web view, which is listed separately.
            if (!go.activeInHierarchy || go.name.StartsWith("_") || go.GetComponent<UniWebView>() != null) return;
            // Two spaces of indent per level of depth.
            text.Append(new string(' ', depth * 2)).Append(go.name);
            // The position is printed only when it is not the origin.
            if (go.transform.position != Vector3.zero) text.Append($" at {go.transform.position}");
            if (go.GetComponent<Button>() != null) text.Append(" [button]");
            // Line breaks in the label become spaces so each object stays on one output line.
            if (go.GetComponent<Text>() is Text label && label.text.Length > 0) text.Append($" \"{label.text.Replace("\r\n", " ").Replace("\n", " ")}\"");
            if (go.GetComponent<Image>() is Image image)
            {
                // A disabled image shows as hidden; an enabled one with a red channel below 1
                // shows as grey.
                if (!image.enabled) text.Append(" (hidden image)");
                else if (image.color.r < 1f) text.Append(" (grey)");
            }
            if (go.GetComponent<Slider>() is Slider slider) text.Append($" [slider {slider.value:0.0} / {slider.maxValue:0.0}]");
            if (go.GetComponent<Toggle>() is Toggle toggle) text.Append(toggle.isOn ? " [x]" : " [ ]");
            if (go.GetComponent<MediaPlayerCtrl>() is MediaPlayerCtrl player)
                text.Append($" <{player.GetCurrentState()} {player.GetSeekPosition() / 1000f:0.0}s of {player.GetDuration() / 1000f:0.0}s>");
            text.AppendLine();
            // Children are visited in index order, one level deeper.
            foreach (var child in Enumerable.Range(0, go.transform.childCount).Select(i => go.transform.GetChild(i).gameObject).ToList())
                Show(child, depth + 1, text);
        }
    }
}
