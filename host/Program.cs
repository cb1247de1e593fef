// The start: does the engine's part of running the game (see README).
using System;
using System.IO;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        string data = "data";
        for (int i = 0; i < args.Length - 1; i++)
            if (args[i] == "--data") data = args[i + 1];
        Engine.PersistentDataPath = Path.GetFullPath(data);
        Directory.CreateDirectory(Engine.PersistentDataPath);
        Engine.StreamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', 2);
            switch (words[0])
            {
                case "": break;
                case "quit": return 0;
                case "wait": Engine.RunSeconds(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); break;
                case "screen": Console.WriteLine("frame " + Time.frameCount + ", time " + Time.time.ToString("0.00")); break;
                default: Console.WriteLine("unknown command: " + words[0]); break;
            }
        }
        return 0;
    }
}
