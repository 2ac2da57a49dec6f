/*
 * Builds the menu and race scenes in code. Register puts one builder per build index into
 * SceneManager.scenes, and loading that index runs it. Small helpers create named objects and
 * attach components, and they can make objects that start inactive, so the scripts on those
 * objects get no Awake or OnEnable until something shows them. Race wires the GameManager's fields
 * to the profile, spawnpoints, tracker, play zone, shop, subtitles, win screen, timers and a local
 * player from BuildPlayer; the game's scripts reach one another through these fields. Program and
 * the tests rely on the names, orders and timings set here.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.Characters.FirstPerson;
using UnityStandardAssets.SceneUtils;

/// <summary>
/// The game's two scenes, built in code as their scene files would hold them: the menu (build
/// index 0) and the race (1). The art is blank: named textures and clips.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Where the version check asks for the newest version's number: this machine by default.
    /// </summary>
    public static string CheckUrl = "http://localhost:8000/version.txt";

    public static void Register()
    {
        // Indexes 0 and 1 are the build indexes that LoadScene is called with.
        SceneManager.scenes[0] = Menu;
        SceneManager.scenes[1] = Race;
    }

    static GameObject Make(string name, GameObject parent = null)
    {
        var gameObject = new GameObject(name);
        // With no parent, the ?. leaves the object at the root.
        gameObject.transform.parent = parent?.transform;
        return gameObject;
    }

    static T Add<T>(string name, GameObject parent = null) where T : Component, new()
    {
        return Make(name, parent).AddComponent<T>();
    }

    static GameObject Hidden(string name, GameObject parent = null)
    {
        var gameObject = Make(name, parent);
        // An inactive object gives no Awake or OnEnable to its own components or to its children's
        // until SetActive(true).
        gameObject.SetActive(false);
        return gameObject;
    }

    static TMP_Text Text(string name, GameObject parent = null, string text = "")
    {
        var label = Add<TMP_Text>(name, parent);
        label.text = text;
        return label;
    }

    static AudioClip[] Clips(params string[] names)
    {
        // Each clip carries only a name; the tests' log checks, such as "Steps plays Step", match
        // these names.
        return System.Array.ConvertAll(names, n => new AudioClip { name = n });
    }

    static UnityEvent Event(UnityAction call)
    {
        var unityEvent = new UnityEvent();
        unityEvent.AddListener(call);
        return unityEvent;
    }

    static void Timed(string name, float time, UnityAction call, GameObject on = null)
    {
        // When on is given, the timer goes onto that object and name goes unused, which is why the
        // subtitles call passes null; otherwise a new root object is made to hold it.
        var timed = (on ?? Make(name)).AddComponent<TimedEvent>();
        timed.time = time;
        timed.timedEvent = Event(call);
    }

    static void Menu()
    {
        var validator = Add<VersionValidator>("VersionValidator");
        // CheckUrl is read only when the scene is built, so later changes to it miss this
        // validator.
        validator.CheckUrl = CheckUrl;
        validator.DownloadUrl = "https://localhost/download";
        validator.ValidatorText = Text("ValidatorText", validator.gameObject, "Checking the version...");
        validator.DownloadButton = Hidden("DownloadButton", validator.gameObject);
        // Intro and DownloadButton both start hidden, and callers wait for one of them to be
        // shown.
        validator.Intro = Hidden("Intro");
        // The play button is a child of Intro, so it stays inactive until the intro shows.
        Add<SceneChanger>("PlayButton", validator.Intro);
    }

    static void Race()
    {
        var manager = Add<GameManager>("GameManager");
        manager.pointsText = Text("Points");
        manager.healthText = Text("Health");
        manager.AS = manager.gameObject.AddComponent<AudioSource>();
        var profile = manager.profile = Add<ProfileMaster>("Profile");
        // Order matters: Faces[0] is the face a new player gets, Faces[1] is the one named Smile
        // that a saved Face preference picks, and Faces[2] is what the Grin shop item applies.
        profile.Faces = new[] { new Texture2D { name = "Face" }, new Texture2D { name = "Smile" }, new Texture2D { name = "Grin" } };
        var spawnpoints = Make("Spawnpoints");
        manager.spawnpointHolder = spawnpoints.transform;
        // A spawned player is expected at x -3 or x 3, one of these two points.
        Make("Spawnpoint A", spawnpoints).transform.position = new Vector3(-3, 1, 0);
        Make("Spawnpoint B", spawnpoints).transform.position = new Vector3(3, 1, 0);

        // The slider stays hidden until the race starts, as
        // TrackerFollowsThePlayerOnceTheRaceStarts checks.
        var slider = Hidden("ProgressSlider");
        manager.mySliderFace = Add<RawImage>("SliderFace", slider);
        var tracker = Add<Tracker>("Tracker");
        tracker.progress = slider.AddComponent<Slider>();
        // The tracker follows the player's root, not the Body child that holds Player.
        tracker.trackingTarget = BuildPlayer(true).transform.parent;

        Add<Playzone>("Playzone");
        Add<Shopkeeper>("Wallace").messages = new[] { "Welcome, racer!", "BoxCreds buy style." };
        BuildShop(manager, profile);

        var subtitles = manager.subSys = Add<Subtitles>("Subtitles");
        subtitles.subtitleHolder = Hidden("SubtitleHolder", subtitles.gameObject);
        subtitles.nameBox = Text("SubtitleName", subtitles.subtitleHolder);
        subtitles.textBox = Text("SubtitleText", subtitles.subtitleHolder);
        subtitles.AS = subtitles.gameObject.AddComponent<AudioSource>();
        subtitles.sounds = Clips("Mumble");
        Timed(null, 4, subtitles.SubtitlesDone, subtitles.subtitleHolder);

        Add<SpectatorPoint>("Spectator A");
        Add<SpectatorPoint>("Spectator B");

        var winScreen = manager.winScreen = Add<WinScreen>("WinScreen");
        winScreen.BoardRoot = Hidden("Board", winScreen.gameObject);
        winScreen.boardHolder = Make("Rows", winScreen.BoardRoot).transform;
        winScreen.boardText = Text("Row", winScreen.gameObject);
        // The text starts as null; Program waits for it to become non-empty as the sign that the
        // race has paid out.
        winScreen.rewardText = Text("Reward", winScreen.BoardRoot, null);
        winScreen.PlayerNames = new System.Collections.Generic.List<string>();
        winScreen.PlayerScores = new System.Collections.Generic.List<float>();

        // StartRace fires after 3 seconds and Win after 25; the tests wait 3.5 seconds to see the
        // race started.
        Timed("Countdown", 3, manager.StartRace);
        Timed("RaceEnd", 25, manager.Win);

        var ground = Add<Collider>("Ground");
        ground.transform.position = new Vector3(0, -1, -50);
        ground.size = new Vector3(40, 2, 120);
        // The target's receiver is the follower object, whose SetTarget logs each placement.
        Add<PlaceTargetWithMouse>("Target").setTargetOn = Add<TargetFollower>("Follower").gameObject;
    }

    static void BuildShop(GameManager manager, ProfileMaster profile)
    {
        var shop = manager.shop = Add<Shop>("Shop");
        shop.StoreRoot = Hidden("Store", shop.gameObject);
        shop.MoneyText = Text("Money", shop.StoreRoot);
        shop.ItemScreen = Make("Items", shop.StoreRoot);
        shop.ItemHolder = shop.ItemScreen.transform;
        // This stays hidden until an affordable item is inspected.
        shop.BuyConfirmation = Hidden("BuyConfirmation", shop.StoreRoot);
        shop.BuyConfirmationText = Text("BuyConfirmationText", shop.BuyConfirmation);
        var sounds = Clips("Decline", "Buy", "Equip");
        shop.Decline = sounds[0];
        shop.Buy = sounds[1];
        shop.Equip = sounds[2];
        // The tests index the items in this order, and they expect the free Nothing item to be
        // listed as owned from the start.
        Item(shop, "Nothing", 0, () => profile.UpdateHat("Nothing"));
        Item(shop, "Cap", 50, () => profile.UpdateHat("Cap"));
        Item(shop, "Suit", 120, () => profile.UpdateBody("Suit"));
        // This passes the Faces[2] object itself; in the skin test, a different texture that only
        // shares a name is not taken as a face.
        Item(shop, "Grin", 30, () => profile.UpdateFace(profile.Faces[2]));
    }

    static void Item(Shop shop, string name, int price, UnityAction use)
    {
        var button = Add<ShopButton>(name, shop.ItemScreen);
        button.nameText = Text(name + "Label", button.gameObject, name);
        button.price = price;
        button.onUse = Event(use);
    }

    /// <summary>
    /// The player prefab: a root with the controller and body, and a child holding Player. A copy
    /// for another player's client is built with Player disabled, as PUN's remote copies are.
    /// </summary>
    public static Player BuildPlayer(bool local)
    {
        // The root stays inactive while its fields are filled, so no component wakes half wired;
        // the SetActive(true) below wakes them all at once.
        var root = Hidden("Player");
        var controls = root.AddComponent<RigidbodyFirstPersonController>();
        controls.anim = root.AddComponent<Animator>();
        var player = Add<Player>("Body", root);
        // This is false for another client's copy, so Player there gets no OnEnable, Start or
        // Update.
        player.enabled = local;
        player.health = player.lives;
        player.controls = controls;
        player.rb = root.AddComponent<Rigidbody>();
        player.capCol = root.AddComponent<CapsuleCollider>();
        player.capCol.size = new Vector3(1, 2, 1);
        player.aliveMat = new PhysicMaterial { name = "Alive" };
        player.deadMat = new PhysicMaterial { name = "Dead" };
        player.PV = player.gameObject.AddComponent<PhotonView>();
        player.PV.ViewID = 1;
        player.cam = Hidden("Camera", root);
        player.cam.AddComponent<Camera>().transform.position = new Vector3(0, 2, 0);
        player.DeathCam = Make("DeathCamera", root);
        player.DeathCam.AddComponent<Camera>();
        player.Glider = Make("Glider", root);
        player.explosion = Make("Explosion", root);
        player.leftFootPart = Add<ParticleSystem>("LeftFootDust", root);
        player.rightFootPart = Add<ParticleSystem>("RightFootDust", root);
        player.ASStep = Add<AudioSource>("Steps", root);
        player.DamageAS = Add<AudioSource>("Voice", root);
        player.WindAS = Add<AudioSource>("Wind", root);
        player.stepSounds = Clips("Step1", "Step2");
        player.damageSounds = Clips("Ouch1", "Ouch2");
        player.spawnSounds = Clips("Spawn1", "Spawn2");
        player.TorsoToHead = new[] { Add<MeshRenderer>("Torso", root), Add<MeshRenderer>("Head", root) };
        player.FaceRend = Add<MeshRenderer>("Face", root);
        // The tests check children by index: hats are 0 Nothing, 1 Cap, 2 Crown, and outfits are 0
        // Nothing, 1 Suit, 2 Cape.
        player.HatHolder = Holder(root, "Hats", "Nothing", "Cap", "Crown");
        player.BodyHolder = Holder(root, "Outfits", "Nothing", "Suit", "Cape");
        player.nameField = Text("Name", root);
        player.trackerHead = Add<RawImage>("TrackerHead", root);
        root.SetActive(true);
        return player;
    }

    static Transform Holder(GameObject root, string name, params string[] items)
    {
        var holder = Make(name, root);
        foreach (var item in items)
            Add<MeshRenderer>(item, holder);
        return holder.transform;
    }
}

/// <summary>
/// The scene's receiver of the placed target.
/// </summary>
public class TargetFollower : MonoBehaviour
{
    public void SetTarget(Transform target)
    {
        // The tests count this log line to see that a click reached the follower.
        Debug.Log("Following the target at " + target.position);
    }
}
