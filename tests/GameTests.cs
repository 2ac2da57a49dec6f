/*
 * Checks the menu and race scenes end to end by loading them, running the engine's frames for set
 * times with Engine.Run, and then reading object state and the log lines captured from the
 * console. Each test gets a fresh instance whose constructor clears saved prefs, leaves any Photon
 * room, registers the scenes and redirects the console into screen, which Count searches. Tests
 * run one at a time because the engine's object lists, PlayerPrefs, the room and the console are
 * shared by the whole process. Waits are sized against the scene timers: a 3-second countdown and
 * a 25-second race end.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ControlFreak2;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    readonly StringWriter screen = new StringWriter();

    public GameTests()
    {
        PlayerPrefs.DeleteAll();
        PhotonNetwork.LeaveRoom();
        Scenes.Register();
        // From here on all log output goes into screen, so Count sees only this test's lines.
        Console.SetOut(screen);
    }

    static GameManager Race()
    {
        SceneManager.LoadScene(1);
        // A tenth of a second runs enough frames for the new scene's scripts to Start.
        Engine.Run(0.1f);
        return GameManager.Instance;
    }

    /// <summary>
    /// Counts non-overlapping occurrences: splitting "a x b x" on "x" gives three parts, so the
    /// result is 2.
    /// </summary>
    int Count(string text) => screen.ToString().Split(text).Length - 1;

    /// <summary>
    /// Loads the menu against a server on this machine that answers with body, never answers
    /// (null), or is not there (closed).
    /// </summary>
    static VersionValidator CheckVersion(string body, bool closed = false)
    {
        // Port 0 lets the system pick a free port, which is then read back into the check URL.
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        Scenes.CheckUrl = "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/";
        // Stopping the listener right away makes the address refuse connections.
        if (closed)
            server.Stop();
        else
            Task.Run(async () =>
            {
                var stream = (await server.AcceptTcpClientAsync()).GetStream();
                // The request is read and ignored; with a null body the connection is left open
                // and never answered.
                _ = await stream.ReadAsync(new byte[4096]);
                if (body != null)
                {
                    // The reply is HTTP/1.0 with no length, so closing the stream marks the end of
                    // the body.
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\n\r\n" + body));
                    stream.Close();
                }
            });
        SceneManager.LoadScene(0);
        var validator = Object.FindObjectOfType<VersionValidator>();
        // Waits up to 5 seconds for the intro or the download button; a server that never answers
        // uses up the whole wait.
        Engine.Run(5, () => validator.Intro.activeSelf || validator.DownloadButton.activeSelf);
        return validator;
    }

    [Fact]
    public void VersionCheckOffersANewerVersionAndOtherwiseGoesToTheIntro()
    {
        // A newer 999 is expected to show the download button, with 9.9.9 next to the current
        // 1.0.0.
        var validator = CheckVersion("999");
        Assert.True(validator.DownloadButton.activeSelf);
        Assert.Contains("(1.0.0 >> 9.9.9)", validator.ValidatorText.text);
        validator.Download();
        Assert.Contains("Opening https://localhost/download", screen.ToString());
        // 100 is expected to go straight to the intro, and a refused connection to set Failed yet
        // still show the intro.
        Assert.True(CheckVersion("100").Intro.activeSelf);
        validator = CheckVersion(null, true);
        Assert.True(validator.Intro.activeSelf && validator.Failed);

        // With a server that never answers, the issue message is up 5.5 seconds after
        // CheckVersion's 5-second wait but the intro is not; the intro appears 3.2 seconds after
        // that.
        validator = CheckVersion(null);
        Engine.Run(5.5f);
        Assert.StartsWith("Version Validation had an issue", validator.ValidatorText.text);
        Assert.False(validator.Intro.activeSelf);
        Engine.Run(3.2f);
        Assert.True(validator.Intro.activeSelf);
    }

    [Fact]
    public void PlayButtonLoadsTheRace()
    {
        // A refused check reaches the intro quickly, so its play button exists.
        CheckVersion(null, true);
        Object.FindObjectOfType<SceneChanger>().ChangeScene(1);
        Assert.NotNull(Object.FindObjectOfType<GameManager>());
        Assert.Null(Object.FindObjectOfType<VersionValidator>());
    }

    [Fact]
    public void PlayerSpawnsReadyToRace()
    {
        var manager = Race();
        var player = manager.playerComponent;
        Assert.Same(player.transform.parent.gameObject, manager.Player);
        // The controller sits on the player's root, so its x shows which of the scene's two
        // spawnpoints, at -3 and 3, was chosen.
        Assert.Contains(player.controls.transform.position.x, new[] { -3f, 3f });
        Assert.True(player.controls.enabled && player.cam.activeSelf);
        Assert.False(player.DeathCam.activeSelf || player.Glider.activeSelf || player.explosion.activeSelf);
        Assert.All(player.TorsoToHead, m => Assert.Equal(ShadowCastingMode.ShadowsOnly, m.shadowCastingMode));
        Assert.Same(manager.profile.Faces[0], player.FaceRend.material.mainTexture);
        Assert.Equal("0 Points", manager.pointsText.text);
        Assert.Equal("10 / 10 Health", manager.healthText.text);
    }

    [Fact]
    public void CountdownStartsTheRaceAgainAfterEachEnable()
    {
        var manager = Race();
        manager.playerComponent.health = 4;
        // After 2.5 seconds the 3-second countdown has not fired; one more second takes the wait
        // to 3.5.
        Engine.Run(2.5f);
        Assert.False(manager.startedRace);
        Engine.Run(1);
        Assert.True(manager.startedRace && manager.slidersProgress[0].gameObject.activeSelf);
        // Health set to 4 before the start is expected to read full again once the race starts.
        Assert.Equal("10 / 10 Health", manager.healthText.text);

        manager.startedRace = false;
        var countdown = Object.FindObjectsOfType<TimedEvent>().First(t => t.gameObject.name == "Countdown").gameObject;
        // Turning the countdown's object off and on should run its timer again from the start.
        countdown.SetActive(false);
        countdown.SetActive(true);
        Engine.Run(3.5f);
        Assert.True(manager.startedRace);
    }

    [Fact]
    public void HitsRagdollAndRespawnUntilTheLivesRunOut()
    {
        var manager = Race();
        var player = manager.playerComponent;
        manager.extraPoints = 50;
        // The first hit is expected to leave health at 10, take 5 of the 50 extra points, switch
        // to the death camera and take the controls away.
        player.TakeDamage();
        Assert.Equal(10, player.health);
        Assert.Equal(45, manager.extraPoints);
        Assert.True(player.DeathCam.activeSelf && !player.controls.enabled);
        Assert.Equal(1, Count("Voice plays Ouch"));
        // Timeline from the hit: the explosion shows by 3.2 seconds, the camera is back by 6.2,
        // and the spawn sound plays only by 7.2.
        Engine.Run(3.2f);
        Assert.True(player.explosion.activeSelf && !player.cam.activeSelf);
        Engine.Run(3);
        Assert.True(player.cam.activeSelf && !player.explosion.activeSelf);
        Assert.Equal(0, Count("Voice plays Spawn"));
        Engine.Run(1);
        Assert.Equal(1, Count("Voice plays Spawn"));

        // With the race restarted and won set, a hit on the last life should take health to 0
        // without costing extra points, and within 6.2 seconds the empty Reward label should
        // appear once in the log.
        manager.StartRace();
        manager.won = true;
        player.health = 1;
        player.TakeDamage();
        Assert.Equal(0, player.health);
        Assert.Equal(45, manager.extraPoints);
        Engine.Run(6.2f);
        Assert.Equal(1, Count("Reward: \n"));
    }

    [Fact]
    public void LeavingThePlayZoneGlidesAndHurtsOnlyThePlayer()
    {
        var manager = Race();
        var player = manager.playerComponent;
        var zone = Object.FindObjectOfType<Playzone>().gameObject;
        // The ground's collider leaving the zone must change nothing; only the player's capsule
        // starts the glide.
        zone.SendMessage("OnTriggerExit", Object.FindObjectsOfType<Collider>().First(c => c.gameObject.name == "Ground"));
        Assert.False(player.Glider.activeSelf || player.DeathCam.activeSelf);
        zone.SendMessage("OnTriggerExit", player.capCol);
        Assert.True(player.Glider.activeSelf && player.DeathCam.activeSelf);
        Assert.Equal(10, player.rb.drag);
    }

    [Fact]
    public void WindFootstepsAndDamageSounds()
    {
        var player = Race().playerComponent;
        player.rb.velocity = new Vector3(0, 0, -5);
        Engine.Run(0.05f);
        // A speed of 5 is expected to give a wind volume of 0.1, to three decimals.
        Assert.Equal(0.1f, player.WindAS.volume, 3);
        // One footstep message is expected to raise dust once and play one step sound.
        player.gameObject.SendMessage("RightFoot");
        Assert.Equal(1, Count("RightFootDust emits"));
        Assert.Equal(1, Count("Steps plays Step"));
        player.DoSound();
        Assert.Equal(1, Count("Voice plays Ouch"));
    }

    [Fact]
    public void SkinIsLoadedAppliedAndSaved()
    {
        PlayerPrefs.SetString("Face", "Smile");
        PlayerPrefs.SetString("Hat", "Cap");
        var manager = Race();
        var player = manager.playerComponent;
        var faces = manager.profile.Faces;
        // Saved values Face Smile and Hat Cap should pick Faces[1] and the hat holder's second
        // child, and with no saved body the first outfit stays on.
        Assert.Same(faces[1], player.FaceRend.material.mainTexture);
        Assert.Same(faces[1], manager.mySliderFace.texture);
        Assert.Equal(new[] { false, true, false }, Active(player.HatHolder));
        Assert.Equal(new[] { true, false, false }, Active(player.BodyHolder));

        manager.profile.UpdateFace(faces[2]);
        manager.profile.UpdateHat("Crown");
        manager.profile.UpdateBody("Cape");
        Assert.Same(faces[2], player.FaceRend.material.mainTexture);
        Assert.Equal(new[] { false, false, true }, Active(player.BodyHolder));
        Assert.Equal("Grin Crown Cape", PlayerPrefs.GetString("Face", "") + " " + PlayerPrefs.GetString("Hat", "") + " " + PlayerPrefs.GetString("Body", ""));

        // A texture that is not one of Faces, even one named Smile, and an unknown hat must change
        // neither the look nor the saved choice.
        manager.profile.UpdateFace(new Texture2D { name = "Smile" });
        manager.profile.UpdateHat("Unknown");
        Assert.Same(faces[2], player.FaceRend.material.mainTexture);
        Assert.Equal("Grin Crown", PlayerPrefs.GetString("Face", "") + " " + PlayerPrefs.GetString("Hat", ""));
    }

    static bool[] Active(Transform holder) => holder.Cast<Transform>().Select(t => t.gameObject.activeSelf).ToArray();

    [Fact]
    public void ShopSellsWhatIsAffordable()
    {
        // 100 BoxCreds is enough for the Cap at 50 but not for the Suit at 120.
        PlayerPrefs.SetInt("BoxCreds", 100);
        var manager = Race();
        var shop = manager.shop;
        Object.FindObjectOfType<Shopkeeper>().gameObject.SendMessage("OnTriggerEnter", manager.playerComponent.capCol);
        Assert.Equal("Wallace", manager.subSys.nameBox.text);
        Assert.True(shop.StoreRoot.activeSelf && !manager.playerComponent.controls.enabled);
        // The buttons come back in the order BuildShop made them, which the indexes below rely on.
        var items = Object.FindObjectsOfType<ShopButton>();
        Assert.Equal(new[] { "Nothing - Owned", "Cap - 50 BC", "Suit - 120 BC", "Grin - 30 BC" }, items.Select(i => i.nameText.text));

        // The Suit costs more than the 100 held, so only the decline sound plays and no
        // confirmation opens.
        items[2].Inspect();
        Assert.False(shop.BuyConfirmation.activeSelf);
        Assert.Equal(1, Count("GameManager plays Decline"));
        items[1].Inspect();
        Assert.Equal("buy Cap for 50 BoxCreds?", shop.BuyConfirmationText.text);
        shop.CancelPurchase();
        Assert.Equal(100, PlayerPrefs.GetInt("BoxCreds", 0));
        items[1].Inspect();
        shop.ConfirmPurchase();
        Assert.Equal(50, PlayerPrefs.GetInt("BoxCreds", 0));
        Assert.Equal("Cap - Owned", items[1].nameText.text);
        Assert.True(manager.playerComponent.HatHolder.GetChild(1).gameObject.activeSelf);
        // Inspecting an owned item should equip it with the Equip sound instead of selling it.
        items[0].Inspect();
        Assert.Equal(1, Count("GameManager plays Equip"));
        Assert.True(manager.playerComponent.HatHolder.GetChild(0).gameObject.activeSelf);

        shop.CloseShop();
        Assert.True(manager.playerComponent.controls.enabled && !shop.StoreRoot.activeSelf);
    }

    [Fact]
    public void SubtitlesHideAfterTheirTimerUnlessANewerLineCame()
    {
        var subtitles = Race().subSys;
        // SubtitlesDone is called before the newer line arrives; that line must still be up 3.5
        // seconds later and gone within 4 more.
        subtitles.ShowsubTitle("Wallace", "Hello");
        subtitles.SubtitlesDone();
        Engine.Run(1);
        subtitles.ShowsubTitle("Wallace", "Again");
        Engine.Run(2.5f);
        Assert.True(subtitles.subtitleHolder.activeSelf);
        Assert.Equal("Again", subtitles.textBox.text);
        Engine.Run(4);
        Assert.False(subtitles.subtitleHolder.activeSelf);
    }

    [Fact]
    public void TrackerFollowsThePlayerOnceTheRaceStarts()
    {
        var manager = Race();
        var slider = manager.slidersProgress.Single();
        Assert.False(slider.gameObject.activeSelf);
        // A z of -30 is expected to read as 20, both on the slider and in the points text.
        manager.Player.transform.position = new Vector3(0, 1, -30);
        manager.StartRace();
        Engine.Run(0.05f);
        Assert.True(slider.gameObject.activeSelf);
        Assert.Equal(20, slider.value);
        Assert.Equal("20 Points", manager.pointsText.text);
    }

    [Fact]
    public void SpectatorPointsAreListedWhileTheyExist()
    {
        var manager = Race();
        Assert.Equal(2, manager.spectatorPoints.Count);
        // Destroy takes effect at the end of a frame, so one frame runs before the count.
        Object.Destroy(manager.spectatorPoints[0].gameObject);
        Engine.Run(0.05f);
        Assert.Single(manager.spectatorPoints);
    }

    [Fact]
    public void OfflineBoardShowsThePlayerAndPaysHalf()
    {
        PlayerPrefs.SetString("Username", "Ann");
        var manager = Race();
        manager.points = 40;
        manager.extraPoints = 5;
        manager.Win();
        // By 6.8 seconds the board is up but has no rows; the row comes within 0.5 seconds more
        // and the reward within 1.2 after that.
        Engine.Run(6.8f);
        Assert.True(manager.winScreen.BoardRoot.activeSelf);
        Assert.Equal(0, Count("Row:"));
        Engine.Run(0.5f);
        // 45 comes from the 40 points and 5 extra points set above.
        Assert.Equal(1, Count("Row: 1 - Ann - 45 Points"));
        Engine.Run(1.2f);
        // Offline the reward is 25, half the 50 that the room test pays for the same score.
        Assert.Equal("+25 BoxCreds (earn double in contest)", manager.winScreen.rewardText.text);
        Assert.Equal(25, PlayerPrefs.GetInt("BoxCreds", 0));
    }

    [Fact]
    public void ClickPlacesTheTargetOnTheGround()
    {
        Race();
        // The click flag lasts one frame, so a short run is enough to handle it.
        CF2Input.Click(new Vector3(400, 100, 0));
        Engine.Run(0.05f);
        var target = Object.FindObjectOfType<UnityStandardAssets.SceneUtils.PlaceTargetWithMouse>().transform.position;
        Assert.Equal(1.5f, target.y, 3);
        Assert.Equal(-5.2f, target.z, 1);
        Assert.Equal(1, Count("Following the target at"));
    }

    [Fact]
    public void OnlineCopiesGetTheNameSkinAndEffects()
    {
        PlayerPrefs.SetString("Username", "Ann");
        PlayerPrefs.SetString("Hat", "Cap");
        // The local player joins before the race loads; Bob's copy is built with Player disabled
        // and given Bob as its client before Bob joins.
        PhotonNetwork.JoinRoom(PhotonNetwork.LocalPlayer);
        var manager = Race();
        var bob = new Photon.Realtime.Player("Bob");
        var copy = Scenes.BuildPlayer(false);
        copy.PV.client = bob;
        PhotonNetwork.JoinRoom(bob);
        Assert.Equal("Ann", copy.nameField.text);
        Assert.Equal(new[] { false, true, false }, Active(copy.HatHolder));
        Assert.Equal(new[] { true, false, false }, Active(copy.BodyHolder));
        manager.profile.UpdateFace(manager.profile.Faces[2]);
        Assert.Same(manager.profile.Faces[2], copy.FaceRend.material.mainTexture);
        Assert.Same(manager.profile.Faces[2], copy.trackerHead.texture);

        manager.playerComponent.ActivateGlider();
        Assert.True(copy.Glider.activeSelf);
        manager.playerComponent.TakeDamage();
        // Two Ouch lines are expected, one from the local player and one from the copy, since each
        // has its own Voice source.
        Assert.Equal(2, Count("Voice plays Ouch"));
        Engine.Run(3.2f);
        Assert.True(copy.explosion.activeSelf);
        Engine.Run(4);
        Assert.False(copy.explosion.activeSelf || copy.Glider.activeSelf);
        Assert.Equal(2, Count("Voice plays Spawn"));
    }

    [Fact]
    public void RoomBoardRanksScoredPlayersAndPaysInFull()
    {
        PhotonNetwork.LocalPlayer.NickName = "Ann";
        PhotonNetwork.JoinRoom(PhotonNetwork.LocalPlayer);
        var manager = Race();
        var bob = new Photon.Realtime.Player("Bob");
        // Bob has points saved as a property; Cid has none and must not appear on the board.
        bob.CustomProperties["points"] = 90f;
        PhotonNetwork.JoinRoom(bob);
        PhotonNetwork.JoinRoom(new Photon.Realtime.Player("Cid"));
        manager.points = 40;
        manager.extraPoints = 5;
        manager.Win();
        Engine.Run(9.5f);
        Assert.Equal(1, Count("Row: 1 - Bob - 90 Points"));
        Assert.Equal(1, Count("Row: 2 - Ann - 45 Points"));
        Assert.Equal(0, Count("Cid"));
        Assert.Equal("+50 BoxCreds", manager.winScreen.rewardText.text);
        Assert.Equal(50, PlayerPrefs.GetInt("BoxCreds", 0));
    }
}
