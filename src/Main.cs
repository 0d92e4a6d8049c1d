/*
 * Runs the local side of an online open-world game from one MonoBehaviour on the main camera.
 * Start loads the saved name, money and graphics settings from PlayerPrefs and begins the UDP
 * handshake through Networker. Each frame, Update sends joystick input to the on-foot Player or to
 * the current Vehicle, depending on inCar. UI buttons call the public handlers, which mostly
 * toggle panels and switch which camera renders. Shared state is static (Money, HP, PlayerName,
 * mPlayer, GodMode, Chat) so other scripts can read it and call Hit. Spawn or BeginChoose must set
 * mPlayer, and a purchase or Flip must set mCar, before any handler that uses them.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using UnityEngine.SocialPlatforms;
using System.IO;
using System;

public class Main : MonoBehaviour
{
    /// <summary>
    /// Only EnterVehicle sets this to false, when a plane is entered; Update sets it back to true
    /// every frame in both the on-foot and the vehicle branch.
    /// </summary>
    public static bool isGrounded = true;
    /// <summary>
    /// The texture that takeScreenshotAndSave encodes to PNG and shares; it is this asset, not a
    /// capture of the screen, that gets written to disk.
    /// </summary>
    public Texture2D ShareImage;
    /// <summary>
    /// Teleport target for the /deathrun chat command; DeathrunOP is the target for /runsniper.
    /// </summary>
    public Transform Deathrun;
    public Transform DeathrunOP;
    //Server Params
    public static string PlayerName = "Player"+1;
    /// <summary>
    /// Real-time stamp taken just before each ReceiveUDP call in Start, CheckSyn and Retry.
    /// </summary>
    public static float synTime = 0;
    private delegate void PopUpMethod();

    /// <summary>
    /// Money is the stored integer balance. MoneyF is the displayed value, which Update lerps from
    /// the old balance toward Money after AddMoney.
    /// </summary>
    public static int Money = 0;
    public static float MoneyF = 0;
    /// <summary>
    /// Health on a 0 to 100 scale: Hit subtracts from it, Respawn resets it to 100, and Update
    /// draws HP / 100 as the bar fill.
    /// </summary>
    public static float HP = 100;
    /// <summary>
    /// True only in the session where the FirstLoad pref was still 0; in that case Spawn grants the
    /// 10000 starting bonus instead of the daily bonus.
    /// </summary>
    public static bool FirstLoad = false;
    /// <summary>
    /// Saved under the "Vis" key (default 100), shown on the Vis slider by UpdateGraphics and
    /// updated from it by GOnVis.
    /// </summary>
    public static float vis = 100;

    private PopUpMethod mPopUpOk;
    private PopUpMethod mPopUpCancel;

    /// <summary>
    /// Both mNetworker and mFollow are fetched from this same GameObject in Start, so they must be
    /// attached alongside this script.
    /// </summary>
    public Networker mNetworker;
    public Follow mFollow;
    /// <summary>
    /// The current Player instance. It is static so that Hit can reach it, and BeginChoose,
    /// ChooseDir and Spawn replace it, so during character selection it points at the preview
    /// model.
    /// </summary>
    public static Player mPlayer;
    public Image Health;

    /// <summary>
    /// Formatted balance, "$" plus MoneyF truncated to an int, rebuilt every frame and copied into
    /// every Moneys label.
    /// </summary>
    public static string MoneyLerp;
    /// <summary>
    /// The single owned vehicle. Each purchase destroys the previous one before instantiating the
    /// new one, so only one exists at a time.
    /// </summary>
    public Vehicle mCar;
    public bool inCar = false;
    public int curVehicle;
    public Transform[] Characters;
    /// <summary>
    /// The shop assumes this layout: cars at 0 to 8, bikes at 9 and 10 (ShopItem + 9), and planes
    /// at 11 and 12 (ShopItem + 11), so at least 13 entries are expected.
    /// </summary>
    public Transform[] Vehicles;
    public Transform[] Weapons;
    public Transform[] SpawnPoints;
    public Slider Vis, Shadow;
    public Slider slider;
    /// <summary>
    /// Anti-aliasing toggle, 0 or 1. UpdateGraphics maps 1 to 2x AA and 0 to off.
    /// </summary>
    private int gGraphics;
    /// <summary>
    /// Shadow quality: 0 is off, 1 is low and 2 is medium. GOnShadowQuality cycles through the
    /// three.
    /// </summary>
    private int gShadow;
    public GameObject[] Servers;
    /// <summary>
    /// Added to 5 to get QualitySettings.shadowDistance; for example, 20 gives a distance of 25.
    /// </summary>
    private float gShadowSize;

    private Vehicle.VehicleType lastVehicleType = Vehicle.VehicleType.Car;

    //chatbox string
    public static string[] ColorTags = { "<color=#00ffffff>", "<color=#008000ff>", "<color=#00ff00ff>", "<color=#800000ff>", "<color=#808000ff>" };
    /// <summary>
    /// Closes the color tag that EnterMessage opens around each sender's name.
    /// </summary>
    public static string ColorEnder = "</color>"; 
    /// <summary>
    /// A four-line rolling chat buffer in which index 3 is the newest line. Each new line shifts
    /// the others down and drops Chat[0].
    /// </summary>
    public static string[] Chat = new string[4];

   

    /// <summary>
    /// Steering vector sent to mCar. mInputX and mInputY each change one component and then push
    /// the whole vector.
    /// </summary>
    public Vector2 InputAxis = new Vector2();

    //Char id

    public static int ServerNumber = 0;
    /// <summary>
    /// Index into Characters. ChooseDir keeps it clamped to the array bounds, and Spawn
    /// instantiates that prefab.
    /// </summary>
    public static int CharacterID = 0;

    #region shop

    public Transform WeaponHolder;

    public Transform CarHolder;
    public Transform BikeHolder;
    public Transform PlaneHolder;
    /// <summary>
    /// The Shop* preview arrays and the *Price arrays are parallel and indexed by ShopItem within
    /// the current ShopCategory.
    /// </summary>
    public Transform[] ShopPlanes;
    public Transform[] ShopWeapons;
    public Transform[] ShopBikes;
    public int[] ShopCarsPrice;
    public int[] ShopBikesPrice;
    public int[] ShopPlanesPrice;
    public int[] ShopWeaponsPrice;
    #endregion
    public GameObject ServerList, SpawnCam, ChoosePoint, Choose, InputWindow, PlaneControlls, JoyBack, FireScopeButton, ScopeCam, ScopeButton, EnterVehicleButton, RewardButton, ShopMenu, ShopCam, CarControlls;
    public GameObject FootControlls, GameInterface, Menu, Settings, Shop, Server, Dis;
    //UI
    public InputField Field;
    public Text ChatBox, serverCounter;
    public Text bane, GraphicsOn, ShadowOn;
    public Text ShopPrice, AllPlayers, PlayerCount, Ping;
    public Text[] Moneys;
    public Text[] Ammos;

    public Text cfirst, csecond, cthird;
    //Audio

    public AudioSource audioSource;
    public AudioClip Police, Beep, Button, CarSwitchSound, CheckPointSound;

    public bool first = true;
    //Keyboard
    public TouchScreenKeyboard keyboard;
    /// <summary>
    /// Whether the chat box is visible. EnterMessage plays the police sound for ordinary messages
    /// only while this is true.
    /// </summary>
    public bool ChatOn = false;
    /// <summary>
    /// Count of non-empty, non-command lines the local player has submitted.
    /// </summary>
    public static int ChatInt = 0;
    public static string ChatText = string.Empty;

    /// <summary>
    /// Time of the last AddMoney call. Update grants 600 once 120 seconds pass after it, and
    /// because AddMoney resets it, this works as a repeating 120-second income.
    /// </summary>
    private float timer;
    /// <summary>
    /// Balance just before the last AddMoney; it is the start point of the count-up lerp.
    /// </summary>
    private float MoneyFake;
    /// <summary>
    /// True while the money-counting sound started by AddMoney is playing, so Update stops the
    /// sound only once.
    /// </summary>
    private bool CountingMoney;
    /// <summary>
    /// Lerp parameter for the money display. It starts at 1, so nothing animates at launch.
    /// AddMoney resets it to 0, and Update adds 0.3 per second, so a count-up lasts about 3.3
    /// seconds.
    /// </summary>
    private float tParam = 1f;
    /// <summary>
    /// While true, Hit ignores all damage. Spawn and Respawn set it and start DisableGodMode(5).
    /// </summary>
    private static bool GodMode;

    // Use this for initialization
    void Start()
    {
        // Initializes ads with test mode off; OpenShop later queries the rewarded placement state,
        // which needs this to have run.
        Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);

        // Clears the last two chat lines and seeds the first two with server hints, so the box
        // starts with two lines of help text.
        Chat[2] = Chat[3] = string.Empty;
        Chat[0] = "<color=#ff0000ff>Server: Click on the chat box to type, click on the chat icon to hide the chat.</color> Only nearby players will receive your message. Have fun!";
        Chat[1] = "<color=#ff0000ff>Server: Type /help for a list of commands and fun stuff.</color>";

        // A zero or missing FirstLoad pref marks the first launch. A name is then generated:
        // Random.Range with ints excludes the upper bound, so the result runs from "Player100" to
        // "Player2999".
        if (PlayerPrefs.GetInt("FirstLoad", 0) == 0)
        {
            FirstLoad = true;
            PlayerPrefs.SetInt("FirstLoad", 1);
            PlayerName = "Player" + UnityEngine.Random.Range(100, 3000);
            PlayerPrefs.SetString("PlayerName", PlayerName);
        }
        else
        {
            PlayerName = PlayerPrefs.GetString("PlayerName");
            if (PlayerPrefs.GetInt("RatedBefore", 0) == 0)
            {
                PlayerPrefs.SetInt("RatedBefore", 1);
            }
        }

        // Removes a fixed list of substrings from the saved name, including ':', ';' and the
        // backslash. Replace is case-sensitive, so only the two listed capitalizations of each
        // word are removed, and "a:b;c" becomes "abc". Update and OnNameChange apply the same
        // list.
        PlayerName = PlayerName.Replace(":", string.Empty);
        PlayerName = PlayerName.Replace("Mom", string.Empty);
        PlayerName = PlayerName.Replace("mom", string.Empty);
        PlayerName = PlayerName.Replace("fuck", string.Empty);
        PlayerName = PlayerName.Replace("Fuck", string.Empty);
        PlayerName = PlayerName.Replace("bitch", string.Empty);
        PlayerName = PlayerName.Replace("Bitch", string.Empty);
        PlayerName = PlayerName.Replace("whore", string.Empty);
        PlayerName = PlayerName.Replace("Whore", string.Empty);
        PlayerName = PlayerName.Replace("Shit", string.Empty);
        PlayerName = PlayerName.Replace("shit", string.Empty);
        PlayerName = PlayerName.Replace(";", string.Empty);
        PlayerName = PlayerName.Replace("\\", string.Empty);

        bane.text = PlayerName;

        // MoneyF is set equal to Money so the display shows the saved balance at once, with no
        // count-up from zero.
        Money = PlayerPrefs.GetInt("Money", 0);
        MoneyF = Money;
        PlayerPrefs.Save();

        // synTime is stamped before the handshake starts. CheckSyn waits 0.25 s before its first
        // check, so starting it before the ReceiveUDP call below still leaves time for a reply.
        synTime = Time.realtimeSinceStartup;
        mNetworker = GetComponent<Networker>();
        StartCoroutine("CheckSyn",0.25f);
        mFollow = GetComponent<Follow>();

        audioSource = GetComponent<AudioSource>();

        #region GraphicSetUp

        // Saved graphics values with their defaults: shadow quality Low, shadow size 0 (distance
        // 5), vis 100 and AA off.
        gShadow = PlayerPrefs.GetInt("ShadowQuality", 1);
        gShadowSize = PlayerPrefs.GetFloat("ShadowSize", 0);
        vis = PlayerPrefs.GetFloat("Vis", 100);
        gGraphics = PlayerPrefs.GetInt("AA", 0);

        // Applies the loaded values to QualitySettings and the sliders, and saves them back to
        // PlayerPrefs.
        UpdateGraphics();
        #endregion
        // Starts the first UDP receive. CheckSyn checks Networker.synReceived after the delay and
        // retries once before declaring a disconnect.
        mNetworker.ReceiveUDP();
    }

    //chat

    public void OnChat()
    {
        // Toggles the chat box's visibility; messages still go into the Chat buffer while it is
        // hidden.
        ChatOn = !ChatOn;
        ChatBox.gameObject.SetActive(ChatOn);
    }
    

    /// <summary>
    /// Opens the on-screen keyboard. Update polls it every frame and handles the text once
    /// keyboard.done is true.
    /// </summary>
    public void EnterChat()
    {
        keyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default);
    }

    /// <summary>
    /// Handles three cases. In the vehicle, it levels the vehicle. With no vehicle, it rebuilds
    /// Vehicles[VehicleID] at the player and enters it. With a vehicle but on foot, it moves that
    /// vehicle to the player, stops it and enters it. inCar is set to false first so that
    /// EnterVehicle takes its entering branch.
    /// </summary>
    public void Flip()
    {
        if (mCar != null && inCar)
        {
            FlipCar();
            CloseShop();
        }
        else if (mCar == null)
        {
            Transform mRespawnCar = Instantiate(Vehicles[VehicleID]);
            mCar = mRespawnCar.gameObject.GetComponent<Vehicle>();
            mRespawnCar.position = mPlayer.transform.position;
            mRespawnCar.transform.forward = mPlayer.transform.forward;
            inCar = false;
            EnterVehicle();
            CloseShop();
        }
        else
        {
            mCar.transform.position = mPlayer.transform.position;
            mCar.transform.forward = mPlayer.transform.forward;
            mCar.mRigidbody.velocity = Vector3.zero;
            inCar = false;
            EnterVehicle();
            CloseShop();
        }
    }

    /// <summary>
    /// Removes pitch and roll by flattening the forward vector and keeping only yaw. For example,
    /// forward (0, 0.6, 0.8) becomes (0, 0, 0.8), which normalizes to (0, 0, 1).
    /// </summary>
    public void FlipCar()
    {
        if (mCar != null)
        {
            Vector3 forward = mCar.transform.forward;
            forward.y = 0f;
            mCar.transform.forward = forward.normalized;
        }
    }

    /// <summary>
    /// The PlayerName parameter hides the static field of the same name, which is why the kill
    /// check reads Main.PlayerName. Any message containing "adminactivated" is never shown. With
    /// /police it plays a siren and grants 5000, and with "/kill " plus the local name it deals 100
    /// damage through Hit.
    /// </summary>
    public void EnterMessage(string PlayerName, string Message)
    {
        if (Message.Contains("adminactivated"))
        {
            if (Message.Contains("/police"))
            {
                audioSource.PlayOneShot(Police, 0.75f);
                AddMoney(5000);
            }

            if (Message.Contains("/kill " + Main.PlayerName))
            {
                Main.Hit(100);

            }
        }
        else
        {
            // Shifts the buffer up by one, dropping the oldest line, before appending the new line
            // at index 3.
            Chat[0] = Chat[1];
            Chat[1] = Chat[2];
            Chat[2] = Chat[3];
            // Picks a random color tag for each line, so the same sender can appear in different
            // colors on different lines.
            Chat[3] = ColorTags[UnityEngine.Random.Range(0, ColorTags.Length)] + PlayerName + ": " + ColorEnder + Message;

            ChatBox.text = Chat[0] + "\n" + Chat[1] + "\n" + Chat[2] + "\n" + Chat[3];

            if (Message.Contains("/police") && ChatOn)
            {
                audioSource.PlayOneShot(Police, 0.75f);
            }

            // /help is echoed like any message, and then a server line listing the teleport
            // commands is appended after it.
            if (Message.Contains("/help"))
            {
                Chat[0] = Chat[1];
                Chat[1] = Chat[2];
                Chat[2] = Chat[3];
                Chat[3] = "<color=#ff0000ff>Server: known chat commands /deathrun and /runsniper  </color>";

                ChatBox.text = Chat[0] + "\n" + Chat[1] + "\n" + Chat[2] + "\n" + Chat[3];
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Once the keyboard reports done, its text is taken and the keyboard reference is cleared,
        // so each submission is handled exactly once.
        if (keyboard != null)
        {
            if (keyboard.done)
            {
                ChatText = keyboard.text;
                keyboard = null;

                // Teleport commands are not added to chat. EnterVehicle toggles, so calling it
                // while inCar is true first takes the player out of the vehicle before the move.
                if (ChatText.Contains("/deathrun"))
                {
                    if (inCar)
                    {
                        EnterVehicle();
                    }
                    mPlayer.transform.position = Deathrun.transform.position;
                    mPlayer.transform.forward = Deathrun.transform.forward;
                }
                else if (ChatText.Contains("/runsniper"))
                {
                    if (inCar)
                    {
                        EnterVehicle();
                    }
                    // /runsniper hands the player a new Weapons[1] with weapon ID 1, then
                    // teleports them to DeathrunOP.
                    mPlayer.SetWeapon(Instantiate(Weapons[1]), 1);
                    mPlayer.hasWeapon = true;
                    mPlayer.transform.position = DeathrunOP.transform.position;
                    mPlayer.transform.forward = DeathrunOP.transform.forward;
                }
                else if (!ChatText.Equals(string.Empty))
                {
                    ChatInt++;

                    string Tr = ChatText.Replace(":", string.Empty);
                    Tr = Tr.Replace(";", string.Empty);
                    Tr = Tr.Replace("Mom", string.Empty);
                    Tr = Tr.Replace("mom", string.Empty);

                    Tr = Tr.Replace("fuck", string.Empty);
                    Tr = Tr.Replace("Fuck", string.Empty);

                    Tr = Tr.Replace("bitch", string.Empty);
                    Tr = Tr.Replace("Bitch", string.Empty);

                    Tr = Tr.Replace("whore", string.Empty);
                    Tr = Tr.Replace("Whore", string.Empty);

                    Tr = Tr.Replace("shit", string.Empty);
                    Tr = Tr.Replace("Shit", string.Empty);
                    Tr = Tr.Replace("\\", string.Empty);

                    ChatText = Tr;

                    EnterMessage(PlayerName, ChatText);
                }
            }
        }

        // HP 45, for example, gives a fill of 0.45.
        Health.fillAmount = HP / 100f;

        // Passive income: 120 seconds after the last AddMoney, 600 is granted, and that AddMoney
        // call restarts the wait.
        if (Time.time - timer > 120)
        {
            AddMoney(600);
        }

        // Count-up animation. For example, after AddMoney(600) at a balance of 1000, MoneyFake is
        // 1000, and one second later tParam is 0.3, so MoneyF is 1180. Mathf.Lerp clamps t, so any
        // overshoot past 1 is harmless.
        if (tParam < 1)
        {
            tParam += Time.deltaTime * 0.3f;
            MoneyF = Mathf.Lerp(MoneyFake, Money, tParam);
        }
        else
        {
            if (CountingMoney)
            {
                audioSource.Stop();
                CountingMoney = false;
            }
        }

        MoneyLerp = "$" + (int)MoneyF;

        // On-foot branch, which requires a spawned player. Falling below y = 0 counts as leaving
        // the map and triggers Respawn.
        if (mPlayer != null && !inCar)
        {
            isGrounded = true;

            if (mPlayer.transform.position.y < 0)
            {
                Respawn();
            }

            mPlayer.Riding = false;

            // While scoped, ScopeCam sits 0.4 above the player and turns at 15 degrees per second
            // per unit of joystick, with the vertical axis inverted. The player's yaw follows the
            // camera's flattened forward.
            if (UIRotate.ScopedIn)
            {
                ScopeCam.transform.position = mPlayer.transform.position + Vector3.up * 0.4f;
                ScopeCam.transform.Rotate(new Vector3(JoyStick.InputAxis.y * -15f * Time.deltaTime, JoyStick.InputAxis.x * 15f * Time.deltaTime, 0f));
                mPlayer.SniperDirection = ScopeCam.transform.forward;

                var yRot = ScopeCam.transform.forward;
                yRot.y = 0f;
                mPlayer.transform.forward = yRot;

            }
            else
            {
                // The enter button appears only while the player is within 1 unit of the owned
                // vehicle.
                if (mCar != null)
                {
                    if (Vector3.Distance(mPlayer.transform.position, mCar.transform.position) < 1)
                    {
                        EnterVehicleButton.SetActive(true);
                    }
                    else
                    {
                        EnterVehicleButton.SetActive(false);
                    }
                }
                else
                {
                    EnterVehicleButton.SetActive(false);
                }

                // Maps the joystick into this camera's frame and flattens it to the ground plane.
                // Scaling the normalized direction by the stick magnitude keeps analog speed; for
                // example, axis (0, 0.5) gives half-length movement straight ahead of the camera.
                Vector3 forward = transform.TransformDirection(new Vector3(JoyStick.InputAxis.x, 0f, JoyStick.InputAxis.y));
                forward.y = 0f;
                mPlayer.Dir = forward.normalized * JoyStick.InputAxis.magnitude;
                mPlayer.InputAxis = JoyStick.InputAxis;

                if (mPlayer.hasWeapon)
                {
                    // When the ammo reaches zero, the weapon is removed and the count is reset to
                    // 0.
                    if (mPlayer.WeaponAmmo <= 0)
                    {
                        ScopeButton.SetActive(false);
                        mPlayer.RemoveWeapon();
                        mPlayer.WeaponAmmo = 0;
                    }
                    ScopeButton.SetActive(true);

                }
                else
                {
                    ScopeButton.SetActive(false);
                }
            }
        }
        else if (inCar && mCar != null)
        {
            if (mCar.transform.position.y < 0)
            {
                mPlayer.transform.parent = null;
                inCar = false;
                Destroy(mCar.gameObject);
                Respawn();
            }

            mPlayer.Riding = true;
            // Only planes take the joystick here, as torque. Cars and bikes are driven through
            // mInputX, mInputY and the throttle slider.
            if (mCar.vehicle == Vehicle.VehicleType.Plane)
            {
                mCar.SetTorqueAxis(JoyStick.InputAxis);
                isGrounded = true;
            }
            else
            {
                isGrounded = true;
            }
        }

        //UIs
        for (int i = 0; i < Moneys.Length; i++)
        {
            Moneys[i].text = MoneyLerp;
        }

        // The ammo labels are refreshed only on foot, shown as "||" followed by the count.
        if (mPlayer != null && !inCar)
        {
            for (int i = 0; i < Ammos.Length; i++)
            {
                Ammos[i].text = "||" + mPlayer.WeaponAmmo;
            }
        }
    }

    #region InputHandle
    /// <summary>
    /// mCar must exist; sets the horizontal steering component and pushes the full vector to the
    /// vehicle.
    /// </summary>
    public void mInputX(float value)
    {
        InputAxis.x = value;
        mCar.SetInputAxis(InputAxis);
    }

    /// <summary>
    /// mCar must exist; sets the vertical component and pushes the full vector to the vehicle.
    /// </summary>
    public void mInputY(float value)
    {
        InputAxis.y = value;
        mCar.SetInputAxis(InputAxis);
    }

    /// <summary>
    /// The throttle slider is held between 0.123 and 0.944. Below 0.279 it means full reverse, (0,
    /// -1). Otherwise the throttle is value / 0.944: 0.5 gives about 0.53, 0.279 gives about 0.30
    /// and 0.944 gives 1.
    /// </summary>
    public void OnSlider()
    {
        float value = slider.value;
        value = Mathf.Clamp(value, 0.123f, 0.944f);
        slider.value = value;

        if (mCar != null)
        {
            if (slider.value < 0.279f)
            {
                mCar.SetInputAxis(new Vector2(0f, -1f));
            }
            else
            {
                mCar.SetInputAxis(new Vector2(0f, value / 0.944f));
            }
        }
    }

    /// <summary>
    /// On release, a slider left in the reverse zone snaps to 0.279 and the vehicle input is
    /// zeroed. A forward throttle setting is kept.
    /// </summary>
    public void SliderDisabled()
    {
        if (slider.value < 0.279f)
        {
            slider.value = 0.279f;
            mCar.SetInputAxis(Vector2.zero);
        }
    }
    #endregion

    #region MoneyManaging

    /// <summary>
    /// Records the old balance as the lerp start, restarts the count-up and its sound, and resets
    /// the passive-income timer. The new balance is saved to PlayerPrefs at once.
    /// </summary>
    public void AddMoney(int Ammount)
    {
        MoneyFake = Money;
        tParam = 0f;
        Money += Ammount;
        timer = Time.time;
        audioSource.Play();
        CountingMoney = true;

        PlayerPrefs.SetInt("Money", Money);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Deducts with no animation: MoneyF jumps to the new value. The shop calls this only after
    /// checking that Money covers the price.
    /// </summary>
    public void DecreaseMoney(int Ammount)
    {
        Money -= Ammount;
        MoneyF = Money;
        PlayerPrefs.SetInt("Money", Money);
        PlayerPrefs.Save();
    }
    #endregion

    #region DeadTimer

    /// <summary>
    /// Static so that code without a Main reference can apply damage; it reaches the instance
    /// through Networker.mMain. The Dead check keeps a second lethal hit from starting another
    /// death sequence, and Respawn clears Dead again.
    /// </summary>
    public static void Hit(int Damage)
    {
        if (GodMode)
        {
            return;
        }

        HP -= Damage;

        if (HP <= 0 && !mPlayer.Dead)
        {
            Networker.mMain.DeadPlayer();
        }
    }

    /// <summary>
    /// Hides the game UI, zeroes the shared joystick axis so the player stops, and starts WakeUp to
    /// respawn after 2 seconds.
    /// </summary>
    public void DeadPlayer()
    {
        mPlayer.Die();
        GameInterface.SetActive(false);
        JoyBack.SetActive(false);
        JoyStick.InputAxis = Vector2.zero;
        StartCoroutine(WakeUp());
    }
    #endregion

    #region Characters

    /// <summary>
    /// Moves this camera to the selection viewpoint and spawns a preview of
    /// Characters[CharacterID]. mPlayer temporarily points at this preview until FinalizeSpawn
    /// destroys it.
    /// </summary>
    public void BeginChoose()
    {
        transform.position = SpawnCam.transform.position;
        transform.forward = SpawnCam.transform.forward;

        Menu.SetActive(false);
        Choose.SetActive(true);
        Transform NewChar = Instantiate(Characters[CharacterID], ChoosePoint.transform.position, ChoosePoint.transform.rotation);
        mPlayer = NewChar.gameObject.GetComponent<Player>();
    }

    /// <summary>
    /// Steps the selection with no wraparound: going left from 0 stays at 0, and going right from
    /// the last index stays there. The preview is rebuilt even when the index does not change.
    /// </summary>
    public void ChooseDir(int Dir)
    {
        pressButton();

        CharacterID += Dir;
        CharacterID = Mathf.Clamp(CharacterID, 0, Characters.Length - 1);

        Destroy(mPlayer.gameObject);
        Transform NewChar = Instantiate(Characters[CharacterID], ChoosePoint.transform.position, ChoosePoint.transform.rotation);
        mPlayer = NewChar.gameObject.GetComponent<Player>();
    }

    /// <summary>
    /// Destroys the preview, starts connecting, and schedules one connection check with one retry.
    /// Spawn runs at once, without waiting for that result.
    /// </summary>
    public void FinalizeSpawn()
    {
        Destroy(mPlayer.gameObject);

        Choose.SetActive(false);

        mNetworker.ConnectToServer();
        StartCoroutine("CheckConnected", 0.25f);
        Spawn();
    }

    /// <summary>
    /// Called by DeadPlayer. It waits 2 seconds, restores the UI that DeadPlayer hid, and respawns
    /// the player.
    /// </summary>
    IEnumerator WakeUp()
    {
        yield return new WaitForSeconds(2f);
        GameInterface.SetActive(true);
        JoyBack.SetActive(true);
        Respawn();
        yield return null;
    }
    #endregion

    #region VehicleHandling
    /// <summary>
    /// Jumping does nothing while in a vehicle.
    /// </summary>
    public void Jump()
    {
        if (inCar)
        {
        }
        else
        {
            mPlayer.Jump();
        }
    }

    /// <summary>
    /// Toggles between on foot and in the vehicle, using inCar to decide which. Entering requires
    /// mCar. A vehicle tilted more than 45 degrees from upright is leveled first. A bike shows the
    /// player seated, parented to the bike with collider off and a kinematic body. A plane switches
    /// to the plane controls.
    /// </summary>
    public void EnterVehicle()
    {
        mPlayer.InputAxis = Vector2.zero;
        mPlayer.Dir = Vector3.zero;

        if (!inCar)
        {
            if (Vector3.Angle(Vector3.up, mCar.transform.up) > 45)
            {
                FlipCar();
            }

            inCar = true;
            CarControlls.SetActive(true);
            FootControlls.SetActive(false);
            mPlayer.gameObject.SetActive(false);
            if (mCar.vehicle != Vehicle.VehicleType.Plane)
            {
                JoyBack.SetActive(false);
                PlaneControlls.SetActive(false);
                if (mCar.vehicle == Vehicle.VehicleType.Bike)
                {
                    lastVehicleType = Vehicle.VehicleType.Bike;

                    mPlayer.ikActive = true;
                    Bike bike = mCar.GetComponent<Bike>();
                    mPlayer.transform.position = bike.Seat.transform.position;
                    mPlayer.transform.rotation = bike.Seat.transform.rotation;
                    mPlayer.gameObject.SetActive(true);
                    mPlayer.mBike = bike;

                    mPlayer.GetComponent<CapsuleCollider>().enabled = false;
                    mPlayer.GetComponent<Rigidbody>().isKinematic = true;
                    mPlayer.transform.parent = bike.transform;
                }
            }
            else
            {
                isGrounded = false;
                CarControlls.SetActive(false);
                PlaneControlls.SetActive(true);
                JoyBack.SetActive(true);
            }

            if (mCar.vehicle == Vehicle.VehicleType.Car)
            {
                mFollow.SetForCar();
            }
            if (mCar.vehicle == Vehicle.VehicleType.Plane)
            {
                // PlaneSize is set when a plane is bought, so the follow camera can be set up
                // differently for the larger plane.
                mFollow.SetForPlane(PlaneSize);
            }
            if (mCar.vehicle == Vehicle.VehicleType.Bike)
            {
                mFollow.SetForBike();
            }

            mFollow.Target = mCar.transform;

        }
        else
        {
            // Leaving the vehicle puts the player upright, 0.2 units to the vehicle's left. It
            // then restores the collider and physics and unparents the player from any bike.
            mPlayer.transform.up = Vector3.up;
            mPlayer.transform.position = mCar.transform.position - mCar.transform.right * 0.2f;
            mPlayer.gameObject.SetActive(true);
            mFollow.Target = mPlayer.transform;
            mFollow.SetForChar();
            CarControlls.SetActive(false);
            PlaneControlls.SetActive(false);

            FootControlls.SetActive(true);
            JoyBack.SetActive(true);

            mPlayer.GetComponent<CapsuleCollider>().enabled = true;
            mPlayer.GetComponent<Rigidbody>().isKinematic = false;
            inCar = false;
            mPlayer.transform.parent = null;

            mPlayer.ikActive = false;
        }
    }
    #endregion

    #region Scope
    /// <summary>
    /// Weapon ID 0 fires automatically while the button is held, and StopScope releases it. Any
    /// other weapon enters scope view: ScopeCam's child camera takes over, movement is zeroed, and
    /// only the fire button stays visible.
    /// </summary>
    public void Scope()
    {
        if (mPlayer.WeaponID == 0)
        {
            mPlayer.FiringAuto = true;
        }
        else
        {
            UIRotate.ScopedIn = true;
            ScopeCam.SetActive(true);
            mPlayer.InputAxis = Vector2.zero;
            mPlayer.Dir = Vector3.zero;
            InputAxis = Vector2.zero;
            ScopeCam.transform.GetChild(0).GetComponent<Camera>().enabled = true;
            GetComponent<Camera>().enabled = false;
            ScopeCam.transform.position = mPlayer.transform.position + mPlayer.transform.forward * 0.2f + Vector3.up * 0.4f;
            ScopeCam.transform.forward = mPlayer.transform.forward;
            Shop.SetActive(false);
            FootControlls.SetActive(false);

            FireScopeButton.SetActive(true);
        }
    }

    /// <summary>
    /// Releases automatic fire for weapon ID 0. For other weapons, scope view is left through Fire
    /// or StopFire.
    /// </summary>
    public void StopScope()
    {
        if (mPlayer.WeaponID == 0)
        {
            mPlayer.FiringAuto = false;
        }
    }

    /// <summary>
    /// Leaves scope view, restores the normal camera and on-foot UI, and increments
    /// mPlayer.lastSniperBullet. StopFire does the same restoration without the increment.
    /// </summary>
    public void Fire()
    {
        Shop.SetActive(true);
        FootControlls.SetActive(true);
        JoyBack.SetActive(true);
        FireScopeButton.SetActive(false);
        UIRotate.ScopedIn = false;
        GetComponent<Camera>().enabled = true;
        ScopeCam.SetActive(false);
        mPlayer.lastSniperBullet++;
    }

    public void StopFire()
    {
        Shop.SetActive(true);
        FootControlls.SetActive(true);
        JoyBack.SetActive(true);
        FireScopeButton.SetActive(false);
        UIRotate.ScopedIn = false;
        GetComponent<Camera>().enabled = true;
        ScopeCam.SetActive(false);
    }

    #endregion


    /// <summary>
    /// Random.Range with ints excludes the upper bound, so every spawn point index is valid.
    /// Interpolation and continuous collision are set on the new player's rigidbody.
    /// </summary>
    public void Spawn()
    {
        GameInterface.SetActive(true);
        Menu.SetActive(false);
        var SpawnNumber = UnityEngine.Random.Range(0, SpawnPoints.Length);
        var newPlayer = Instantiate(Characters[CharacterID], SpawnPoints[SpawnNumber].position, SpawnPoints[SpawnNumber].rotation);
        mFollow.Retarget(newPlayer);
        mFollow.enabled = true;
        mPlayer = newPlayer.gameObject.GetComponent<Player>();

        mPlayer.GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Interpolate;
        mPlayer.GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Continuous;


        // The first launch grants 10000. Later launches grant 5000 when the day of the month
        // differs from the stored LastDay. Only the day number is stored and compared.
        if (FirstLoad)
        {
            AddMoney(10000);
        }
        else
        {
            int day = System.DateTime.Today.Day;

            if (day != PlayerPrefs.GetInt("LastDay"))
            {
                PlayerPrefs.SetInt("LastDay", day);
                PlayerPrefs.Save();

                AddMoney(5000);
            }
        }

        // Gives 5 seconds of damage immunity after each spawn.
        GodMode = true;
        StartCoroutine(DisableGodMode(5));
    }

    /// <summary>
    /// Requires the current vehicle to have a plane component; it only forwards the button state to
    /// it.
    /// </summary>
    public void OnA(bool val)
    {
        mCar.mPlane.OnA = val;
    }

    /// <summary>
    /// Returns to on-foot play at a random spawn point. It leaves scope view, restores the player's
    /// physics and camera target, and clears Dead. The vehicle is destroyed only if it has fallen
    /// below y = 0, so an intact vehicle stays where it was. It ends with 5 seconds of immunity and
    /// full HP.
    /// </summary>
    public void Respawn()
    {
        PlaneControlls.SetActive(false);
        StopFire();
        CarControlls.SetActive(false);
        FootControlls.SetActive(true);
        JoyBack.SetActive(true);
        mPlayer.mRigidbody.isKinematic = false;
        mPlayer.GetComponent<CapsuleCollider>().enabled = true;
        mPlayer.GetComponent<Rigidbody>().isKinematic = false;

        mFollow.Retarget(mPlayer.transform);
        mFollow.enabled = true;
        mPlayer.ikActive = false;
        mPlayer.Dead = false;
        var SpawnNumber = UnityEngine.Random.Range(0, SpawnPoints.Length);
        if (mCar != null)
        {
            if (mCar.transform.position.y < 0)
            {
                mPlayer.transform.parent = null;
                Destroy(mCar.gameObject);
            }
        }

        inCar = false;
        mPlayer.gameObject.SetActive(true);
        mPlayer.transform.position = SpawnPoints[SpawnNumber].position;
        mPlayer.transform.rotation = SpawnPoints[SpawnNumber].rotation;
        mPlayer.Alive();
        StartCoroutine(DisableGodMode(5));
        GodMode = true;

        HP = 100;
    }


    /// <summary>
    /// Waits Delay seconds, then clears GodMode.
    /// </summary>
    IEnumerator DisableGodMode(int Delay)
    {
        yield return new WaitForSeconds(Delay);
        GodMode = false;
        yield return null;
    }

    public void pressButton()
    {
        audioSource.PlayOneShot(Button);
    }

    public void OnCheckPoint()
    {
        audioSource.PlayOneShot(CheckPointSound, 0.7f);
    }

    public void CarSwitched()
    {
        audioSource.PlayOneShot(CarSwitchSound);
    }

    public void OnNamePress()
    {
        audioSource.PlayOneShot(Button);
    }

    /// <summary>
    /// Ignored until the UDP handshake has set Networker.synReceived. It then stores the server
    /// index and opens character selection.
    /// </summary>
    public void OnServerPressed(int Value)
    {
        pressButton();
        if (Networker.synReceived)
        {
            ServerNumber = Value;
            BeginChoose();
        }
    }

    /// <summary>
    /// Waits Delay, then checks Networker.Connected. If not connected, it calls ConnectToServer
    /// once more and checks again after another Delay, and only then calls Disconnected. With 0.25
    /// that is at most about 0.5 seconds.
    /// </summary>
    public IEnumerator CheckConnected(float Delay)
    {
        yield return new WaitForSeconds(Delay);
        if (Networker.Connected)
        {
            //Everyhing is fine
        }
        else
        {
            mNetworker.ConnectToServer();

            yield return new WaitForSeconds(Delay);
            if (Networker.Connected)
            {
                //Everyhing is fine
            }
            else
            {
                Disconnected();
            }
        }
        yield return null;
    }

    /// <summary>
    /// Same check-and-retry pattern as CheckConnected, for the UDP handshake. It re-stamps synTime
    /// and calls ReceiveUDP again before the second check.
    /// </summary>
    public IEnumerator CheckSyn(float Delay)
    {
        yield return new WaitForSeconds(Delay);
        if (Networker.synReceived)
        {
            //Everyhing is fine
        }
        else
        {
            synTime = Time.realtimeSinceStartup;
            mNetworker.ReceiveUDP();

            yield return new WaitForSeconds(Delay);
            if (Networker.synReceived)
            {
                //Everyhing is fine
            }
            else
            {
                Disconnected();
            }
        }
        yield return null;
    }

    /// <summary>
    /// Shows the disconnect panel and clears synReceived, so OnServerPressed blocks until Retry
    /// completes a new handshake.
    /// </summary>
    public void Disconnected()
    {
        GameInterface.SetActive(false);
        Menu.SetActive(true);
        ServerList.SetActive(false);
        Dis.SetActive(true);
        Networker.synReceived = false;
    }

    /// <summary>
    /// Restarts the handshake and its CheckSyn watchdog, then returns from the disconnect panel to
    /// the server list.
    /// </summary>
    public void Retry()
    {
        pressButton();
        synTime = Time.realtimeSinceStartup;
        mNetworker.ReceiveUDP();
        StartCoroutine("CheckSyn",0.25f);
        ServerList.SetActive(true);
        Dis.SetActive(false);
    }

    /// <summary>
    /// Applies the same substring filter as Start and chat. The filtered text is written back into
    /// the field so the player sees the result, then saved as the name.
    /// </summary>
    public void OnNameChange()
    {
        #region Censor
        string TR = Field.text.Replace(":", string.Empty);
        TR = TR.Replace(";", string.Empty);
        TR = TR.Replace("Mom", string.Empty);
        TR = TR.Replace("mom", string.Empty);

        TR = TR.Replace("fuck", string.Empty);
        TR = TR.Replace("Fuck", string.Empty);

        TR = TR.Replace("bitch", string.Empty);
        TR = TR.Replace("Bitch", string.Empty);

        TR = TR.Replace("whore", string.Empty);
        TR = TR.Replace("Whore", string.Empty);

        TR = TR.Replace("Shit", string.Empty);
        TR = TR.Replace("shit", string.Empty);
        TR = TR.Replace("\\", string.Empty);
        Field.text = TR;
        #endregion

        PlayerName = Field.text;
        bane.text = PlayerName;

        PlayerPrefs.SetString("PlayerName", PlayerName);
        PlayerPrefs.Save();

        Menu.SetActive(true);
        InputWindow.SetActive(false);
    }

    //Input

    public void InputField()
    {
        InputWindow.SetActive(true);
        Menu.SetActive(false);
    }

    /// <summary>
    /// Closes the name-entry panel without saving.
    /// </summary>
    public void CancelInput()
    {
        InputWindow.SetActive(false);
        Menu.SetActive(true);
    }

    //Settings
    public void Back()
    {
        // Applies the settings changed on this screen and saves them, including the slider values
        // that GOnShadowDistance and GOnVis stored without applying.
        pressButton();
        Settings.SetActive(false);
        Menu.SetActive(true);
        UpdateGraphics();
    }

    /// <summary>
    /// Toggles anti-aliasing between 0 and 1 and applies it at once.
    /// </summary>
    public void GOnAA()
    {
        gGraphics = gGraphics == 1 ? 0 : 1;
        UpdateGraphics();
    }

    /// <summary>
    /// Only stores the value; it takes effect on the next UpdateGraphics call, for example from
    /// Back.
    /// </summary>
    public void GOnShadowDistance()
    {
        gShadowSize = Shadow.value;
    }

    /// <summary>
    /// vis ends up with the Vis slider's value; it is applied and saved on the next UpdateGraphics
    /// call.
    /// </summary>
    public void GOnVis()
    {
        vis = Mathf.Clamp(vis, 50, 200);
        vis = Vis.value;
    }

    /// <summary>
    /// Cycles 1 (Low), 2 (Mid), 0 (Off), then back to 1.
    /// </summary>
    public void GOnShadowQuality()
    {
        gShadow++;
        if (gShadow == 3)
        {
            gShadow = 0;
        }
        UpdateGraphics();
    }
    /// <summary>
    /// Restores the same defaults Start uses when no prefs exist, then applies and saves them.
    /// </summary>
    public void GOnReset()
    {
        gShadow = 1;
        gShadowSize = 0f;
        gGraphics = 0;
        vis = 100f;
        UpdateGraphics();
    }


    /// <summary>
    /// Spawns without calling ConnectToServer or starting CheckConnected.
    /// </summary>
    public void OnOffline()
    {
        pressButton();
        Spawn();
    }

    /// <summary>
    /// Pushes the stored values to the sliders, then to QualitySettings and the first Light found
    /// in the scene. The Off shadow setting disables that light's shadows without changing
    /// resolution. All four values are saved every time.
    /// </summary>
    private void UpdateGraphics()
    {
        Shadow.value = gShadowSize;
        Vis.value = vis;

        if (gGraphics == 1)
        {
            QualitySettings.antiAliasing = 2;
            GraphicsOn.text = "On";
        }
        else
        {
            QualitySettings.antiAliasing = 0;
            GraphicsOn.text = "Off";
        }

        if (gShadow == 1)
        {
            QualitySettings.shadowResolution = ShadowResolution.Low;
            FindObjectOfType<Light>().shadows = LightShadows.Hard;
            ShadowOn.text = "Low";
        }
        else if (gShadow == 2)
        {
            QualitySettings.shadowResolution = ShadowResolution.Medium;
            FindObjectOfType<Light>().shadows = LightShadows.Hard;
            ShadowOn.text = "Mid";
        }
        else
        {
            FindObjectOfType<Light>().shadows = LightShadows.None;
            ShadowOn.text = "Off";
        }

        QualitySettings.shadowDistance = gShadowSize + 5;

        PlayerPrefs.SetInt("ShadowQuality", gShadow);
        PlayerPrefs.SetFloat("ShadowSize", gShadowSize);
        PlayerPrefs.SetInt("AA", gGraphics);
        PlayerPrefs.SetFloat("Vis", vis);
        PlayerPrefs.Save();
    }

    #region Shop

    //to close last item if exist
    private Transform CurrentShopItem;
    public GameObject[] WeaponHolderItems;

    /// <summary>
    /// ShopItem indexes the current category; ShopCategory is 0 for cars, 1 for bikes, 2 for planes
    /// and 3 for weapons.
    /// </summary>
    private int ShopItem = 0;
    private int ShopCategory = 0;

    /// <summary>
    /// Index into Vehicles of the owned vehicle. Flip uses it to rebuild the vehicle, and purchases
    /// store the offset index, such as 9 or 10 for bikes.
    /// </summary>
    public int VehicleID = 0;

    /// <summary>
    /// Always opens on car 0 and switches to the shop camera. The preview has its Car script
    /// disabled and a kinematic body, so it neither drives nor falls, while BetterRotate spins it
    /// about the up axis. The reward button appears only if the rewarded placement is Ready or
    /// Waiting.
    /// </summary>
    public void OpenShop()
    {
        pressButton();

        ShopItem = 0;
        ShopCategory = 0;

        ShopMenu.SetActive(true);
        ShopCam.SetActive(true);
        GetComponent<Camera>().enabled = false;

        GameInterface.SetActive(false);
        CurrentShopItem = Instantiate(Vehicles[0]);
        CurrentShopItem.parent = CarHolder;
        CurrentShopItem.rotation = CarHolder.rotation;
        ShopPrice.text = "Price: " + ShopCarsPrice[0].ToString();
        CurrentShopItem.localPosition = Vector3.zero;

        BetterRotate Rotator = CurrentShopItem.gameObject.AddComponent<BetterRotate>();
        CurrentShopItem.GetComponent<Car>().enabled = false;
        CurrentShopItem.GetComponent<Rigidbody>().isKinematic = true;
        Rotator.Torque = Vector3.up;

        RewardButton.SetActive(false);

        var state = Advertisement.GetPlacementState("rewardedVideo");
        if (state == PlacementState.Ready || state == PlacementState.Waiting)
        {
            RewardButton.SetActive(true);
        }
    }

    /// <summary>
    /// Destroys the preview and returns to the main camera. Flip and purchases call this too, so it
    /// also plays the button sound.
    /// </summary>
    public void CloseShop()
    {
        pressButton();
        if (CurrentShopItem != null)
        {
            Destroy(CurrentShopItem.gameObject);
        }

        GetComponent<Camera>().enabled = true;
        ShopCam.gameObject.SetActive(false);
        ShopMenu.SetActive(false);
        GameInterface.SetActive(true);
    }

    /// <summary>
    /// Shows item 0 of the chosen category. Bikes, planes and weapons spin their first child rather
    /// than the root. The weapon holder is active only for category 3.
    /// </summary>
    public void OnShopCategory(int cat)
    {
        WeaponHolder.gameObject.SetActive(false);
        ShopCategory = cat;
        ShopItem = 0;

        if (CurrentShopItem != null)
        {
            Destroy(CurrentShopItem.gameObject);
        }

        if (ShopCategory == 0)
        {
            CurrentShopItem = Instantiate(Vehicles[0]);
            CurrentShopItem.parent = CarHolder;
            CurrentShopItem.localRotation = Quaternion.identity;
            CurrentShopItem.localScale = Vector3.one;
            CurrentShopItem.localPosition = Vector3.zero;
            BetterRotate Rotator = CurrentShopItem.gameObject.AddComponent<BetterRotate>();
            CurrentShopItem.GetComponent<Car>().enabled = false;
            ShopPrice.text = "Price: " + ShopCarsPrice[0];
            CurrentShopItem.GetComponent<Rigidbody>().isKinematic = true;
            Rotator.Torque = Vector3.up;

        }
        else if (ShopCategory == 1)
        {
            CurrentShopItem = Instantiate(ShopBikes[0]);
            CurrentShopItem.parent = BikeHolder;
            CurrentShopItem.localRotation = Quaternion.identity;
            CurrentShopItem.localScale = Vector3.one;
            CurrentShopItem.localPosition = Vector3.zero;

            ShopPrice.text = "Price: " + ShopBikesPrice[0];

            BetterRotate Rotator = CurrentShopItem.GetChild(0).gameObject.AddComponent<BetterRotate>();
            Rotator.Torque = Vector3.forward;
        }
        else if (ShopCategory == 2)
        {
            CurrentShopItem = Instantiate(ShopPlanes[0]);
            CurrentShopItem.parent = PlaneHolder;
            CurrentShopItem.localRotation = Quaternion.identity;

            ShopPrice.text = "Price: " + ShopPlanesPrice[0];

            CurrentShopItem.localScale = Vector3.one;
            CurrentShopItem.localPosition = Vector3.zero;

            BetterRotate Rotator = CurrentShopItem.GetChild(0).gameObject.AddComponent<BetterRotate>();
            Rotator.Torque = Vector3.up;
        }
        else if (ShopCategory == 3)
        {
            WeaponHolder.gameObject.SetActive(true);

            CurrentShopItem = Instantiate(ShopWeapons[0]);
            CurrentShopItem.parent = WeaponHolder;
            CurrentShopItem.localRotation = Quaternion.identity;
            CurrentShopItem.localScale = Vector3.one;

            ShopPrice.text = "Price: " + ShopWeaponsPrice[0];

            CurrentShopItem.localPosition = Vector3.zero;

            BetterRotate Rotator = CurrentShopItem.GetChild(0).gameObject.AddComponent<BetterRotate>();
            Rotator.Torque = Vector3.forward;
        }
    }

    /// <summary>
    /// Steps through the current category and clamps at the ends, with no wraparound: cars stay
    /// within 0 to 8, and the other categories within 0 to 1. For example, car 8 plus 1 gives 9,
    /// which clamps back to 8.
    /// </summary>
    public void OnShopNext(int dir)
    {
        pressButton();
        ShopItem += dir;

        if (CurrentShopItem != null)
        {
            Destroy(CurrentShopItem.gameObject);
        }

        if (ShopCategory == 0)
        {
            ShopItem = Mathf.Clamp(ShopItem, 0, 8);

            CurrentShopItem = Instantiate(Vehicles[ShopItem]);

            CurrentShopItem.parent = CarHolder;
            CurrentShopItem.localRotation = Quaternion.identity;
            ShopPrice.text = "Price: " + ShopCarsPrice[ShopItem];

            CurrentShopItem.localScale = Vector3.one;
            CurrentShopItem.localPosition = Vector3.zero;

            BetterRotate Rotator = CurrentShopItem.gameObject.AddComponent<BetterRotate>();
            CurrentShopItem.GetComponent<Car>().enabled = false;
            CurrentShopItem.GetComponent<Rigidbody>().isKinematic = true;
            Rotator.Torque = Vector3.up;
        }
        else if (ShopCategory == 1)
        {
            ShopItem = Mathf.Clamp(ShopItem, 0, 1);

            CurrentShopItem = Instantiate(ShopBikes[ShopItem]);

            CurrentShopItem.parent = BikeHolder;
            CurrentShopItem.localRotation = Quaternion.identity;

            ShopPrice.text = "Price: " + ShopBikesPrice[ShopItem];

            CurrentShopItem.localScale = Vector3.one;
            CurrentShopItem.localPosition = Vector3.zero;

            BetterRotate Rotator = CurrentShopItem.GetChild(0).gameObject.AddComponent<BetterRotate>();
            Rotator.Torque = Vector3.forward;
        }
        else if (ShopCategory == 2)
        {
            ShopItem = Mathf.Clamp(ShopItem, 0, 1);

            CurrentShopItem = Instantiate(ShopPlanes[ShopItem]);

            CurrentShopItem.parent = PlaneHolder;
            CurrentShopItem.localRotation = Quaternion.identity;

            CurrentShopItem.localScale = Vector3.one;
            CurrentShopItem.localPosition = Vector3.zero;

            ShopPrice.text = "Price: " + ShopPlanesPrice[ShopItem];

            BetterRotate Rotator = CurrentShopItem.GetChild(0).gameObject.AddComponent<BetterRotate>();
            Rotator.Torque = Vector3.up;
        }
        else if (ShopCategory == 3)
        {
            ShopItem = Mathf.Clamp(ShopItem, 0, 1);
            WeaponHolder.gameObject.SetActive(true);

            CurrentShopItem = Instantiate(ShopWeapons[ShopItem]);

            CurrentShopItem.parent = WeaponHolder;
            CurrentShopItem.localRotation = Quaternion.identity;
            CurrentShopItem.localScale = Vector3.one;
            ShopPrice.text = "Price: " + ShopWeaponsPrice[ShopItem];

            CurrentShopItem.localPosition = Vector3.zero;

            BetterRotate Rotator = CurrentShopItem.GetChild(0).gameObject.AddComponent<BetterRotate>();
            Rotator.Torque = Vector3.forward;
        }
    }

    /// <summary>
    /// Set to 1 when plane 1 is bought and 0 otherwise; EnterVehicle passes it to the follow
    /// camera.
    /// </summary>
    private int PlaneSize = 0;

    /// <summary>
    /// Vehicle purchases detach the player, record the old vehicle's pose and destroy it, charge
    /// the price, and build the new vehicle from the category's offset into Vehicles. The old pose
    /// is reused only if the player was in the vehicle and the pose is not all zero; otherwise the
    /// vehicle appears at the player. A failed purchase only beeps.
    /// </summary>
    public void OnShopBuy()
    {
        pressButton();
        WeaponHolder.gameObject.SetActive(false);

        if (ShopCategory == 0)
        {//Car
            if (Money >= ShopCarsPrice[ShopItem])
            {
                mPlayer.transform.parent = null;
                Vector3 Pos = new Vector3();
                Vector3 Rot = new Vector3();

                if (mCar != null)
                {
                    Pos = mCar.transform.position;
                    Rot = mCar.transform.eulerAngles;
                    Destroy(mCar.gameObject);
                }
                VehicleID = ShopItem;
                DecreaseMoney(ShopCarsPrice[ShopItem]);
                Transform mRespawnCar = Instantiate(Vehicles[ShopItem]);
                mCar = mRespawnCar.gameObject.GetComponent<Vehicle>();
                mRespawnCar.position = (Pos == Vector3.zero || !inCar) ? mPlayer.transform.position : Pos;
                if (Rot == Vector3.zero || !inCar)
                {
                    mRespawnCar.transform.forward = mPlayer.transform.forward;
                }
                else
                {
                    mRespawnCar.transform.eulerAngles = Rot;
                }

                inCar = false;
                EnterVehicle();
                CloseShop();
            }
            else
            {
                audioSource.PlayOneShot(Beep);
            }
        }
        else if (ShopCategory == 1)
        {//Bike
            if (Money >= ShopBikesPrice[ShopItem])
            {
                mPlayer.transform.parent = null;

                Vector3 Pos = new Vector3();
                Vector3 Rot = new Vector3();


                if (mCar != null)
                {
                    Pos = mCar.transform.position;
                    Rot = mCar.transform.eulerAngles;
                    Destroy(mCar.gameObject);
                }
                VehicleID = ShopItem;
                DecreaseMoney(ShopBikesPrice[ShopItem]);
                // The bike index is offset by 9; for example, bike 1 becomes Vehicles[10].
                // VehicleID is then overwritten with that offset index.
                Transform mRespawnCar = Instantiate(Vehicles[ShopItem + 9]);
                VehicleID = ShopItem + 9;
                mCar = mRespawnCar.gameObject.GetComponent<Vehicle>();
                mRespawnCar.position = (Pos == Vector3.zero || !inCar) ? mPlayer.transform.position : Pos;
                if (Rot == Vector3.zero || !inCar)
                {
                    mRespawnCar.transform.forward = mPlayer.transform.forward;
                }
                else
                {
                    mRespawnCar.transform.eulerAngles = Rot;
                }

                inCar = false;
                EnterVehicle();
                CloseShop();
            }
            else
            {
                audioSource.PlayOneShot(Beep);
            }
        }
        else if (ShopCategory == 2)
        {//Plane
            if (Money >= ShopPlanesPrice[ShopItem])
            {
                mPlayer.transform.parent = null;

                Vector3 Pos = new Vector3();
                Vector3 Rot = new Vector3();

                if (mCar != null)
                {
                    Pos = mCar.transform.position;
                    Rot = mCar.transform.eulerAngles;

                    Destroy(mCar.gameObject);
                }
                VehicleID = ShopItem;
                if (ShopItem == 1)
                {
                    PlaneSize = 1;
                }
                else
                {
                    PlaneSize = 0;
                }
                DecreaseMoney(ShopPlanesPrice[ShopItem]);
                // The plane index is offset by 11; for example, plane 1 becomes Vehicles[12], with
                // PlaneSize 1.
                Transform mRespawnCar = Instantiate(Vehicles[ShopItem + 11]);
                VehicleID = ShopItem + 11;
                mCar = mRespawnCar.gameObject.GetComponent<Vehicle>();
                mRespawnCar.position = (Pos == Vector3.zero || !inCar) ? mPlayer.transform.position : Pos;
                if (Rot == Vector3.zero || !inCar)
                {
                    mRespawnCar.transform.forward = mPlayer.transform.forward;
                }
                else
                {
                    mRespawnCar.transform.eulerAngles = Rot;
                }

                inCar = false;
                EnterVehicle();
                CloseShop();
            }
            else
            {
                audioSource.PlayOneShot(Beep);
            }
        }
        else if (ShopCategory == 3)
        {//Weapon
            // The weapon is given directly to the player with its shop index as weapon ID. The
            // holder was hidden at the start of the purchase, so a failed purchase turns it back
            // on to keep the preview visible.
            if (Money >= ShopWeaponsPrice[ShopItem])
            {
                DecreaseMoney(ShopWeaponsPrice[ShopItem]);
                mPlayer.SetWeapon(Instantiate(Weapons[ShopItem]), ShopItem);
                mPlayer.hasWeapon = true;
                CloseShop();
            }
            else
            {
                WeaponHolder.gameObject.SetActive(true);

                audioSource.PlayOneShot(Beep);
            }
        }
    }

    /// <summary>
    /// Shows the rewarded video only if it is ready, and does nothing otherwise.
    /// </summary>
    public void OnShopRewarded()
    {
        pressButton();
        if (Advertisement.IsReady("rewardedVideo"))
        {
            var options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show("rewardedVideo", options);
        }
    }

    /// <summary>
    /// Only a finished video grants money (10000); skipped and failed results grant nothing.
    /// </summary>
    private void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                AddMoney(10000);
                break;
            case ShowResult.Skipped:
                break;
            case ShowResult.Failed:
                break;
        }
    }

    #endregion

    public void OnSettings()
    {
        Settings.SetActive(true);
        Menu.SetActive(false);
    }

    /// <summary>
    /// Opens an external page in the system browser through Application.OpenURL.
    /// </summary>
    public void OnFollow()
    {
        Application.OpenURL("https://twitter.com/torvalin");
    }

    /// <summary>
    /// Opens the app's store listing through a market: URI.
    /// </summary>
    public void OnRate()
    {
        audioSource.PlayOneShot(Button);
        Application.OpenURL("market://details?id=" + "com.obvotix.freeroamcity");
    }

    public void OnShare()
    {
        takeScreenShotAndShare();
    }

    private void takeScreenShotAndShare()
    {
        StartCoroutine(takeScreenshotAndSave());
    }

    /// <summary>
    /// Waits for the end of the frame, encodes ShareImage to PNG, and writes it to a fixed file
    /// under persistentDataPath, overwriting any earlier one. EncodeToPNG needs the texture to be
    /// readable.
    /// </summary>
    private IEnumerator takeScreenshotAndSave()
    {
        string path = string.Empty;

        yield return new WaitForEndOfFrame();
        Texture2D screenImage = ShareImage;
        byte[] imageBytes = screenImage.EncodeToPNG();
        System.IO.Directory.CreateDirectory(Application.persistentDataPath + "/FreeRoamCity");
        path = Application.persistentDataPath + "/FreeRoamCity/" + "Share.png";
        System.IO.File.WriteAllBytes(path, imageBytes);
        StartCoroutine(shareScreenshot(path));
    }

    private IEnumerator shareScreenshot(string destination)
    {
        string ShareSubject = "Freeroam City";
        string shareLink = "I am playing #FreeroamCity #freeroam #online by @torvalin, download from: \nhttps://play.google.com/store/apps/details?id=com.obvotix.freeroamcity";
        Debug.Log(destination);

        if (!Application.isEditor)
        {
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + destination);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), shareLink);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), ShareSubject);
            intentObject.Call<AndroidJavaObject>("setType", "image/png");
            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            currentActivity.Call("startActivity", intentObject);
        }

        yield return null;
    }

}
