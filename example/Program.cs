using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The start: stands for the engine and the phone. It builds InitialScene, runs frames at about 60 a
    /// second, and between frames takes one typed command a line (see Commands).
    /// Usage: dotnet run --project example [-- DATA_FOLDER]
    /// </summary>
    public static class Program
    {
        public const float FrameTime = 1f / 60;

        public static void Main(string[] args)
        {
            Phone(args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".app-phone"));
            Scenes.Register();
            Engine.LoadScene("InitialScene");

            var lines = new BlockingCollection<string>();
            Task.Run(() =>
            {
                for (var line = Console.ReadLine(); line != null; line = Console.ReadLine()) lines.Add(line);
                lines.CompleteAdding();
            });
            var clock = Stopwatch.StartNew();
            var frames = 0L;
            while (true)
            {
                Engine.Frame(FrameTime);
                frames++;
                var ahead = frames * FrameTime - clock.Elapsed.TotalSeconds;
                if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
                if (Commands.Waiting()) continue;
                if (lines.TryTake(out var command) && !Commands.Run(command)) break;
                if (lines.IsCompleted) break;
            }
        }

        /// <summary>The phone's own facts: a portrait 1080 x 1920 screen, wifi, a camera, a data folder, its ids.</summary>
        public static void Phone(string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            Application.persistentDataPath = dataFolder;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Screen.PortraitWidth = 1080;
            Screen.PortraitHeight = 1920;
            Screen.orientation = ScreenOrientation.Portrait;
            WebCamTexture.devices = new[] { new WebCamDevice("camera") };
            AndroidJavaObject.AndroidId = Environment.GetEnvironmentVariable("LIP_ANDROID_ID") ?? "0123456789abcdef";
            AndroidJavaObject.VersionCode = int.Parse(Environment.GetEnvironmentVariable("LIP_VERSION_CODE") ?? "1");
        }
    }
}
