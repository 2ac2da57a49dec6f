using Photon.Pun;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The race scene's hub: the local player, its profile, the shop, the race state and the score.
/// </summary>
public class GameManager : MonoBehaviourPunCallbacks
{
    public static GameManager Instance;
    public GameObject Player;
    public Player playerComponent;
    public ProfileMaster profile;
    public Shop shop;
    public Subtitles subSys;
    public Transform spawnpointHolder;
    public RawImage mySliderFace;
    public bool startedRace, won;
    public float points, extraPoints;
    public List<SpectatorPoint> spectatorPoints = new List<SpectatorPoint>();
    public List<Slider> slidersProgress = new List<Slider>();
    public TMP_Text pointsText, healthText;
    public AudioSource AS;
    public WinScreen winScreen;

    private void Awake()
    {
        Instance = this;
    }

    private void Update()
    {
        // Points follow the furthest the player has got down the track, on the Tracker's scale.
        if (startedRace && !won && (-Player.transform.position.z - 20) * 2 > points)
        {
            points = (-Player.transform.position.z - 20) * 2;
            UpdatePoints();
        }
    }

    public void UpdatePoints()
    {
        pointsText.text = (points + extraPoints).ToString("0") + " Points";
    }

    public void ShowHealth()
    {
        healthText.text = playerComponent.health + " / " + playerComponent.lives + " Health";
    }

    public void PlaySound(AudioClip clip)
    {
        AS.PlayOneShot(clip);
    }

    /// <summary>
    /// Called by the scene's countdown.
    /// </summary>
    public void StartRace()
    {
        startedRace = true;
        foreach (var slider in slidersProgress)
        {
            slider.gameObject.SetActive(true);
        }
        playerComponent.StartRace();
    }

    /// <summary>
    /// Called by the scene when the race ends.
    /// </summary>
    public void Win()
    {
        won = true;
        winScreen.ShowLeaderboard();
    }

    public void Lose()
    {
        winScreen.ShowLeaderboard();
    }

    public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
    {
        profile.UploadSkinFor(newPlayer);
    }
}
