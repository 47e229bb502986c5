// The start: does the host's part. It registers the scenes (built in code from the fields their
// components read, as scene files are not written), loads one, runs the player loop, feeds the
// scripted input and prints what a player would see: the ODE bodies and the texts on screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Okay;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

static class Program
{
    static int Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Scenes.Register();
        if (args.Length == 0 || !Scenes.Names.Contains(args[0]))
        {
            Console.WriteLine("usage: dotnet run --project example -- SCENE [--frames N] [--input FRAME:KEY,...] [--click FRAME:BUTTON,...]");
            Console.WriteLine("scenes: " + string.Join(", ", Scenes.Names));
            return args.Length == 0 ? 0 : 1;
        }
        int frames = 300;
        var inputs = new List<(int from, int to, string key)>();
        var clicks = new List<(int frame, string button)>();
        for (int i = 1; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--frames": frames = int.Parse(args[i + 1]); break;
                case "--input":
                    foreach (var item in args[i + 1].Split(','))
                    {
                        var parts = item.Split(':');
                        var range = parts[0].Split('-');
                        int from = int.Parse(range[0]);
                        inputs.Add((from, range.Length > 1 ? int.Parse(range[1]) : from, parts[1]));
                    }
                    break;
                case "--click":
                    foreach (var item in args[i + 1].Split(','))
                    {
                        var parts = item.Split(':');
                        clicks.Add((int.Parse(parts[0]), parts[1]));
                    }
                    break;
            }
        }

        SceneManager.LoadScene(args[0]);
        int every = Math.Max(1, frames / 10);
        for (int frame = 1; frame <= frames; frame++)
        {
            foreach (var (from, to, key) in inputs)
                Keyboard.current.SetKey(Enum.Parse<Key>(key, true), frame >= from && frame <= to);
            Host.Frame();
            foreach (var (at, button) in clicks.Where(c => c.frame == frame))
                Scenes.Click(button);
            if (frame % every == 0 || frame == frames)
                Print(frame);
        }
        return 0;
    }

    static void Print(int frame)
    {
        Console.WriteLine($"-- frame {frame} (t = {Time.time:0.00} s), scene {SceneManager.GetActiveScene().name}");
        foreach (var rb in UnityEngine.Object.FindObjectsByType<ODERigidbody>(FindObjectsSortMode.None))
        {
            var p = rb.transform.position;
            Console.WriteLine($"   {rb.name,-24} ({p.x,7:0.000}, {p.y,7:0.000}, {p.z,7:0.000})  {(rb.IsAwake ? "awake" : "asleep")}");
        }
        foreach (var text in UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None))
            if (!string.IsNullOrEmpty(text.text))
                Console.WriteLine($"   [{text.name}] {text.text}");
    }
}
