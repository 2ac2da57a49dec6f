/*
 * Plays one fixed session from the command line. It points the version check at the given address,
 * seeds a username, then loads the menu and runs frames until the validator shows its download
 * button or its intro. A download ends the run. Otherwise it enters the race and looks up the
 * GameManager and player once. It then waits out the countdown, runs down the track, leaves the
 * play zone, buys in the shop, clicks the ground and waits for the reward.
 */
using System.Linq;
using ControlFreak2;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Unity's part: loads the menu and runs the frames, with a short fixed play standing in for the
/// player. Usage: example [CheckUrl]
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // This must come before LoadScene(0), because the menu copies CheckUrl into the validator
        // when the scene is built.
        if (args.Length > 0)
            Scenes.CheckUrl = args[0];
        Scenes.Register();
        // Stands in for the name that the player enters.
        if (PlayerPrefs.GetString("Username", "") == "")
            PlayerPrefs.SetString("Username", "Racer");

        SceneManager.LoadScene(0);
        var validator = Object.FindObjectOfType<VersionValidator>();
        // Stops early once either object that the menu starts hidden is shown; after 15 seconds
        // with neither shown, the play path below runs anyway.
        Engine.Run(15, () => validator.Intro.activeSelf || validator.DownloadButton.activeSelf);
        if (validator.DownloadButton.activeSelf)
        {
            Debug.Log("-- Download pressed");
            validator.Download();
            return;
        }
        Debug.Log("-- Intro shown, play pressed");
        Object.FindObjectOfType<SceneChanger>().ChangeScene(1);
        var manager = GameManager.Instance;
        var player = manager.playerComponent;
        var body = manager.Player.transform;
        // 3.5 seconds is past the race scene's 3-second Countdown timer.
        Engine.Run(3.5f);
        Debug.Log("-- Countdown over: race started " + manager.startedRace + ", progress shown " + manager.slidersProgress[0].gameObject.activeSelf);

        Debug.Log("-- Running down the track");
        for (int step = 0; step < 30; step++)
        {
            body.position += new Vector3(0, 0, -1);
            player.rb.velocity = new Vector3(0, 0, -5);
            Engine.Run(0.05f);
        }
        Debug.Log("Wind volume " + player.WindAS.volume);
        player.gameObject.SendMessage("LeftFoot");

        Debug.Log("-- Leaving the play zone");
        Object.FindObjectOfType<Playzone>().gameObject.SendMessage("OnTriggerExit", player.capCol);
        Debug.Log("Glider " + player.Glider.activeSelf + ", drag " + player.rb.drag);
        Engine.Run(3.2f);
        Debug.Log("Ragdoll, explosion " + player.explosion.activeSelf);
        Engine.Run(4.3f);
        Debug.Log("Respawned at " + body.position);

        Debug.Log("-- Into the shop");
        Object.FindObjectOfType<Shopkeeper>().gameObject.SendMessage("OnTriggerEnter", player.capCol);
        // Picks the cheapest item whose label does not end in Owned, or null when every item is
        // owned.
        var item = Object.FindObjectsOfType<ShopButton>().OrderBy(b => b.price).FirstOrDefault(b => !b.nameText.text.EndsWith("Owned"));
        item?.Inspect();
        // Only an affordable item opens the confirmation, so otherwise there is nothing to
        // confirm.
        if (manager.shop.BuyConfirmation.activeSelf)
            manager.shop.ConfirmPurchase();
        manager.shop.CloseShop();
        Debug.Log("Shop closed, controls back " + player.controls.enabled);

        Debug.Log("-- A click on the ground");
        CF2Input.Click(new Vector3(400, 100, 0));
        // The click flag is cleared at the end of every frame, so frames have to run right after
        // the click.
        Engine.Run(0.1f);

        Debug.Log("-- Waiting for the race's end");
        Engine.Run(40, () => !string.IsNullOrEmpty(manager.winScreen.rewardText.text));
    }
}
