/*
 * Exchanges newline- and colon-delimited text datagrams with a game server over UDP and mirrors
 * every remote player and vehicle in the scene. ReceiveUDP or ConnectToServer opens the UdpClient
 * and starts ReceiveData on a background thread, which only queues raw strings into the shared
 * lastMessages list under a lock. Update drains that queue on the main thread and dispatches on
 * the first line: server-list replies fill the menu, "Connected" stores this client's id, and
 * "Update" packets go to ProcessMessage, which reads each player record with the shared
 * customScanner. While Connected, Update also calls postUpdate about every 0.07 seconds to send
 * this player's own state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

using System.Text;

public class Networker : MonoBehaviour
{
    private const char ender = ':';

    /// <summary>
    /// Runs ReceiveData; it is replaced on each connect and aborted in OnDisable or when switching
    /// to a listed server.
    /// </summary>
    Thread receiveThread;
    /// <summary>
    /// One socket at a time, connected to a fixed remote endpoint, so Send needs no address;
    /// postUpdate sends on it directly, so a connect call must come first.
    /// </summary>
    UdpClient client;
    /// <summary>
    /// Set in Start from the Main component on the same object; the UI elements and prefab arrays
    /// used by Update and ProcessMessage all come from it.
    /// </summary>
    public static Main mMain;

    /// <summary>
    /// Filled from a server-list reply; entry k describes server number k + 1, because server
    /// number 0 is the default ServerAddress and ServerPort.
    /// </summary>
    public Servers[] mServers;

    public string ServerAddress = "203.0.113.10";
    public int ServerPort = 26810;

    /// <summary>
    /// Holds the hash code of the exception that ended the receive thread; Update logs it when a
    /// connected session drops.
    /// </summary>
    public static string lastMessage = String.Empty;
    /// <summary>
    /// Shared queue: the receive thread appends, Update removes from the front, and every access
    /// locks on the list itself.
    /// </summary>
    public static List<string> lastMessages = new List<string>();
    public static float lastMessageTime = 0.0f;
    public static bool hasMessage = false;

    /// <summary>
    /// Last accepted Update sequence number; it starts at -1 so the first packet always passes.
    /// </summary>
    public static int oldMessageID = -1;

    public static bool Disconnected = false;
    public static bool Connected = false;

    /// <summary>
    /// Set once a server-list reply has been handled.
    /// </summary>
    public static bool synReceived = false;

    public static int PlayerID = 0;

    /// <summary>
    /// Remote players keyed by the id in each record. Entries are never removed here; only their
    /// scene objects are destroyed after a timeout, and a later record re-creates them.
    /// </summary>
    public static Dictionary<int, PlayerPacket> PlayerList = new Dictionary<int, PlayerPacket>();

    /// <summary>
    /// A single scanner is reused for every record, so ProcessMessage calls setData before reading
    /// each one.
    /// </summary>
    public static customScanner scanner = new customScanner();

    /// <summary>
    /// Time.time of the last postUpdate, used to throttle sends.
    /// </summary>
    float lastDt = 0.0f;

    int ServerSize;

    void Start()
    {
        mMain = GetComponent<Main>();
    }

    /// <summary>
    /// Stops the receive thread and closes the socket when the component is disabled.
    /// </summary>
    void OnDisable()
    {
        if (receiveThread != null)
        {
            if (receiveThread.IsAlive)
                receiveThread.Abort();
        }
        if (client != null)
            client.Close();
    }
    /// <summary>
    /// Sequence number for outgoing Update messages; it is incremented before use, so the first
    /// message sent carries 1.
    /// </summary>
    int MessageNumber = 0;

    void Update()
    {
        // Teardown takes two frames when still connected. The first frame only clears Connected
        // and logs, leaving Disconnected set; the next frame takes the first branch, calls
        // mMain.Disconnected and clears the flag.
        if(Disconnected)
        {
            if (!Connected)
            {
                mMain.Disconnected();
                Disconnected = false;
            }
            else
            {
                Connected = false;
                Debug.Log("Disconnected Crash: " + lastMessage);
            }
        }
        if (Connected)
        {
            // 0.07 s gives about 14 sends per second, and the remote-player timeout is checked on
            // the same tick.
            if (Time.time - lastDt > 0.07f)
            {
                postUpdate();
                lastDt = Time.time;
                foreach (int i in PlayerList.Keys)
                {
                    PlayerPacket player = PlayerList[i];
                    // A player with no record for 4 seconds loses its character and vehicle
                    // objects. Its PlayerList entry remains, and because destroyed Unity objects
                    // compare equal to null, ProcessMessage rebuilds them if records resume.
                    if (Time.time - player.lastUpdate > 4.0f)
                    {
                        if (player.player != null)
                            Destroy(player.player.gameObject);
                        if (player.vehicle != null)
                            Destroy(player.vehicle.gameObject);
                    }
                }
            }
        }
        // The lock is held for the whole drain, so the receive thread waits to append until every
        // queued message has been handled.
        lock (lastMessages)
        if (lastMessages.Count > 0)
        {
            while (lastMessages.Count > 0)
            {
                try
                {
                    lastMessageTime = Time.time;

                    if (lastMessages[0] == null)
                    {
                        lastMessages.RemoveAt(0);
                        continue;
                    }

                    // A message without a newline has no payload line and is discarded.
                    if (!lastMessages[0].Contains("\n"))
                    {
                        lastMessages.RemoveAt(0);
                        continue;
                    }
                    // Element 0 is the message type, and the meaning of the later elements depends
                    // on it.
                    string[] splitMessage = lastMessages[0].Split('\n');

                    switch (splitMessage[0])
                    {
                        case "Update":
                            {
                                // In Update messages, element 1 is the sender's sequence number
                                // and elements from 2 onward are player records.
                                int MessageID = int.Parse(splitMessage[1]);

                                // Accepts numbers that do not go backwards, or that drop by more
                                // than 5000. With oldMessageID 7000: 7000 and 7100 pass, 6990 is
                                // ignored, and 100 passes because 7000 - 100 = 6900 > 5000.
                                if (MessageID >= oldMessageID || oldMessageID-MessageID > 5000)
                                {
                                    oldMessageID = MessageID;
                                    if (splitMessage.Length > 2)
                                    {
                                        ProcessMessage(splitMessage);
                                    }
                                }
                            }
                            break;
                        case "PlayerCount":
                            {
                                synReceived = true;
                                int TotalCount = 0;
                                // Round-trip time from Main.synTime to now, in milliseconds: 0.123
                                // s becomes "123MS".
                                mMain.Ping.text = "" + (int)((Time.realtimeSinceStartup-Main.synTime) * 1000.0f) + "MS";
                                // Element 1 is the default server's player count, shown against a
                                // cap of 100; a count of 100 or more turns it red.
                                int PlayerCount = int.Parse(splitMessage[1]);
                                if(PlayerCount < 100)
                                {
                                    mMain.PlayerCount.color = Color.green;
                                }
                                else
                                {
                                    mMain.PlayerCount.color = Color.red;
                                }
                                mMain.PlayerCount.text = splitMessage[1] + "/100";
                                TotalCount += int.Parse(splitMessage[1]);
                                // Swaps the disconnected panel for the server list. Slot 0 stays
                                // for the default server, and slots 1 onward are hidden until they
                                // are filled below.
                                mMain.Dis.SetActive(false);
                                mMain.ServerList.SetActive(true);
                                mMain.Server.SetActive(true);
                                for (int i = 1; i < mMain.Servers.Length; i++)
                                    mMain.Servers[i].SetActive(false);

                                // Each element from 2 onward describes one more server as
                                // ip;port;size, so the list holds Length - 2 entries and the
                                // counter adds one for the default server. With 4 elements, two
                                // servers are listed and the counter reads 3.
                                mServers = new Servers[splitMessage.Length - 2];
                                mMain.serverCounter.text = "Servers: " + (mServers.Length+1);
                                for (int i = 2; i < splitMessage.Length; i++)
                                {
                                    string[] serverFields = splitMessage[i].Split(';');
                                    mServers[i - 2] = new Servers();
                                    mServers[i - 2].IP = serverFields[0];
                                    mServers[i - 2].Port = int.Parse(serverFields[1]);
                                    mServers[i - 2].Size = serverFields[2];
                                    int size = int.Parse(mServers[i - 2].Size);
                                    // Server entry i - 2 appears in UI slot i - 1, keeping slot 0
                                    // for the default server; every listed server is given the
                                    // same ping text.
                                    mMain.Servers[i - 1].SetActive(true);
                                    Text count = mMain.Servers[i - 1].transform.FindChild("Count").GetComponent<Text>();
                                    count.text = serverFields[2] + "/100";
                                    if (size < 100)
                                    {
                                        count.color = Color.green;
                                    }
                                    else
                                    {
                                        count.color = Color.red;
                                    }
                                    // TotalCount sums the default server and every listed server,
                                    // e.g. 12 + 30 + 5 gives "Players: 47".
                                    TotalCount += int.Parse(serverFields[2]);
                                    mMain.Servers[i - 1].transform.FindChild("Ping").GetComponent<Text>().text = mMain.Ping.text;
                                }
                                mMain.AllPlayers.text = "Players: " + TotalCount;
                            }
                            break;
                        // Element 1 is the id the server assigned to this client; postUpdate sends
                        // it back as the second line of every message.
                        case "Connected":
                            if (!Connected)
                            {
                                Connected = true;
                                PlayerID = int.Parse(splitMessage[1]);
                            }
                            else
                            {
                                Connected = true;
                                PlayerID = int.Parse(splitMessage[1]);
                            }
                            break;
                    }
                }
                catch
                {

                }
                // An exception during parsing leaves the message at the front of the queue. This
                // removal drops it, like a handled message, so a bad packet is skipped rather than
                // retried on every loop.
                if (lastMessages.Count > 0)
                    lastMessages.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// One server-list entry; Size stays a string because it is displayed as received and only
    /// parsed where a number is needed.
    /// </summary>
    public class Servers
    {
        public string IP;
        public int Port;
        public string Size;
    }

    /// <summary>
    /// Each element from index 2 is one player's record of colon-separated fields, read in order:
    /// id, name, chat text, character index, chat id, vehicle id, then either riding data or
    /// on-foot data. Any parse or index error propagates to Update, which drops the rest of the
    /// message, including later records.
    /// </summary>
    public void ProcessMessage(string[] splitMessage)
    {
        for (int i = 2; i < splitMessage.Length; i++)
        {
            scanner.setData(splitMessage[i].Split(':'));
            int pid = scanner.nextInt();
            string name = scanner.nextString();
            string chat = scanner.nextString();
            int character = scanner.nextInt();
            // Caps the index at 1, so a character value of 3 uses Characters[1].
            character = character > 1 ? 1 : character;
            int ChatID = scanner.nextInt();
            PlayerPacket player = null;
            // The first record for a pid creates its entry; scene objects are built below only
            // when they are missing.
            if (!PlayerList.TryGetValue(pid, out player))
            {
                player = new PlayerPacket();
                PlayerList.Add(pid, player);
            }
            player.lastUpdate = Time.time;
            if (player.player == null)
            {
                // The name label is added at runtime, and Name.Start builds its text mesh later,
                // so mName is set here for Start to pick up.
                Transform ptran = Instantiate(mMain.Characters[character]);
                player.Name = name;
                player.player = ptran.gameObject.GetComponent<Player>();
                player.pname = ptran.gameObject.AddComponent<Name>();
                player.pname.mName = name;
                player.pname.Offset = 0.65f;
            }
            // A chat line is shown once per new ChatID; a record that repeats the id or has empty
            // chat adds nothing.
            if (player.ChatID != ChatID && !chat.Equals(String.Empty))
            {
                player.ChatID = ChatID;
                mMain.EnterMessage(player.Name, chat);
            }
            player.lastUpdate = Time.time;

            // Any vehicle id other than -1 means the player is riding that vehicle.
            int vid = scanner.nextInt();
            if (vid != -1)
            {
                player.player.Riding = true;
                if (player.vehicle == null || player.VehicleID != vid)
                {
                    if (player.VehicleID != vid)
                        if (player.vehicle != null)
                        {
                            // The player may be parented to the old vehicle; detaching it first
                            // keeps Destroy from removing the player object along with the
                            // vehicle.
                            player.player.transform.parent = null;
                            Destroy(player.vehicle.gameObject);
                        }
                    player.VehicleID = vid;
                    Transform vtran = Instantiate(mMain.Vehicles[vid]);

                    player.vehicle = vtran.gameObject.GetComponent<Vehicle>();
                    // Remote vehicles get no interpolation and discrete collision detection; their
                    // pose is written directly from each record.
                    player.vehicle.mRigidbody.interpolation = RigidbodyInterpolation.None;
                    player.vehicle.mRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
                    player.vname = vtran.gameObject.AddComponent<Name>();
                    player.vname.mName = player.Name;
                    player.vname.Offset = 0.6f;
                    // Until Name.Start has run, mMesh is null and only mName can be set, which
                    // Start then copies into the mesh. The labels below follow the same pattern.
                    if (player.pname.mMesh != null)
                        player.pname.mMesh.text = String.Empty;
                    else
                        player.pname.mName = String.Empty;
                    player.vname.enabled = true;
                    // While riding, the character is hidden and the vehicle's label carries the
                    // player's name.
                    player.player.gameObject.SetActive(false);
                }
                else if (!player.wasInVehicle)
                {
                    // Same vehicle as before, but the previous record had the player on foot: hide
                    // the character and move the name onto the vehicle.
                    player.player.gameObject.SetActive(false);
                    if (player.vname.mMesh != null)
                        player.vname.mMesh.text = player.Name;
                    else
                        player.vname.mName = player.Name;
                }

                string vstate = scanner.nextString();
                // State "2" is the code postUpdate sends for a bike. The rider is shown, seated
                // and parented, and the parent check keeps this from repeating on every record.
                if (vstate.Equals("2") && player.player.transform.parent == null)
                {
                    player.player.ikActive = true;
                    player.player.gameObject.SetActive(true);
                    Bike bike = player.vehicle.GetComponent<Bike>();
                    // The rider is placed on the seat before being parented, so it keeps that pose
                    // relative to the bike.
                    player.player.transform.position = bike.Seat.transform.position;
                    player.player.transform.rotation = bike.Seat.transform.rotation;
                    player.player.gameObject.SetActive(true);
                    player.player.mBike = bike;
                    // The collider and physics are turned off while seated; the on-foot branch
                    // turns them back on.
                    player.player.GetComponent<CapsuleCollider>().enabled = false;
                    player.player.GetComponent<Rigidbody>().isKinematic = true;
                    player.disabledColliders = true;
                    player.player.transform.parent = bike.transform;
                    player.vname.mName = player.Name;
                    player.vname.enabled = true;
                    if (player.pname.mMesh != null)
                        player.pname.mMesh.text = String.Empty;
                    else
                        player.pname.mName = String.Empty;
                }

                // Pose and motion fields follow in the order postUpdate writes them: position,
                // euler angles, velocity, angular velocity, input axis, torque axis.
                player.vehicle.transform.position = scanner.nextVector3();

                // Objects farther than Main.vis from this component's object are deactivated; the
                // remaining fields are still read, so the scanner stays aligned.
                if (Vector3.Distance(transform.position, player.vehicle.transform.position) > Main.vis)
                    player.vehicle.gameObject.SetActive(false);
                else
                    player.vehicle.gameObject.SetActive(true);

                player.vehicle.transform.eulerAngles = scanner.nextVector3();

                player.vehicle.mRigidbody.velocity = scanner.nextVector3();
                player.vehicle.mRigidbody.angularVelocity = scanner.nextVector3();
                player.vehicle.SetInputAxis(scanner.nextVector2());
                player.vehicle.SetTorqueAxis(scanner.nextVector2());
                // Remembered so the next on-foot record knows to restore the character.
                player.wasInVehicle = true;
            }
            else
            {
                player.player.Riding = false;
                // On the first on-foot record after riding, restore the collider and physics,
                // detach from the vehicle and relabel it as the player's vehicle.
                if (player.wasInVehicle)
                {
                    player.player.ikActive = false;
                    player.wasInVehicle = false;
                    player.player.GetComponent<CapsuleCollider>().enabled = true;
                    player.player.GetComponent<Rigidbody>().isKinematic = false;
                    player.player.transform.parent = null;
                    if (player.vname.mMesh != null)
                        player.vname.mMesh.text = player.Name + "'s Vehicle";
                    else
                        player.vname.mName = player.Name + "'s Vehicle";
                    if (player.pname.mMesh != null)
                        player.pname.mMesh.text = player.Name;
                    else
                        player.pname.mName = player.Name;
                }
                // On-foot fields follow postUpdate's order: weapon flag, dead flag, weapon id,
                // auto-fire flag, last sniper bullet, then five vectors.
                player.player.hasWeapon = scanner.nextString().Equals("1");
                bool dead = scanner.nextString().Equals("1");
                // Die and Alive are called only when the dead flag changes, not on every record.
                if (dead && !player.player.Dead)
                {
                    player.player.Die();
                }
                else if (!dead && player.player.Dead)
                {
                    player.player.Alive();
                }
                int wid = scanner.nextInt();
                // The weapon object is removed when the id changed or the player no longer has a
                // weapon; the check below re-creates it from Weapons[WeaponID].
                if (player.player.WeaponID != wid && player.player.Weapon != null || (player.player.Weapon != null && !player.player.hasWeapon))
                {
                    player.player.RemoveWeapon();
                }
                player.player.WeaponID = wid;
                player.player.FiringAuto = scanner.nextString().Equals("1");
                player.player.lastSniperBullet = scanner.nextInt();
                if (player.player.hasWeapon && player.player.Weapon == null)
                {
                    player.player.SetWeapon(Instantiate(mMain.Weapons[player.player.WeaponID]), player.player.WeaponID);
                }

                player.player.transform.position = scanner.nextVector3();

                if (Vector3.Distance(transform.position, player.player.transform.position) > Main.vis)
                    player.player.gameObject.SetActive(false);
                else
                    player.player.gameObject.SetActive(true);

                // Assigning forward turns the character to face the sent direction.
                player.player.transform.forward = scanner.nextVector3();
                player.player.mRigidbody.velocity = scanner.nextVector3();
                player.player.Dir = scanner.nextVector3();
                player.player.SniperDirection = scanner.nextVector3();

                // After the on-foot data comes the id of a vehicle the player has but is not in,
                // or -1 for none.
                int cid = scanner.nextInt();
                if (cid != -1)
                {
                    if (player.vehicle == null || player.VehicleID != cid)
                    {
                        if (player.VehicleID != vid)
                            if (player.vehicle != null)
                            {
                                player.player.transform.parent = null;
                                Destroy(player.vehicle.gameObject);
                            }
                        player.VehicleID = cid;
                        // Labelled "<name>'s Vehicle", which sets a parked vehicle apart from one
                        // being ridden.
                        Transform vtran = Instantiate(mMain.Vehicles[cid]);

                        player.vehicle = vtran.gameObject.GetComponent<Vehicle>();
                        player.vehicle.mRigidbody.interpolation = RigidbodyInterpolation.None;
                        player.vehicle.mRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
                        player.vname = vtran.gameObject.AddComponent<Name>();
                        if (player.vname.mMesh != null)
                            player.vname.mMesh.text = player.Name + "'s Vehicle";
                        else
                            player.vname.mName = player.Name + "'s Vehicle";
                        player.vname.Offset = 0.6f;
                        if (player.pname.mMesh != null)
                            player.pname.mMesh.text = player.Name;
                        else
                            player.pname.mName = player.Name;
                        player.vname.enabled = true;
                    }
                    player.vehicle.transform.position = scanner.nextVector3();
                    if (Vector3.Distance(transform.position, player.vehicle.transform.position) > Main.vis)
                        player.vehicle.gameObject.SetActive(false);
                    else
                        player.vehicle.gameObject.SetActive(true);
                    player.vehicle.transform.eulerAngles = scanner.nextVector3();
                    player.vehicle.mRigidbody.velocity = scanner.nextVector3();
                    player.vehicle.mRigidbody.angularVelocity = scanner.nextVector3();
                    player.vehicle.SetInputAxis(scanner.nextVector2());
                    player.vehicle.SetTorqueAxis(scanner.nextVector2());
                }
                else
                {
                    // With -1, any remaining vehicle object for this player is destroyed.
                    if(player.vehicle != null)
                    Destroy(player.vehicle.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Client-side state for one remote player, kept between records so that changes to vehicle,
    /// chat and riding can be detected.
    /// </summary>
    public class PlayerPacket
    {
        public string Name = String.Empty;
        public Player player;
        /// <summary>
        /// Last chat id already shown; a record repeating it adds no chat line.
        /// </summary>
        public int ChatID = 0;
        public Vehicle vehicle;
        /// <summary>
        /// -1 until a vehicle has been built.
        /// </summary>
        public int VehicleID = -1;
        public bool wasInVehicle = false;
        public bool disabledColliders = false;
        public Name vname;
        public Name pname;
        /// <summary>
        /// Time.time of the last record; Update destroys the objects after 4 seconds without a new
        /// one.
        /// </summary>
        public float lastUpdate = 0.0f;
    }

    /// <summary>
    /// Builds one Update datagram and sends it on the open client: header lines, then a colon
    /// record whose fields after the name match what ProcessMessage reads after a player id.
    /// </summary>
    public void postUpdate()
    {
        MessageNumber++;
        // Numbers are written with the invariant culture, as the scanner reads them, whatever the locale.
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

        StringBuilder messageBuilder = new StringBuilder();

        messageBuilder.Append("Update\n");
        messageBuilder.Append(PlayerID);
        messageBuilder.Append('\n');
        messageBuilder.Append(MessageNumber);
        messageBuilder.Append('\n');

        // Three lines of position: the car's while driving one, otherwise the player's.
        if (mMain.inCar && mMain.mCar != null)
        {
            messageBuilder.Append(mMain.mCar.transform.position.x + "\n" + mMain.mCar.transform.position.y + "\n" + mMain.mCar.transform.position.z);
            messageBuilder.Append('\n');
        }
        else
        {
            messageBuilder.Append(Main.mPlayer.transform.position.x + "\n" + Main.mPlayer.transform.position.y + "\n" + Main.mPlayer.transform.position.z);
            messageBuilder.Append('\n');
        }
        // Squared view distance, e.g. a vis of 100 sends 10000.
        messageBuilder.Append((Main.vis*Main.vis) + "\n");

        messageBuilder.Append(Main.PlayerName);

        messageBuilder.Append(':');

        // Colons are stripped because the receiver splits records on ':', and a colon in the text
        // would shift every later field.
        messageBuilder.Append(Main.ChatText.Replace(":", string.Empty));

        messageBuilder.Append(':');

        messageBuilder.Append(Main.CharacterID);

        messageBuilder.Append(':');

        messageBuilder.Append(Main.ChatInt);

        messageBuilder.Append(':');

        if (mMain.inCar)
        {

            messageBuilder.Append(mMain.VehicleID);

            messageBuilder.Append(':');

            // The vehicle type code is read back as the vehicle state: bike 2, car 1, plane 3.
            if (mMain.mCar.vehicle == Vehicle.VehicleType.Bike)
            {
                messageBuilder.Append('2');
            }
            else if (mMain.mCar.vehicle == Vehicle.VehicleType.Car)
            {
                messageBuilder.Append('1');
            }
            else if (mMain.mCar.vehicle == Vehicle.VehicleType.Plane)
            {
                messageBuilder.Append('3');
            }

            messageBuilder.Append(':');

            Vector3 pos = mMain.mCar.transform.position;
            Vector3 rot = mMain.mCar.transform.eulerAngles;
            Vector3 vel = mMain.mCar.mRigidbody.velocity;
            Vector3 avel = mMain.mCar.mRigidbody.angularVelocity;
            Vector2 iA = mMain.mCar.GetInputAxis();
            Vector2 tA = mMain.mCar.GetTorqueAxis();
            messageBuilder.Append(pos.x);
            messageBuilder.Append(':');
            messageBuilder.Append(pos.y);
            messageBuilder.Append(':');
            messageBuilder.Append(pos.z);
            messageBuilder.Append(':');
            messageBuilder.Append(rot.x);
            messageBuilder.Append(':');
            messageBuilder.Append(rot.y);
            messageBuilder.Append(':');
            messageBuilder.Append(rot.z);
            messageBuilder.Append(':');
            messageBuilder.Append(vel.x);
            messageBuilder.Append(':');
            messageBuilder.Append(vel.y);
            messageBuilder.Append(':');
            messageBuilder.Append(vel.z);
            messageBuilder.Append(':');
            messageBuilder.Append(avel.x);
            messageBuilder.Append(':');
            messageBuilder.Append(avel.y);
            messageBuilder.Append(':');
            messageBuilder.Append(avel.z);
            messageBuilder.Append(':');
            messageBuilder.Append(iA.x);
            messageBuilder.Append(':');
            messageBuilder.Append(iA.y);
            messageBuilder.Append(':');
            messageBuilder.Append(tA.x);
            messageBuilder.Append(':');
            messageBuilder.Append(tA.y);
        }
        else
        {
            // -1 in the vehicle slot tells ProcessMessage to read the on-foot fields.
            messageBuilder.Append("-1:");

            messageBuilder.Append(Main.mPlayer.hasWeapon ? '1' : '0');
            messageBuilder.Append(':');
            messageBuilder.Append(Main.mPlayer.Dead ? '1' : '0');
            messageBuilder.Append(':');
            messageBuilder.Append(Main.mPlayer.WeaponID);
            messageBuilder.Append(':');
            messageBuilder.Append(Main.mPlayer.FiringAuto ? '1' : '0');
            messageBuilder.Append(':');
            messageBuilder.Append(Main.mPlayer.lastSniperBullet);
            messageBuilder.Append(':');

            Vector3 pos = Main.mPlayer.transform.position;
            Vector3 forw = Main.mPlayer.transform.forward;
            Vector3 vel = Main.mPlayer.mRigidbody.velocity;
            Vector3 dir = Main.mPlayer.Dir;
            Vector3 dirsn = Main.mPlayer.SniperDirection;
            messageBuilder.Append(pos.x);
            messageBuilder.Append(':');
            messageBuilder.Append(pos.y);
            messageBuilder.Append(':');
            messageBuilder.Append(pos.z);
            messageBuilder.Append(':');
            messageBuilder.Append(forw.x);
            messageBuilder.Append(':');
            messageBuilder.Append(forw.y);
            messageBuilder.Append(':');
            messageBuilder.Append(forw.z);
            messageBuilder.Append(':');
            messageBuilder.Append(vel.x);
            messageBuilder.Append(':');
            messageBuilder.Append(vel.y);
            messageBuilder.Append(':');
            messageBuilder.Append(vel.z);
            messageBuilder.Append(':');
            messageBuilder.Append(dir.x);
            messageBuilder.Append(':');
            messageBuilder.Append(dir.y);
            messageBuilder.Append(':');
            messageBuilder.Append(dir.z);
            messageBuilder.Append(':');
            messageBuilder.Append(dirsn.x);
            messageBuilder.Append(':');
            messageBuilder.Append(dirsn.y);
            messageBuilder.Append(':');
            messageBuilder.Append(dirsn.z);
            messageBuilder.Append(':');
            // A car that exists but is not being driven is sent after the on-foot data, so other
            // clients see it parked; otherwise -1 is sent.
            if (mMain.mCar != null)
            {
                messageBuilder.Append(mMain.VehicleID);
                messageBuilder.Append(':');
                Vector3 poss = mMain.mCar.transform.position;
                Vector3 rot = mMain.mCar.transform.eulerAngles;
                Vector3 vels = mMain.mCar.mRigidbody.velocity;
                Vector3 avel = mMain.mCar.mRigidbody.angularVelocity;
                Vector2 iA = mMain.mCar.GetInputAxis();
                Vector2 tA = mMain.mCar.GetTorqueAxis();
                messageBuilder.Append(poss.x);
                messageBuilder.Append(':');
                messageBuilder.Append(poss.y);
                messageBuilder.Append(':');
                messageBuilder.Append(poss.z);
                messageBuilder.Append(':');
                messageBuilder.Append(rot.x);
                messageBuilder.Append(':');
                messageBuilder.Append(rot.y);
                messageBuilder.Append(':');
                messageBuilder.Append(rot.z);
                messageBuilder.Append(':');
                messageBuilder.Append(vels.x);
                messageBuilder.Append(':');
                messageBuilder.Append(vels.y);
                messageBuilder.Append(':');
                messageBuilder.Append(vels.z);
                messageBuilder.Append(':');
                messageBuilder.Append(avel.x);
                messageBuilder.Append(':');
                messageBuilder.Append(avel.y);
                messageBuilder.Append(':');
                messageBuilder.Append(avel.z);
                messageBuilder.Append(':');
                messageBuilder.Append(iA.x);
                messageBuilder.Append(':');
                messageBuilder.Append(iA.y);
                messageBuilder.Append(':');
                messageBuilder.Append(tA.x);
                messageBuilder.Append(':');
                messageBuilder.Append(tA.y);
            }
            else
            {
                messageBuilder.Append("-1");
            }
        }
        string message = messageBuilder.ToString();
        // The culture is restored as soon as the string is built, so later formatting on this
        // thread uses the user's locale again.
        Thread.CurrentThread.CurrentCulture = culture;
        // UTF-8 matches the decoding in ReceiveData.
        byte[] packager = Encoding.UTF8.GetBytes(message);
        client.Send(packager, packager.Length);
    }

    /// <summary>
    /// Sends "Connect\nNone". Server 0 reuses the default client and the receive thread that
    /// ReceiveUDP started, and Connected waits for the server's "Connected" reply. Other numbers
    /// index mServers at ServerNumber - 1 (server 2 uses mServers[1]), replace the old thread and
    /// socket, and set Connected at once.
    /// </summary>
    public void ConnectToServer()
    {
        byte[] data = Encoding.UTF8.GetBytes("Connect\nNone");
        if (Main.ServerNumber == 0)
        {
            if (client == null)
                client = new UdpClient(ServerAddress, ServerPort);
            client.Send(data, data.Length);
        }
        else
        {
            if (client != null)
            {
                // If Abort or Close throws, client is cleared; the next step overwrites it either
                // way.
                try
                {
                    receiveThread.Abort();
                    client.Close();
                }
                catch
                {
                    client = null;
                }
            }
            client = new UdpClient(mServers[Main.ServerNumber-1].IP, mServers[Main.ServerNumber-1].Port);
            client.Send(data, data.Length);

            ServerSize = int.Parse(mServers[Main.ServerNumber - 1].Size);
            Connected = true;
            receiveThread = new Thread(new ThreadStart(ReceiveData));
            receiveThread.IsBackground = true;
            receiveThread.Start();
        }
    }
    /// <summary>
    /// Opens the default client if needed, sets its receive buffer to 20000 bytes, starts the
    /// receive thread and sends a Query. Any failure closes and clears the client and sets
    /// Disconnected for Update to handle.
    /// </summary>
    public void ReceiveUDP()
    {
        try
        {
            if(client == null)
                client = new UdpClient(ServerAddress, ServerPort);
            client.Client.ReceiveBufferSize = 20000;

            receiveThread = new Thread(new ThreadStart(ReceiveData));
            receiveThread.IsBackground = true;
            receiveThread.Start();
            byte[] data = Encoding.UTF8.GetBytes("Query\nNone");
            client.Send(data, data.Length);
        }
        catch
        {
            if (client != null)
            {
                client.Close();
                client = null;
            }
            Disconnected = true;
        }
    }
    int byteslen;
    /// <summary>
    /// Runs on the background thread: blocks on Receive, decodes each datagram as UTF-8 and appends
    /// it to lastMessages under the shared lock, leaving all parsing to Update on the main thread.
    /// The loop ends when Receive throws, for example after the client is closed or the thread is
    /// aborted, and the exception's hash code is stored in lastMessage.
    /// </summary>
    private void ReceiveData()
    {
        // Any remote address is accepted; Receive fills in the sender.
        IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
        try
        {
            while (true)
            {
                byte[] messageBytes = client.Receive(ref endPoint);

                byteslen = messageBytes.Length;

                String message = Encoding.UTF8.GetString(messageBytes);
                
                lock (lastMessages)
                    lastMessages.Add(message);
                hasMessage = true;
            }
        }
        catch (Exception e)
        {
            lastMessage = e.GetHashCode() + String.Empty;
        }
    }

    private static Dictionary<string, int> bk = new Dictionary<string, int>();

    /// <summary>
    /// A cursor over one record's fields. Each next method reads at index e and advances it by the
    /// number of fields it consumed, so fields must be read in exactly the order they were written.
    /// Floats are parsed with the invariant culture to match postUpdate, and reading past the end
    /// throws.
    /// </summary>
    public class customScanner
    {
        public string[] Data;
        public int e = 0;

        public Vector3 nextVector3()
        {
            // For the fields "1.5", "2" and "-3" at e, this returns (1.5, 2, -3) and moves e on by
            // 3.
            Vector3 toReturn = new Vector3(float.Parse(Data[e], CultureInfo.InvariantCulture), float.Parse(Data[e + 1], CultureInfo.InvariantCulture), float.Parse(Data[e + 2], CultureInfo.InvariantCulture));
            e += 3;
            return toReturn;
        }

        public Vector2 nextVector2()
        {
            Vector2 toReturn = new Vector2(float.Parse(Data[e], CultureInfo.InvariantCulture), float.Parse(Data[e + 1], CultureInfo.InvariantCulture));
            e += 2;
            return toReturn;
        }

        public int nextInt()
        {
            int toReturn = int.Parse(Data[e]);
            e++;
            return toReturn;
        }

        public float nextFloat()
        {
            float toReturn = float.Parse(Data[e], CultureInfo.InvariantCulture);
            e++;
            return toReturn;
        }

        public string nextString()
        {
            string toReturn = Data[e];
            e++;
            return toReturn;
        }

        public void setData(string[] v)
        {
            // Starts a new record and resets the cursor to its first field.
            Data = v;
            e = 0;
        }
    }
}
