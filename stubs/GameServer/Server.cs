// A plain stand-in of the game's UDP server (protocol as src/Networker.cs speaks it), on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServer
{
    public class Server
    {
        class Player { public int Id, Room; public double X, Y, Z, View; public string State; public IPEndPoint From; public DateTime Seen; }

        readonly int[] wanted;
        UdpClient[] socks;
        readonly Dictionary<int, Player> players = new Dictionary<int, Player>();
        int nextId, updateNo;
        volatile bool stopped;
        public double TimeoutSeconds = 4;
        public int[] Ports { get; private set; }

        public Server(params int[] ports) { if (ports == null || ports.Length == 0) throw new ArgumentException("need at least one port"); wanted = ports; Ports = ports; }

        public void Start()
        {
            socks = wanted.Select(p => new UdpClient(new IPEndPoint(IPAddress.Loopback, p))).ToArray();
            Ports = socks.Select(s => ((IPEndPoint)s.Client.LocalEndPoint).Port).ToArray();
            for (int i = 0; i < socks.Length; i++) { int room = i; new Thread(() => Loop(room)) { IsBackground = true }.Start(); }
        }

        public void Stop() { stopped = true; foreach (var s in socks ?? new UdpClient[0]) s.Close(); }

        public int Count(int room) { lock (players) { Prune(); return players.Values.Count(p => p.Room == room); } }

        void Loop(int room)
        {
            var sock = socks[room];
            while (!stopped)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try { data = sock.Receive(ref from); }
                catch (SocketException) { continue; }
                catch (ObjectDisposedException) { return; }
                string reply;
                try { reply = Handle(room, Encoding.UTF8.GetString(data), from); } catch (Exception) { reply = null; }
                if (reply == null) continue;
                var bytes = Encoding.UTF8.GetBytes(reply);
                try { sock.Send(bytes, bytes.Length, from); } catch (Exception) { }
            }
        }

        void Prune()
        {
            var now = DateTime.UtcNow;
            foreach (var id in players.Values.Where(p => (now - p.Seen).TotalSeconds >= TimeoutSeconds).Select(p => p.Id).ToList()) players.Remove(id);
        }

        string Handle(int room, string msg, IPEndPoint from)
        {
            var f = msg.Split(new[] { '\n' }, 8);
            var inv = CultureInfo.InvariantCulture;
            lock (players)
            {
                Prune();
                switch (f[0])
                {
                    case "Query":
                        var sb = new StringBuilder("PlayerCount\n" + players.Values.Count(p => p.Room == 0));
                        for (int r = 1; r < Ports.Length; r++) sb.Append("\n127.0.0.1;" + Ports[r] + ";" + players.Values.Count(p => p.Room == r));
                        return sb.ToString();
                    case "Connect":
                        var n = new Player { Id = ++nextId, Room = room, From = from, Seen = DateTime.UtcNow };
                        players[n.Id] = n;
                        return "Connected\n" + n.Id;
                    case "Update":
                        if (f.Length < 8) return null;
                        int id = int.Parse(f[1], inv);
                        Player me;
                        if (!players.TryGetValue(id, out me)) players[id] = me = new Player { Id = id };
                        me.Room = room; me.From = from; me.Seen = DateTime.UtcNow;
                        me.X = double.Parse(f[3], inv); me.Y = double.Parse(f[4], inv); me.Z = double.Parse(f[5], inv);
                        me.View = double.Parse(f[6], inv); me.State = f[7];
                        var ub = new StringBuilder("Update\n" + ++updateNo);
                        foreach (var o in players.Values)
                        {
                            if (from.Equals(o.From) || o.Room != room || o.State == null || (me.Seen - o.Seen).TotalSeconds > 1) continue;
                            double dx = o.X - me.X, dy = o.Y - me.Y, dz = o.Z - me.Z;
                            if (dx * dx + dy * dy + dz * dz <= me.View) ub.Append("\n" + o.Id + ":" + o.State);
                        }
                        return ub.ToString();
                }
                return null;
            }
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            int[] ports;
            try { ports = args.Select(a => int.Parse(a, CultureInfo.InvariantCulture)).ToArray(); if (ports.Length == 0) throw new FormatException(); }
            catch (Exception) { Console.Error.WriteLine("usage: GameServer <main port> [extra room port ...]"); return 2; }
            var s = new Server(ports);
            s.Start();
            Console.WriteLine("GameServer listening on 127.0.0.1 ports " + string.Join(", ", s.Ports) + " (main room first)");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
