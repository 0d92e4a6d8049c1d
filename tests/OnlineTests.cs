// The server list, a lost server, joining, and other players, against the
// game server stand-in on this machine.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

public class OnlineTests
{
    static string Ask(UdpClient client, string message)
    {
        var data = Encoding.UTF8.GetBytes(message);
        client.Send(data, data.Length);
        var from = new IPEndPoint(IPAddress.Any, 0);
        return Encoding.UTF8.GetString(client.Receive(ref from));
    }

    [Fact]
    public void StartUpFillsServerList()
    {
        var server = new GameServer.Server(0, 0);
        server.Start();
        try
        {
            using (var other = new UdpClient("127.0.0.1", server.Ports[1]))
            {
                Ask(other, "Connect\nNone");
                World.Start(server.Ports[0]);
                var screen = World.Do("wait 1");
                Assert.Contains("PlayerCount: 0/100 (green)", screen);
                Assert.Contains("ServerCounter: Servers: 2", screen);
                Assert.Contains("AllPlayers: Players: 1", screen);
                Assert.Contains("Room1\n        Count: 1/100 (green)\n        Ping: ", screen);
                Assert.Matches(@"PlayerName: Player\d+\n", screen);
                Assert.Equal(Main.PlayerName, PlayerPrefs.GetString("PlayerName"));
            }
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void NoServerShowsDisconnectedAndRetryRecovers()
    {
        int port = World.FreePort();
        World.Start(port);
        var screen = World.Do("wait 1");
        Assert.Contains("  Disconnected\n", screen);
        Assert.Contains("  Menu\n", screen);
        var server = new GameServer.Server(port);
        server.Start();
        try
        {
            screen = World.Do("Retry", "wait 1");
            Assert.DoesNotContain("Disconnected", screen);
            Assert.Contains("Servers: 1", screen);
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void JoiningSendsThePlayersState()
    {
        var server = new GameServer.Server(0);
        server.Start();
        try
        {
            World.Start(server.Ports[0]);
            World.Do("wait 0.5", "OnServerPressed 0", "ChooseDir 1");
            Assert.StartsWith("Character1", Main.mPlayer.name);
            World.Do("FinalizeSpawn", "wait 1");
            Assert.True(Networker.Connected);
            Assert.Equal(1, Networker.PlayerID);
            using (var other = new UdpClient("127.0.0.1", server.Ports[0]))
            {
                Ask(other, "Connect\nNone");
                Assert.Contains("\n1:" + Main.PlayerName + ":", Ask(other, "Update\n2\n1\n0\n1\n0\n100000\nOther::0:0:-1"));
            }
        }
        finally
        {
            server.Stop();
        }
    }

    // Bob's game runs under a locale with a decimal comma.
    [Fact]
    public void TwoGamesSeeEachOtherAndChat()
    {
        var server = new GameServer.Server(0);
        server.Start();
        var other = Process.Start(new ProcessStartInfo("mono", "\"" + new System.Uri(typeof(Host).Assembly.CodeBase).LocalPath + "\" 127.0.0.1 " + server.Ports[0])
        {
            UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
            EnvironmentVariables = { ["LC_ALL"] = "de_DE.UTF-8" }
        });
        try
        {
            other.StandardInput.Write("set NameField InputField.text Bob\nOnNameChange\nwait 1\nOnServerPressed 0\nFinalizeSpawn\nstick 0.5 1\nwait 0.3\nstick 0 0\nOnChat\n" +
                                      "wait 2\nEnterChat\nkeyboard hi from Bob\nwait 5\nshow\n");
            other.StandardInput.Close();
            World.Start(server.Ports[0]);
            var screen = World.Do("set NameField InputField.text Alice", "OnNameChange", "wait 1", "OnServerPressed 0", "FinalizeSpawn",
                "OnChat", "wait 2", "EnterChat", "keyboard hello from Alice", "wait 6");
            Assert.Contains("name tag \"Bob\"", screen);
            Assert.Contains("Bob: </color>hi from Bob", screen);
            var seen = other.StandardOutput.ReadToEnd();
            Assert.Contains("name tag \"Alice\"", seen);
            Assert.Contains("Alice: </color>hello from Alice", seen);
        }
        finally
        {
            if (!other.HasExited) other.Kill();
            server.Stop();
        }
    }
}
