// The start: sets the stand-ins' settings for one product, registers the product's scene builders,
// loads scene 0 and runs frames, reading the touch screen's commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Threading;
using StandIn;
using UnityEngine.SceneManagement;

public static class Program
{
    static readonly string[] Products = { "Keto", "Paleo", "Macros", "Fasting", "Workout" };

    public static int Main(string[] args)
    {
        // The product must be one of the five names, or the usage line is printed and the exit
        // code is 2.
        if (args.Length < 1 || Array.IndexOf(Products, args[0]) < 0)
        {
            Console.Error.WriteLine("usage: Host PRODUCT [--data FOLDER] [--server URL] [--device ID]   (PRODUCT: " + string.Join(", ", Products) + ")");
            return 2;
        }
        // Options are read in pairs, and an unknown name skips its value; a trailing option with
        // no value is ignored, so "Keto --data d --x" sets only the data folder.
        for (int i = 1; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--data": Settings.DataFolder = args[i + 1]; break;
                case "--server": Settings.ServerUrl = args[i + 1]; break;
                case "--device": Settings.DeviceId = args[i + 1]; break;
            }
        }
        Start(args[0]);
        // Only items added after Start reach this handler, and error items are never printed.
        Kept.Added += item => { if (item.Kind != "error") Console.WriteLine("[" + item.Kind + "] " + item.Text); };

        BlockingCollection<string> input = new BlockingCollection<string>();
        // The reader runs on a background thread so frames keep running while no input arrives,
        // and it does not keep the process alive.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                input.Add(line);
            }
            input.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!input.IsCompleted)
        {
            // Waits up to 10 ms, so with no input a frame still runs about every 10 ms.
            if (input.TryTake(out string line, 10))
            {
                string output = Commands.Run(line);
                // A null result ends the loop and Main returns 0.
                if (output == null)
                {
                    break;
                }
                if (output.Length > 0)
                {
                    Console.WriteLine(output);
                }
            }
            Engine.Frame();
        }
        return 0;
    }

    /// <summary>Starts the product as the device would: its name, its scenes, then scene 0.</summary>
    public static void Start(string product)
    {
        Settings.ProductName = product;
        Engine.Reset();
        Scenes.Register(product);
        SceneManager.LoadScene(0);
        // Runs one frame so the scene load takes effect before Start returns.
        Engine.Frame();
    }
}
