/*
 * Runs the admins' connection from Update, once a frame, as a small state machine: with no client
 * it counts retryDelay down and then starts a connection; while that connection is pending it
 * waits; on a failed connect or a closed peer, Drop discards the client and restarts the
 * countdown; otherwise it reads every available byte into received and passes each complete line
 * to ReadLine. ReadLine and Join are static and act on the shared connectedAdmins list, so lines
 * can also be fed in directly without a socket. Join finds the running RainWorldGame through the
 * RainWorld object and spawns beside its first player.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BepInEx.Configuration;
using UnityEngine;

namespace Haunted
{
    /// <summary>
    /// While activateClient is set, connects to the admins' server named in the plugin's settings
    /// and reads its lines without blocking the game: "join admin Mario|Ratrat" spawns that
    /// creature beside the player for the admin to drive, "input admin bits" sets the admin's
    /// buttons (bit 0 up, 1 down, 2 right, 3 left, 4 jump, 5 throw, 6 pick up) and "leave admin"
    /// drops the admin. When the server goes away it connects again.
    /// </summary>
    public class HauntedClient : MonoBehaviour
    {
        /// <summary>
        /// One admin per name: netPlayer is the creature spawned on join, and adminInput holds the
        /// raw bits from the latest "input" line, read with GetBoolBit.
        /// </summary>
        public class AdminProfile
        {
            public string name;
            public AbstractCreature netPlayer;
            public int adminInput;
        }

        public static bool activateClient;
        public static List<AdminProfile> connectedAdmins = new List<AdminProfile>();
        public static ConfigEntry<string> server;

        /// <summary>
        /// In a loop of 40 frames a second, as in the Rain World example, this is a two-second
        /// pause between attempts.
        /// </summary>
        private const int RetryFrames = 80;
        private TcpClient client;
        private Task connecting;
        private int retryDelay;
        private readonly StringBuilder received = new StringBuilder();
        private readonly byte[] buffer = new byte[4096];

        /// <summary>
        /// Example: the value 20 is 0b10100, so GetBoolBit(20, 2) and GetBoolBit(20, 4) are true
        /// (right and jump), while GetBoolBit(20, 3) is false.
        /// </summary>
        public static bool GetBoolBit(int value, int bit)
        {
            return (value & (1 << bit)) != 0;
        }

        public void Awake()
        {
            // Haunted.instance must be set before this Awake runs, since the setting is bound on
            // that plugin's config file.
            server = Haunted.instance.Config.Bind("Client", "server", "localhost:7777", "The admins' server, host:port");
        }

        public void Update()
        {
            if (!activateClient)
            {
                return;
            }
            if (client == null)
            {
                // The post-decrement means a fresh client, with retryDelay 0, connects on its
                // first frame; after Drop sets 80, frames see 80 down to 1 and skip, and the 81st
                // frame connects.
                if (retryDelay-- <= 0)
                {
                    Connect();
                }
                return;
            }
            if (!connecting.IsCompleted)
            {
                return;
            }
            try
            {
                // A socket that polls as readable while no bytes are available has been closed by
                // the peer, so it is treated like a failed connect.
                if (connecting.IsFaulted || (client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0))
                {
                    Drop();
                    return;
                }
                while (client.Available > 0)
                {
                    // Reading no more than Available means Read returns at once instead of waiting
                    // for data.
                    int read = client.GetStream().Read(buffer, 0, Math.Min(buffer.Length, client.Available));
                    received.Append(Encoding.UTF8.GetString(buffer, 0, read));
                }
            }
            catch (Exception e) when (e is SocketException || e is System.IO.IOException || e is ObjectDisposedException)
            {
                Drop();
                return;
            }
            string text = received.ToString();
            // Only text up to the last newline is handled and a partial line waits for later
            // bytes; "join a Mario\ninp" runs "join a Mario" and keeps "inp".
            int end = text.LastIndexOf('\n');
            if (end >= 0)
            {
                received.Remove(0, end + 1);
                foreach (string line in text.Substring(0, end).Split('\n'))
                {
                    // Trim also strips the '\r' of lines that end in "\r\n".
                    ReadLine(line.Trim());
                }
            }
        }

        private void Connect()
        {
            // Exactly one colon is accepted: "localhost:7777" works, while a value with no port or
            // with extra colons is logged and retried after RetryFrames.
            string[] hostPort = server.Value.Split(':');
            if (hostPort.Length != 2 || !int.TryParse(hostPort[1], out int port))
            {
                Debug.Log("HauntedClient: the server setting is not host:port: " + server.Value);
                retryDelay = RetryFrames;
                return;
            }
            client = new TcpClient();
            // The connection is not awaited here; each later Update checks connecting.IsCompleted,
            // so the game does not stall while it connects.
            connecting = client.ConnectAsync(hostPort[0], port);
        }

        private void Drop()
        {
            client.Close();
            client = null;
            // Clearing received stops a partial line from the old connection from being joined to
            // the first line of the next one.
            received.Clear();
            retryDelay = RetryFrames;
        }

        private void OnDestroy()
        {
            if (client != null)
            {
                client.Close();
            }
        }

        /// <summary>Carries out one line from the server; a line it cannot read changes nothing and is logged.</summary>
        public static void ReadLine(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Every command names its admin in the second word, so the profile is looked up once
            // for all of them.
            AdminProfile admin = words.Length > 1 ? connectedAdmins.Find(a => a.name == words[1]) : null;
            // A join under a name already connected, or for a type other than Mario or Ratrat,
            // falls through to the log line and spawns nothing.
            if (words.Length == 3 && words[0] == "join" && admin == null && (words[2] == "Mario" || words[2] == "Ratrat"))
            {
                Join(words[1], words[2] == "Mario" ? EnumExt_Haunted.Mario : EnumExt_Haunted.Ratrat);
            }
            else if (words.Length == 3 && words[0] == "input" && admin != null && int.TryParse(words[2], out int bits))
            {
                admin.adminInput = bits;
            }
            else if (words.Length == 2 && words[0] == "leave" && admin != null)
            {
                connectedAdmins.Remove(admin);
                // Leaving removes only the profile: the spawned creature stays in the room, and
                // only a Ratrat has its netControl cleared.
                Ratrat rat = admin.netPlayer.realizedCreature as Ratrat;
                if (rat != null)
                {
                    rat.netControl = null;
                }
            }
            else if (line.Length > 0)
            {
                Debug.Log("HauntedClient: ignored line: " + line);
            }
        }

        /// <summary>Spawns the creature in the local player's room, on the tile beside the player if it is open.</summary>
        private static void Join(string name, CreatureTemplate.Type type)
        {
            RainWorld rainWorld = FindObjectOfType<RainWorld>();
            RainWorldGame game = rainWorld != null ? rainWorld.processManager.currentMainLoop as RainWorldGame : null;
            Creature player = game != null && game.Players.Count > 0 ? game.Players[0].realizedCreature : null;
            if (player == null || player.room == null)
            {
                Debug.Log("HauntedClient: no player to join beside");
                return;
            }
            Room room = player.room;
            // 20 units to the right of the player's main chunk; when that tile is solid, the
            // creature is placed on the player's own tile.
            WorldCoordinate pos = room.GetWorldCoordinate(player.mainBodyChunk.pos + new Vector2(20f, 0f));
            if (room.GetTile(pos).Solid)
            {
                pos = room.GetWorldCoordinate(player.mainBodyChunk.pos);
            }
            AbstractCreature creature = new AbstractCreature(game.world, StaticWorld.GetCreatureTemplate(type), null, pos, game.GetNewID());
            room.abstractRoom.AddEntity(creature);
            creature.RealizeInRoom();
            AdminProfile admin = new AdminProfile { name = name, netPlayer = creature };
            connectedAdmins.Add(admin);
            Ratrat rat = creature.realizedCreature as Ratrat;
            if (rat != null)
            {
                // The Ratrat is given the same profile object that later "input" lines update.
                rat.netControl = new Ratrat.NetControl(admin);
            }
        }
    }
}
