/*
 * Runs HauntedClient against a loopback TcpListener that plays the admins' server and sends it
 * newline-ended lines: join, input and leave. Each test waits for the client to connect, writes
 * lines, and then polls with MonoBehaviour.RunUpdates until the client's static connectedAdmins
 * list shows the result. Room ticks also pump RunUpdates, so the admins' input reaches their
 * creatures while the game runs.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Haunted.Tests
{
    /// <summary>The real client against a TCP listener on loopback standing in for the admins' server.</summary>
    public class HauntedClientTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which the constructor then gives to the client.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly Room room = Host.NewRoom(
            "####################",
            "#..................#",
            "#......P...........#",
            "####################");
        TcpClient game;

        public HauntedClientTests()
        {
            listener.Start();
            HauntedClient.server.Value = "localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            // Construction blocks until the client has connected, so every test starts with a live
            // socket.
            game = Accept();
        }

        public void Dispose()
        {
            game.Close();
            listener.Stop();
        }

        TcpClient Accept()
        {
            // The client only dials while its updates run, so Until pumps them while it waits for
            // the pending connection.
            Until(() => listener.Pending());
            return listener.AcceptTcpClient();
        }

        void Until(Func<bool> done)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                // Any wait longer than 5000 ms fails the test instead of hanging it.
                Assert.True(clock.ElapsedMilliseconds < 5000, "timed out");
                MonoBehaviour.RunUpdates();
                Thread.Sleep(2);
            }
        }

        void Send(string lines, Func<bool> done)
        {
            // The client reads one command per line, so the trailing newline ends the last
            // command.
            byte[] data = Encoding.UTF8.GetBytes(lines + "\n");
            game.GetStream().Write(data, 0, data.Length);
            Until(done);
        }

        void Tick(int ticks) => Host.Run(room, ticks, MonoBehaviour.RunUpdates);

        /// <summary>
        /// Returns null while no admin of that name has joined, which the wait conditions rely on.
        /// </summary>
        HauntedClient.AdminProfile Admin(string name) => HauntedClient.connectedAdmins.Find(a => a.name == name);

        [Fact]
        public void R3_AJoinedMarioWalksRightWhileRightIsHeld()
        {
            Player player = Host.Find<Player>(room);
            Send("join a1 Mario", () => Admin("a1") != null);
            Mario mario = (Mario)Admin("a1").netPlayer.realizedCreature;
            Assert.Same(room, mario.room);
            // A joined Mario appears one tile to the right of the room's player.
            Assert.Equal(room.GetTilePosition(player.mainBodyChunk.pos).x + 1, room.GetTilePosition(mario.mainBodyChunk.pos).x);
            Tick(20);
            float start = mario.mainBodyChunk.pos.x;
            // Input 4 holds right; after 20 ticks Mario must have moved more than 20 units.
            Send("input a1 4", () => Admin("a1").adminInput == 4);
            Tick(20);
            Assert.True(mario.mainBodyChunk.pos.x > start + 20f);
            Send("input a1 0", () => Admin("a1").adminInput == 0);
        }

        [Fact]
        public void R3_ARatratIsDrivenThroughNetControlUntilItsAdminLeaves()
        {
            Send("join a2 Ratrat", () => Admin("a2") != null);
            Ratrat rat = (Ratrat)Admin("a2").netPlayer.realizedCreature;
            Assert.Same(Admin("a2"), rat.netControl.admin);
            Tick(10);
            float start = rat.mainBodyChunk.pos.x;
            Send("input a2 8", () => Admin("a2").adminInput == 8);
            Tick(30);
            Assert.True(rat.mainBodyChunk.pos.x < start - 20f);
            // While an admin drives the rat, its AI tracker stays empty; after leave, netControl
            // is null and the tracker fills again within two ticks.
            Assert.Empty(rat.AI.tracker.creatures);

            Send("leave a2", () => Admin("a2") == null);
            Assert.Null(rat.netControl);
            Tick(2);
            Assert.NotEmpty(rat.AI.tracker.creatures);
        }

        [Fact]
        public void R3_LinesItCannotReadChangeNothing()
        {
            Send("join a1 Mario\ninput a1 4", () => Admin("a1")?.adminInput == 4);
            // Each line here is meant to be ignored: unknown commands, a creature type the client
            // does not join, an unknown admin, a non-number, a second join for a1 and a leave with
            // no name. The final input 16 shows that reading went on past them.
            Send("hello\njoin a3 Lizard\ninput nobody 4\ninput a1 x\njoin a1 Ratrat\nleave\ninput a1 16", () => Admin("a1").adminInput == 16);
            Assert.Single(HauntedClient.connectedAdmins);
            Assert.IsType<Mario>(Admin("a1").netPlayer.realizedCreature);
        }

        [Fact]
        public void R3_ConnectsAgainWhenTheServerGoesAway()
        {
            // Closing the server side must make the client connect again; Accept waits for it, and
            // a join over the new socket must work.
            game.Close();
            game = Accept();
            Send("join a4 Ratrat", () => Admin("a4") != null);
        }
    }
}
