using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Scenes for ServerListener and DetectInternetSpeed; the servers they name are reached at WWW_BASE_URL.
static class ServerScenes
{
    // The prompt as ServerListener's Start reads it. Enters the ID, confirms, then for some seconds
    // plays the commands the server hands out, and quits.
    public static void ServerScene(string[] args)
    {
        string deviceID = args.Length > 0 ? args[0] : "1";
        PlayerPrefs.SetString("deviceID", "");
        new GameObject("EventSystem").AddComponent<EventSystem>();
        SimplePlayback player = new GameObject("YoutubePlayer").AddComponent<SimplePlayback>();
        GameObject canvas = new GameObject("Canvas");
        ServerListener listener = canvas.AddComponent<ServerListener>();
        typeof(ServerListener).GetField("youtubeVid", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(listener, player);
        Child(canvas, "Instructions");
        InputField input = Child(canvas, "InputField").AddComponent<InputField>();
        GameObject confirm = Child(canvas, "Confirm");
        Button ok = Child(confirm, "ConfirmButton").AddComponent<Button>();
        ok.onClick.AddListener(listener.SubmitDeviceID);
        Child(confirm, "CancelButton").AddComponent<Button>().onClick.AddListener(listener.CancelDeviceID);
        Text label = Child(confirm, "Label").AddComponent<Text>();

        Host.Step();
        input.text = deviceID;
        input.onEndEdit.Invoke(input.text);
        Console.WriteLine("Prompt: " + label.text);
        ok.onClick.Invoke();
        RunRealTime(10, () => false);
        Application.Quit();
        RunRealTime(5, () => Host.HasQuit);
        Console.WriteLine(Host.HasQuit ? "Quit" : "Still running");
    }

    // Runs until DetectInternetSpeed logs its speed.
    public static void SpeedScene(string[] args)
    {
        TextWriter stdout = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        new GameObject("Speed").AddComponent<DetectInternetSpeed>();
        RunRealTime(10, () => log.ToString().Length > 0);
        Console.SetOut(stdout);
        Console.WriteLine("Download speed (KB/s): " + log.ToString().Trim());
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    // Frames at the pace of the clock, so the downloads keep step with the game time.
    static void RunRealTime(double seconds, Func<bool> done)
    {
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        while (!done() && clock.Elapsed.TotalSeconds < seconds)
        {
            Thread.Sleep(16);
            double now = clock.Elapsed.TotalSeconds;
            Host.Step((float)(now - last));
            last = now;
        }
    }
}
