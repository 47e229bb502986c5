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
            Console.WriteLine("usage: dotnet run --project example -- SCENE [--frames N] [--physx] [--input FRAME:KEY,...] [--mouse X,Y] [--click FRAME:BUTTON,...]");
            Console.WriteLine("scenes: " + string.Join(", ", Scenes.Names));
            return args.Length == 0 ? 0 : 1;
        }
        int frames = 300;
        var inputs = new List<(int from, int to, string key)>();
        var clicks = new List<(int frame, string button)>();
        for (int i = 1; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--frames": frames = int.Parse(args[++i]); break;
                case "--physx": ODEAppSettings.PhysicsEnginePlay = ODEAppSettings.PhysicsEngine.PhysX; break;
                case "--mouse":
                    var xy = args[++i].Split(',');
                    Mouse.current.SetPosition(new Vector2(float.Parse(xy[0]), float.Parse(xy[1])));
                    break;
                case "--input":
                    foreach (var item in args[++i].Split(','))
                    {
                        var parts = item.Split(':');
                        var range = parts[0].Split('-');
                        int from = int.Parse(range[0]);
                        inputs.Add((from, range.Length > 1 ? int.Parse(range[1]) : from, parts[1]));
                    }
                    break;
                case "--click":
                    foreach (var item in args[++i].Split(','))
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
            // A key listed twice is down while any of its entries holds it.
            foreach (var key in inputs.Select(x => x.key).Distinct())
            {
                bool down = inputs.Any(x => x.key == key && frame >= x.from && frame <= x.to);
                if (key == "mouse")
                    Mouse.current.SetButton(0, down);
                else // "1" is the key Digit1, not the Key numbered 1
                    Keyboard.current.SetKey(Enum.Parse<Key>(char.IsDigit(key[0]) ? "Digit" + key : key, true), down);
            }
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
        // PhysX bodies (the ODE ones' Rigidbody is kinematic): the stand-in moves none, but their mass is set up.
        foreach (var rb in UnityEngine.Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None))
            if (!rb.isKinematic)
                Console.WriteLine($"   {rb.name,-24} ({rb.transform.position.x,7:0.000}, {rb.transform.position.y,7:0.000}, {rb.transform.position.z,7:0.000})  PhysX, {rb.mass:0.###} kg");
        foreach (var text in UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None))
            if (!string.IsNullOrEmpty(text.text))
                Console.WriteLine($"   [{text.name}] {text.text}");
    }
}
