// The start's scene: what the Unity editor's scene and prefabs would hold, built in code, with the
// public fields filled as the inspector would fill them. Blank placeholders stand for art and sound.
using System;
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every parentless object and prefab is listed in Roots, which Host.Find searches by name. Main is
/// the Main component that Host's default command invokes methods on.
/// </summary>
public static class Scene
{
    public static readonly List<GameObject> Roots = new List<GameObject>();
    public static Main Main;

    /// <summary>
    /// Only parentless objects join Roots. The parent is set before the position, so the position
    /// is relative to the parent. For roots it is the world position. Objects made inactive are
    /// hidden from Host.Show's interface tree.
    /// </summary>
    static GameObject Obj(string name, Transform parent = null, Vector3 position = default, bool active = true)
    {
        var g = new GameObject(name);
        if (parent == null) Roots.Add(g);
        g.transform.parent = parent;
        g.transform.localPosition = position;
        g.SetActive(active);
        return g;
    }

    /// <summary>
    /// Prefabs go into Roots too, so Host.Find can reach them by name.
    /// </summary>
    static GameObject Prefab(string name)
    {
        var g = new GameObject(name) { isPrefab = true };
        Roots.Add(g);
        return g;
    }

    static T Add<T>(GameObject g) where T : Component => g.AddComponent<T>();
    /// <summary>
    /// Each clip is one second long: 44100 samples, one channel, at 44100 Hz, not streamed.
    /// </summary>
    static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

    static Text Label(string name, Transform parent, string text = "")
    {
        var t = Add<Text>(Obj(name, parent));
        t.text = text;
        return t;
    }

    static BoxCollider Box(GameObject g, Vector3 center, Vector3 size, bool trigger = false)
    {
        var b = Add<BoxCollider>(g);
        b.center = center;
        b.size = size;
        b.isTrigger = trigger;
        return b;
    }

    static Rigidbody Body(GameObject g, float mass, float drag, float angularDrag)
    {
        var r = Add<Rigidbody>(g);
        r.mass = mass;
        r.drag = drag;
        r.angularDrag = angularDrag;
        return r;
    }

    static AudioSource Sound(GameObject g, string clip, bool loop = false)
    {
        var a = Add<AudioSource>(g);
        a.clip = Clip(clip);
        a.loop = loop;
        return a;
    }

    /// <summary>
    /// Builds the hit and spark effect prefabs, which Character and Car receive. That is why Build
    /// creates them first.
    /// </summary>
    static Transform Effect(string name)
    {
        var g = Prefab(name);
        Add<DeadParticle>(g).Life = 1f;
        return g.transform;
    }

    /// <summary>
    /// Each shop display is a prefab with a single child named Model.
    /// </summary>
    static Transform Display(string name)
    {
        var g = Prefab(name);
        Obj("Model", g.transform);
        return g.transform;
    }

    /// <summary>
    /// Spaces the keys evenly over times 0 to 1. Curve(0, 1, 0.6) puts keys at 0, 0.5 and 1 with
    /// values 0, 1 and 0.6.
    /// </summary>
    static AnimationCurve Curve(params float[] values) => new AnimationCurve(values.Select((v, i) => new Keyframe(i / (values.Length - 1f), v)).ToArray());

    /// <summary>
    /// The capsule is centred 0.6 up, 0.9 tall and 0.2 in radius. It spans 0.15 to 1.05 above the
    /// pivot.
    /// </summary>
    static Transform Character(string name, Transform hit)
    {
        var g = Prefab(name);
        var rb = Body(g, 1f, 0f, 0.05f);
        var capsule = Add<CapsuleCollider>(g);
        capsule.center = new Vector3(0f, 0.6f, 0f);
        capsule.radius = 0.2f;
        capsule.height = 0.9f;
        var p = Add<Player>(g);
        p.animator = g.GetComponent<Animator>();
        p.mRigidbody = rb;
        p.audioSource = Sound(g, "Steps");
        p.Hit = hit;
        p.aHit = Clip("Hit");
        p.aJump = Clip("Jump");
        p.aSniper = Clip("Sniper");
        p.aAK47 = Clip("AK47");
        p.aScope = Clip("Scope");
        p.Speed = 2f;
        // Two holder points on the character: index 0 is the right hand and index 1 the shoulder.
        p.WeaponHolder = new[] { Obj("RightHand", g.transform, new Vector3(0.2f, 0.9f, 0.1f)).transform, Obj("Shoulder", g.transform, new Vector3(0.15f, 1.1f, 0.1f)).transform };
        return g.transform;
    }

    /// <summary>
    /// Holds the parts every vehicle shares: the Vehicle with its type, a Rigidbody and a box
    /// collider. The caller adds the car, bike or plane component and stores it on the Vehicle.
    /// </summary>
    static Vehicle Ride(string name, Vehicle.VehicleType type, float mass, Vector3 center, Vector3 size, float drag, float angularDrag)
    {
        var g = Prefab(name);
        var v = Add<Vehicle>(g);
        v.vehicle = type;
        v.mRigidbody = Body(g, mass, drag, angularDrag);
        Box(g, center, size);
        return v;
    }

    static Transform Car(int i, Transform spark)
    {
        // i runs from 0 to 8. MaxVelocity 5 + i and MaxAcceleration 8 + i give Car0 5 and 8, and
        // Car8 13 and 16.
        var v = Ride("Car" + i, Vehicle.VehicleType.Car, 1f, new Vector3(0f, 0.3f, 0f), new Vector3(0.5f, 0.3f, 0.9f), 1f, 5f);
        var c = v.mCar = Add<Car>(v.gameObject);
        var t = v.transform;
        // The two wheels at z −0.35 come first, left then right, followed by the two at z +0.35.
        c.Wheels = new[] { new Vector3(-0.2f, 0.2f, -0.35f), new Vector3(0.2f, 0.2f, -0.35f), new Vector3(-0.2f, 0.2f, 0.35f), new Vector3(0.2f, 0.2f, 0.35f) }
            .Select((p, w) => Obj("Wheel" + w, t, p).transform).ToArray();
        c.ShadowPlane = Obj("Shadow", t).transform;
        c.Center = Obj("Center", t, new Vector3(0f, 0.1f, 0f)).transform;
        c.mEngine = Sound(v.gameObject, "Engine", true);
        c.mDrift = Sound(v.gameObject, "Drift", true);
        c.mNitro = Sound(v.gameObject, "Nitro");
        c.mBase = Sound(v.gameObject, "Base");
        c.mCollision = Clip("Crash");
        c.mSplash = Clip("Splash");
        c.mNitroStart = Clip("NitroStart");
        c.mSpark = spark;
        // The spark effect also serves as the splash effect.
        c.mSplashParticle = spark;
        c.cSteer = Curve(0f, 1f, 0.6f);
        c.SlipMax = 0.1f;
        c.SkidFxMin = 0.5f;
        c.SkidMaxIn = 3f;
        c.MaxVelocity = 5f + i;
        c.Acceleration = 5f;
        c.MaxAcceleration = 8f + i;
        c.GasLerp = 1f;
        return t;
    }

    static Transform Bike(int i)
    {
        // i is 0 or 1, so Speed is 8 for Bike0 and 10 for Bike1.
        var v = Ride("Bike" + i, Vehicle.VehicleType.Bike, 1f, new Vector3(0f, 0.25f, 0f), new Vector3(0.2f, 0.6f, 0.8f), 1f, 3f);
        var b = v.mBike = Add<Bike>(v.gameObject);
        var t = v.transform;
        // This engine sound is set to play on awake and is not kept in any field.
        Sound(v.gameObject, "BikeEngine", true).playOnAwake = true;
        b.Seat = Obj("Seat", t, new Vector3(0f, 0.4f, -0.1f)).transform;
        b.rHand = Obj("RightGrip", t, new Vector3(0.15f, 0.6f, 0.25f)).transform;
        b.lHand = Obj("LeftGrip", t, new Vector3(-0.15f, 0.6f, 0.25f)).transform;
        b.rLeg = Obj("RightPeg", t, new Vector3(0.12f, 0.2f, 0f)).transform;
        b.lLeg = Obj("LeftPeg", t, new Vector3(-0.12f, 0.2f, 0f)).transform;
        b.rKnee = Obj("RightKnee", t, new Vector3(0.15f, 0.45f, 0.15f)).transform;
        b.lKnee = Obj("LeftKnee", t, new Vector3(-0.15f, 0.45f, 0.15f)).transform;
        b.rLegGround = Obj("RightFootGround", t, new Vector3(0.2f, 0f, 0f)).transform;
        b.SteerHead = Obj("SteerHead", t, new Vector3(0f, 0.5f, 0.3f)).transform;
        b.Center = Obj("Center", t, new Vector3(0f, 0.2f, 0f)).transform;
        b.fWHeel = Obj("FrontWheel", t, new Vector3(0f, 0.15f, 0.35f)).transform;
        b.bWheel = Obj("BackWheel", t, new Vector3(0f, 0.15f, -0.35f)).transform;
        b.cSteer = Curve(0f, 1f, 0.6f);
        b.Speed = 8f + i * 2f;
        b.Torque = 4f;
        b.DistToGround = 0.3f;
        return t;
    }

    static Transform Plane(int i)
    {
        // Planes weigh 100, against 1 for cars and bikes, and have no linear drag. Engine power is
        // 1500 for Plane0 and 2500 for Plane1.
        var v = Ride("Plane" + i, Vehicle.VehicleType.Plane, 100f, new Vector3(0f, 0.25f, 0f), new Vector3(1.5f, 0.6f, 1.5f), 0f, 0.05f);
        var p = v.mPlane = Add<PlaneScript>(v.gameObject);
        p.maxLift = 1100f;
        p.distToGround = 0.3f;
        p.Torque = 100f;
        p.Ground = 50f;
        p.enginePower = 1500f + i * 1000f;
        return v.transform;
    }

    static Transform Weapon(string name)
    {
        var g = Prefab(name);
        Add<Weapon>(g);
        // The flash sits under Shoot, 0.4 ahead of the weapon, and starts inactive.
        Obj("MuzzleFlash", Obj("Shoot", g.transform, new Vector3(0f, 0f, 0.4f)).transform, default, false);
        return g.transform;
    }

    /// <summary>
    /// The control points become children CP0, CP1 and so on before the CurvySpline is added.
    /// CurvySpline.ControlPoints reads the children, so these are its points in order.
    /// </summary>
    static CurvySpline Spline(string name, Transform parent, Vector3 position, params Vector3[] points)
    {
        var g = Obj(name, parent, position);
        for (int i = 0; i < points.Length; i++) Obj("CP" + i, g.transform, points[i]);
        return Add<CurvySpline>(g);
    }

    public static Main Build(string address, int port)
    {
        // Clears the list so a second Build starts a fresh Roots.
        Roots.Clear();
        var hit = Effect("HitEffect");
        var spark = Effect("Spark");

        // The world
        Add<Light>(Obj("Directional Light", null, new Vector3(0f, 30f, 0f))).shadows = LightShadows.Hard;
        // The collider is centred 0.5 up and 1 tall, so its top is at y = 1. The spawn points at y
        // = 1.2 start 0.2 above it.
        Box(Obj("Ground"), new Vector3(0f, 0.5f, 0f), new Vector3(400f, 1f, 400f));
        var spawns = new[] { Obj("SpawnPoint0", null, new Vector3(0f, 1.2f, 0f)).transform, Obj("SpawnPoint1", null, new Vector3(3f, 1.2f, 0f)).transform };
        // Skidmarks takes its MeshFilter in Start, so the filter and renderer are added first.
        var skid = Obj("Skidmaker");
        Add<MeshFilter>(skid);
        Add<MeshRenderer>(skid).sharedMaterials = new[] { new Material("Skidmark") };
        Add<Skidmarks>(skid);

        // The main camera, with the game's managers
        var cam = Obj("Main Camera", null, new Vector3(0f, 5f, -10f));
        // The MainCamera tag lets Camera.main find this camera. Main, Networker, Follow and FPS
        // all sit on this one object.
        cam.tag = "MainCamera";
        Add<Camera>(cam);
        Sound(cam, "Counting", true);
        var m = Main = Add<Main>(cam);
        var net = Add<Networker>(cam);
        // The address and port come from Host's command-line arguments.
        net.ServerAddress = address;
        net.ServerPort = port;
        var follow = Add<Follow>(cam);
        follow.Speed = 5f;
        follow.LerpAngle = 5f;
        // Follow is prepared for following a character, then left disabled.
        follow.SetForChar();
        follow.enabled = false;
        var fpsText = Add<TextMesh>(Obj("FPSText", cam.transform, new Vector3(0f, 0.3f, 1f)));
        Add<FPS>(cam).mText = fpsText;

        m.ShareImage = new Texture2D(8, 8);
        m.Deathrun = Obj("Deathrun", null, new Vector3(50f, 1.2f, 50f)).transform;
        m.DeathrunOP = Obj("DeathrunOP", null, new Vector3(-50f, 1.2f, 50f)).transform;
        m.SpawnPoints = spawns;
        m.SpawnCam = Obj("SpawnCam", null, new Vector3(0f, 2f, -40f));
        m.ChoosePoint = Obj("ChoosePoint", null, new Vector3(0f, 1.2f, -36f));
        m.ChoosePoint.transform.forward = Vector3.back;
        m.ScopeCam = Obj("ScopeCam", null, default, false);
        Add<Camera>(Obj("ScopeLens", m.ScopeCam.transform)).enabled = false;
        // The shop area is far from play. The holders sit at (500, 50, 500), and the shop camera
        // is 5 units behind and 1 above them. It starts inactive, and so does the weapon holder,
        // which is 0.5 higher.
        m.ShopCam = Obj("ShopCam", null, new Vector3(500f, 51f, 495f), false);
        Add<Camera>(m.ShopCam);
        m.CarHolder = Obj("CarHolder", null, new Vector3(500f, 50f, 500f)).transform;
        m.BikeHolder = Obj("BikeHolder", null, new Vector3(500f, 50f, 500f)).transform;
        m.PlaneHolder = Obj("PlaneHolder", null, new Vector3(500f, 50f, 500f)).transform;
        m.WeaponHolder = Obj("WeaponHolder", null, new Vector3(500f, 50.5f, 500f), false).transform;

        // Prefabs
        m.Characters = new[] { Character("Character0", hit), Character("Character1", hit) };
        // Nine cars (indices 0–8), then two bikes and two planes: thirteen vehicles. The price
        // arrays below have one entry per car, shop bike, shop plane and shop weapon: 9, 2, 2 and
        // 2.
        m.Vehicles = Enumerable.Range(0, 9).Select(i => Car(i, spark)).Concat(new[] { Bike(0), Bike(1), Plane(0), Plane(1) }).ToArray();
        m.ShopBikes = new[] { Display("ShopBike0"), Display("ShopBike1") };
        m.ShopPlanes = new[] { Display("ShopPlane0"), Display("ShopPlane1") };
        m.ShopWeapons = new[] { Display("ShopAK47"), Display("ShopSniper") };
        m.Weapons = new[] { Weapon("AK47"), Weapon("Sniper") };
        m.ShopCarsPrice = new[] { 2000, 3000, 4000, 5000, 6000, 7000, 8000, 9000, 12000 };
        m.ShopBikesPrice = new[] { 1500, 2500 };
        m.ShopPlanesPrice = new[] { 9000, 15000 };
        m.ShopWeaponsPrice = new[] { 3000, 4000 };
        m.Police = Clip("Police");
        m.Beep = Clip("Beep");
        m.Button = Clip("Button");
        m.CarSwitchSound = Clip("CarSwitch");
        m.CheckPointSound = Clip("CheckPoint");

        // The interface
        var canvas = Obj("Canvas").transform;
        // Only Menu is active at first under the canvas. The other windows start inactive and stay
        // out of Show's output until switched on.
        m.Menu = Obj("Menu", canvas);
        m.bane = Label("PlayerName", m.Menu.transform);
        m.ServerList = Obj("ServerList", m.Menu.transform);
        m.serverCounter = Label("ServerCounter", m.ServerList.transform);
        m.AllPlayers = Label("AllPlayers", m.ServerList.transform);
        m.Server = Obj("MainServer", m.ServerList.transform, default, false);
        m.PlayerCount = Label("PlayerCount", m.Server.transform);
        m.Ping = Label("Ping", m.Server.transform);
        // Four rows: MainServer with its PlayerCount and Ping labels, then Room1 to Room3, each
        // with a Count and a Ping label, all inactive at first.
        m.Servers = new[] { m.Server }.Concat(Enumerable.Range(1, 3).Select(i =>
        {
            var row = Obj("Room" + i, m.ServerList.transform, default, false);
            Label("Count", row.transform);
            Label("Ping", row.transform);
            return row;
        })).ToArray();
        m.Dis = Obj("Disconnected", canvas, default, false);
        Label("Message", m.Dis.transform, "No connection to the server");
        m.InputWindow = Obj("NameWindow", canvas, default, false);
        m.Field = Add<InputField>(Obj("NameField", m.InputWindow.transform));
        m.Settings = Obj("Settings", canvas, default, false);
        m.GraphicsOn = Label("AntiAliasing", m.Settings.transform);
        m.ShadowOn = Label("ShadowQuality", m.Settings.transform);
        m.Shadow = Add<Slider>(Obj("ShadowDistance", m.Settings.transform));
        // ShadowDistance goes up to 100; ViewDistance runs from 50 to 200.
        m.Shadow.maxValue = 100f;
        m.Vis = Add<Slider>(Obj("ViewDistance", m.Settings.transform));
        m.Vis.minValue = 50f;
        m.Vis.maxValue = 200f;
        m.Choose = Obj("ChooseCharacter", canvas, default, false);
        m.GameInterface = Obj("GameInterface", canvas, default, false);
        var gi = m.GameInterface.transform;
        m.Health = Add<Image>(Obj("Health", gi));
        m.Moneys = new[] { Label("Money", gi) };
        m.ChatBox = Label("ChatBox", gi);
        m.ChatBox.gameObject.SetActive(false);
        m.Shop = Obj("ShopButton", gi);
        m.FootControlls = Obj("FootControls", gi);
        m.ScopeButton = Obj("ScopeButton", m.FootControlls.transform, default, false);
        m.Ammos = new[] { Label("Ammo", m.ScopeButton.transform) };
        m.EnterVehicleButton = Obj("EnterVehicleButton", m.FootControlls.transform, default, false);
        // Placed at (150, 150) under GameInterface. Host's stick command offsets from this
        // position.
        m.JoyBack = Obj("JoyStick", gi, new Vector3(150f, 150f, 0f));
        Add<Image>(m.JoyBack);
        Add<Image>(Obj("Knob", m.JoyBack.transform));
        Add<JoyStick>(m.JoyBack);
        // Host's look command finds this object by its name, CameraArea.
        Add<UIRotate>(Obj("CameraArea", gi));
        m.CarControlls = Obj("CarControls", gi, default, false);
        m.PlaneControlls = Obj("PlaneControls", gi, default, false);
        m.slider = Add<Slider>(Obj("Throttle", m.PlaneControlls.transform));
        m.FireScopeButton = Obj("FireScopeButton", gi, default, false);
        m.ShopMenu = Obj("ShopMenu", canvas, default, false);
        m.ShopPrice = Label("Price", m.ShopMenu.transform);
        m.RewardButton = Obj("RewardButton", m.ShopMenu.transform, default, false);

        // World props
        var lod = Add<FakeLOD>(Obj("FakeLOD", null, new Vector3(-20f, 1f, -20f)));
        // NearTree is 5 units from the FakeLOD object and FarTower 40.
        lod.List = new[] { Obj("NearTree", null, new Vector3(-25f, 1f, -20f)).transform, Obj("FarTower", null, new Vector3(-60f, 1f, -20f)).transform };
        var platform = Obj("MovingPlatform", null, new Vector3(-40f, 2f, 0f));
        Box(platform, default, new Vector3(2f, 0.2f, 2f));
        var mover = Add<Mover>(platform);
        mover.Offset = new Vector3(0f, 0f, 6f);
        mover.LerpSpeed = 0.1f;
        mover.StayTime = 1f;
        var rotor = Add<Rotor>(Obj("Rotor", null, new Vector3(-50f, 2f, 0f)));
        rotor.Offsete = new Vector3(0f, 90f, 0f);
        rotor.LerpSpeed = 2f;
        rotor.StayTime = 1f;
        var teleporter = Obj("Teleporter", null, new Vector3(-20f, 2f, 0f));
        // A trigger box 2 units on each side. Ender is placed 40 units further along z.
        Box(teleporter, default, new Vector3(2f, 2f, 2f), true);
        Add<Teleporter>(teleporter).Ender = Obj("TeleporterEnd", null, new Vector3(-20f, 1.2f, 40f));
        var pad = Obj("JumpPad", null, new Vector3(-30f, 1f, 0f));
        // The trigger sits 0.5 above the pad and is 2 × 1 × 2.
        var thrower = Obj("Thrower", pad.transform, new Vector3(0f, 0.5f, 0f));
        Box(thrower, default, new Vector3(2f, 1f, 2f), true);
        var push = Add<ForceThrower>(thrower);
        push.Force = 2000f;
        push.PForce = 500f;
        Add<Billboard>(Obj("Billboard", null, new Vector3(-10f, 3f, 10f)));
        var crate = Obj("Crate", null, new Vector3(0f, 3f, 15f));
        Box(crate, default, Vector3.one);
        // Kinematic at the start, so Host.Show reports the crate as held until that changes.
        Body(crate, 1f, 0.5f, 0.5f).isKinematic = true;
        Add<Fallout>(crate);

        // Roads
        var shape = Spline("RoadShape", null, new Vector3(0f, -10f, 0f), new Vector3(-2f, 0f, 0f), new Vector3(-2f, 0.2f, 0f), new Vector3(2f, 0.2f, 0f), new Vector3(2f, 0f, 0f));
        var road = Add<WakeGenerator>(Obj("Road"));
        road.TrackSpline = Spline("RoadPath", road.transform, new Vector3(60f, 1f, 0f), default, new Vector3(0f, 0f, 40f), new Vector3(20f, 0f, 60f));
        road.RoadShape = shape;
        road.RoadMat = new[] { new Material("Asphalt"), new Material("Kerb") };
        road.CapMat = new Material("RoadCap");
        road.Col = CGColliderEnum.Mesh;
        road.Scale = 1f;
        var tube = Add<WakeGeneratorHollow>(Obj("Tunnel"));
        tube.TrackSpline = Spline("TunnelPath", tube.transform, new Vector3(90f, 1f, 0f), default, new Vector3(0f, 0f, 40f));
        // The tunnel's shape is 6 wide and 3 high, placed 20 below the ground.
        tube.RoadShape = Spline("TunnelShape", tube.transform, new Vector3(0f, -20f, 0f), new Vector3(-3f, 0f, 0f), new Vector3(-3f, 3f, 0f), new Vector3(3f, 3f, 0f), new Vector3(3f, 0f, 0f));
        tube.OuterMat = new Material("TunnelOuter");
        tube.InnerMat = new Material("TunnelInner");
        tube.Scale = 1f;

        // An editor-built generator, for Tester to replace
        var g = CurvyGenerator.Create();
        g.name = "Bridge";
        Roots.Add(g.gameObject);
        g.AutoRefresh = false;
        // The modules become children of the generator. The spline made under it has no module
        // component, so the stub's FindModules skips it.
        var path = g.AddModule<InputSplinePath>();
        path.Spline = Spline("BridgePath", g.transform, new Vector3(120f, 3f, 0f), default, new Vector3(0f, 0f, 30f));
        g.AddModule<InputSplineShape>().Shape = shape;
        g.AddModule<BuildShapeExtrusion>().ScaleX = 1.5f;
        var volume = g.AddModule<BuildVolumeMesh>();
        volume.SetMaterial(0, new Material("BridgeDeck"));
        g.AddModule<CreateMesh>();
        Add<Tester>(g.gameObject);
        return m;
    }
}
