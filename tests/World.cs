// Starts the example's scene for a test, as the program does, with fresh saved data and statics.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class World
{
    static readonly (FieldInfo field, object value)[] statics = typeof(Main).Assembly.GetTypes()
        .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
        .Where(f => !f.IsLiteral && !f.IsInitOnly)
        .Select(f => (f, Copy(f.GetValue(null)))).ToArray();

    static object Copy(object v) =>
        v is Array a ? a.Clone() : v is IList || v is IDictionary ? Activator.CreateInstance(v.GetType(), v) : v;

    public static int FreePort()
    {
        using (var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) return ((IPEndPoint)u.Client.LocalEndPoint).Port;
    }

    // A new start: no objects, fresh statics, saved data kept only when asked (the next start).
    public static Main Start(int port = 0, bool keepSaved = false)
    {
        Engine.Reset();
        foreach (var (field, value) in statics) field.SetValue(null, Copy(value));
        if (!keepSaved) Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid()));
        AudioSource.Heard.Clear();
        var main = Scene.Build("127.0.0.1", port == 0 ? FreePort() : port);
        Engine.Step(0.02f);
        return main;
    }

    // Offline play, pressed once the start has found no server, as a player would.
    public static Main Offline(bool keepSaved = false)
    {
        var main = Start(keepSaved: keepSaved);
        Run(1);
        Host.Execute("OnOffline");
        return main;
    }

    public static string Do(params string[] commands)
    {
        foreach (var c in commands) Host.Execute(c);
        return Host.Show();
    }

    public static void Run(float seconds) => Engine.Run(seconds);

    public static GameObject Find(string name) => GameObject.Find(name);
}
