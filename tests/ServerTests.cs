/*
 * These tests drive a device-ID prompt and command polling against a real HTTP command server on
 * loopback. The fixture binds the server once for the class and publishes its address through
 * WWW_BASE_URL, and Dispose stops the server and clears that variable. Before each test, Start
 * resets the Host, empties the server's commands and inactive maps, and sets the saved deviceID.
 * It then builds the UI and runs one frame. Tests then place commands under "dev1/MusicVisualizer"
 * and step frames with StepUntil until the listener has played or cleared them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The command server on a free loopback port, serving the picture; WWW_BASE_URL points there.
public class CommandServerFixture : IDisposable
{
    public readonly CommandServer server;

    public CommandServerFixture()
    {
        // Binding port 0 lets the OS choose a free port; the probe is stopped so CommandServer can
        // bind that same port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // The served folder is named after the port, so fixtures on different ports write to
        // different folders.
        string folder = Path.Combine(Path.GetTempPath(), "served" + port);
        Directory.CreateDirectory(Path.Combine(folder, "photos/20974"));
        // The served file holds 200000 zero bytes; only its size and path are set here.
        File.WriteAllBytes(Path.Combine(folder, "photos/20974/pexels-photo.jpg"), new byte[200000]);
        server = new CommandServer(port, folder);
        Environment.SetEnvironmentVariable("WWW_BASE_URL", "http://127.0.0.1:" + port);
    }

    public void Dispose()
    {
        server.Stop();
        Environment.SetEnvironmentVariable("WWW_BASE_URL", null);
    }
}

public class ServerTests : IClassFixture<CommandServerFixture>
{
    const string key = "dev1/MusicVisualizer";
    readonly CommandServer server;
    SimplePlayback player;
    GameObject instructions, confirm;
    InputField input;
    Button ok, cancel;
    Text label;

    public ServerTests(CommandServerFixture fixture) { server = fixture.server; }

    // The prompt as ServerListener's Start reads it, run to its first frame.
    void Start(string savedID)
    {
        Host.Reset();
        server.commands.Clear();
        server.inactive.Clear();
        PlayerPrefs.SetString("deviceID", savedID);
        new GameObject("EventSystem").AddComponent<EventSystem>();
        player = new GameObject("Player").AddComponent<SimplePlayback>();
        GameObject canvas = new GameObject("Canvas");
        ServerListener listener = canvas.AddComponent<ServerListener>();
        // The listener's player field is non-public, so reflection injects the test's
        // SimplePlayback, whose videoId the tests then read.
        typeof(ServerListener).GetField("youtubeVid", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(listener, player);
        instructions = Child(canvas);
        input = Child(canvas).AddComponent<InputField>();
        confirm = Child(canvas);
        ok = Child(confirm).AddComponent<Button>();
        ok.onClick.AddListener(listener.SubmitDeviceID);
        cancel = Child(confirm).AddComponent<Button>();
        cancel.onClick.AddListener(listener.CancelDeviceID);
        label = Child(confirm).AddComponent<Text>();
        // This first frame runs the listener's Start, so the saved ID set above decides whether
        // the prompt opens or polling begins.
        Host.Step();
    }

    static GameObject Child(GameObject parent)
    {
        GameObject go = new GameObject();
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    // Frames at the pace of the clock until done or the time is up.
    static bool StepUntil(Func<bool> done, double seconds = 5)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done())
        {
            // Returns false on timeout so callers can assert on it; with the 5 s default this
            // allows about 500 iterations.
            if (clock.Elapsed.TotalSeconds > seconds) return false;
            // The real sleep gives the server time to answer while each frame advances the game
            // clock by 0.01 s, keeping both clocks roughly in step.
            Thread.Sleep(10);
            Host.Step(0.01f);
        }
        return true;
    }

    static GameObject Selected { get { return EventSystem.current.currentSelectedGameObject; } }

    [Fact]
    public void PromptSavesTheIDThenEachCommandIsPlayedAndCleared()
    {
        Start("");
        Assert.True(instructions.activeSelf && input.gameObject.activeSelf && !confirm.activeSelf);
        Assert.Same(input.gameObject, Selected);

        // Invoking onEndEdit stands in for the user finishing typing; it shows the confirm panel
        // and locks the field.
        input.onEndEdit.Invoke("dev1");
        Assert.True(confirm.activeSelf);
        Assert.Equal("App ID: dev1", label.text);
        Assert.False(input.interactable);

        ok.onClick.Invoke();
        Assert.Equal("dev1", PlayerPrefs.GetString("deviceID"));
        Assert.False(instructions.activeSelf || input.gameObject.activeSelf || confirm.activeSelf);
        // The command is posted only after the ID is saved, under the key built from that ID; the
        // wait needs both playback and removal from the server.
        server.commands[key] = "vid1";
        Assert.True(StepUntil(() => player.videoId == "vid1" && !server.commands.ContainsKey(key)));
    }

    [Fact]
    public void SavedIDPollsAtOnceAndNextIsTakenWithoutPlaying()
    {
        Start("dev1");
        Assert.False(input.gameObject.activeSelf);
        // A "next" command is consumed from the server but sets no video.
        server.commands[key] = "next";
        Assert.True(StepUntil(() => !server.commands.ContainsKey(key)));
        Assert.Null(player.videoId);
    }

    [Fact]
    public void CancelClearsTheEntryAndReselectsTheField()
    {
        Start("");
        input.text = "dev9";
        input.onEndEdit.Invoke(input.text);
        cancel.onClick.Invoke();
        Assert.Equal("", input.text);
        Assert.False(confirm.activeSelf);
        Assert.True(input.interactable);
        Assert.Same(input.gameObject, Selected);
    }

    [Fact]
    public void BackQuoteOpensThePromptAndStopsPollingThenClosesItAndPollsAgain()
    {
        Start("dev1");
        Host.SetKey(KeyCode.BackQuote, true);
        Host.Step();
        Assert.True(instructions.activeSelf && input.gameObject.activeSelf && input.interactable);
        Assert.Same(input.gameObject, Selected);
        server.commands[key] = "vid2";
        // The condition is never true, so this just runs about half a second of frames; the result
        // is ignored on purpose.
        StepUntil(() => false, 0.5);
        Assert.Null(player.videoId);

        input.onEndEdit.Invoke("dev2");
        // The key is released before being pressed again so that the second press counts as a new
        // press.
        Host.SetKey(KeyCode.BackQuote, false);
        Host.SetKey(KeyCode.BackQuote, true);
        Host.Step();
        Assert.False(instructions.activeSelf || input.gameObject.activeSelf || confirm.activeSelf);
        // The vid2 posted under dev1's key while the prompt was open is now played, so closing
        // with the key without OK keeps polling as dev1.
        Assert.True(StepUntil(() => player.videoId == "vid2"));
    }

    [Fact]
    public void QuitTellsTheServerTheAppIsInactiveThenQuits()
    {
        Start("dev1");
        Application.Quit();
        // Quit is not immediate; the app first reports itself inactive to the server and quits on
        // a later frame.
        Assert.False(Host.HasQuit);
        Assert.True(StepUntil(() => Host.HasQuit));
        Assert.True(server.inactive.ContainsKey(key));
    }

    [Fact]
    public void DetectInternetSpeedLogsTheSpeed()
    {
        Host.Reset();
        TextWriter stdout = Console.Out;
        StringWriter log = new StringWriter();
        // Console output is captured so the logged speed can be parsed, and it is restored in
        // finally even if the wait fails.
        Console.SetOut(log);
        try
        {
            new GameObject().AddComponent<DetectInternetSpeed>();
            Assert.True(StepUntil(() => log.ToString().Length > 0));
        }
        finally
        {
            Console.SetOut(stdout);
        }
        Assert.True(double.Parse(log.ToString()) > 0);
    }
}
