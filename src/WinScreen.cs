/*
 * Shows the end-of-race leaderboard and awards BoxCreds. ShowLeaderboard publishes the local score
 * as the Photon player property "points" when in a room, clears old rows, and starts LoadSpots.
 * LoadSpots waits, gathers and sorts names and scores from the room's players, or uses only the
 * local player offline, then reveals one row per second. Finally it adds the reward to the saved
 * balance.
 */
using Photon.Pun;

using System;

using System.Collections;

using System.Collections.Generic;

using System.Linq;

using TMPro;

using UnityEngine;



public class WinScreen : MonoBehaviour

{

    public TMP_Text rewardText;

    public TMP_Text boardText;

    public Transform boardHolder;

    public GameObject BoardRoot;

    public List<string> PlayerNames;

    public List<float> PlayerScores;

    public void ShowLeaderboard()

    {

        if (PhotonNetwork.InRoom)

        {

            ExitGames.Client.Photon.Hashtable _myCustomProperties = new ExitGames.Client.Photon.Hashtable();

            // The published score is points plus extraPoints, with the extras counted once and not
            // doubled as they are in the reward.
            _myCustomProperties.Add("points", GameManager.Instance.points + GameManager.Instance.extraPoints);

            PhotonNetwork.LocalPlayer.SetCustomProperties(_myCustomProperties);



        }



        foreach (Transform child in boardHolder)

        {

            // Destroy takes effect at the end of the frame, so this loop over the children is not
            // disturbed.
            Destroy(child.gameObject);

        }

        StartCoroutine(LoadSpots());

    }



    public IEnumerator LoadSpots()
    {

        rewardText.text = "";



        // Timing: 5 s before the board appears, 2 s before the first row, 1 s per row, then 5 s
        // before it hides.
        yield return new WaitForSeconds(5);



        BoardRoot.SetActive(true);



        yield return new WaitForSeconds(2);



        // Clears the lists so calling ShowLeaderboard again does not stack old entries.
        if (PlayerNames.Count != 0)

        {

            PlayerNames.Clear();

        }



        if (PlayerScores.Count != 0)

        {

            PlayerScores.Clear();

        }



        if (PhotonNetwork.InRoom)

        {

            // Players without "points" sort as float.MinValue, which puts them last after the
            // reverse; the loop below then skips them.
            var sortedPlayers = PhotonNetwork.PlayerList.OrderBy(e => e.CustomProperties.ContainsKey("points") ? (float)e.CustomProperties["points"] : float.MinValue).ToList();



            // Highest score first

            sortedPlayers.Reverse();





            foreach (var player in sortedPlayers)

            {

                if (player != null && player.CustomProperties.ContainsKey("points"))
                {

                    PlayerNames.Add(player.NickName);

                    PlayerScores.Add((float)player.CustomProperties["points"]);

                }

            }
        }
        else


        {

            PlayerNames.Add(PlayerPrefs.GetString("Username", "ERROR"));

            PlayerScores.Add(GameManager.Instance.points + GameManager.Instance.extraPoints);

        }



        int id = 0;

        foreach (var playerName in PlayerNames)
        {

            var spot = Instantiate(boardText, boardHolder);
            // The rank is the position after sorting: the second-highest score shows as "2 - name
            // - 80 Points".
            spot.text = (id + 1).ToString("0") + " - " + playerName + " - " + PlayerScores[id].ToString("0") + " Points";



            yield return new WaitForSeconds(1);

            id++;

        }



        if (PhotonNetwork.InRoom)
        {

            // The online reward counts extraPoints twice: 40 points and 5 extra give +50.
            rewardText.text = "+" + ((int)GameManager.Instance.points + (int)GameManager.Instance.extraPoints * 2).ToString("0") + " BoxCreds";

            PlayerPrefs.SetInt("BoxCreds", PlayerPrefs.GetInt("BoxCreds", 0) + (int)GameManager.Instance.points + (int)GameManager.Instance.extraPoints * 2);

        }
        else


        {

            // The offline reward is half the online amount, using integer division: 50 becomes 25
            // and 51 also becomes 25.
            rewardText.text = "+" + (((int)GameManager.Instance.points + (int)GameManager.Instance.extraPoints * 2) / 2).ToString("0") + " BoxCreds (earn double in contest)";

            PlayerPrefs.SetInt("BoxCreds", PlayerPrefs.GetInt("BoxCreds", 0) + (((int)GameManager.Instance.points + (int)GameManager.Instance.extraPoints * 2) / 2));

        }

        yield return new WaitForSeconds(5);

        BoardRoot.SetActive(false);

    }

}
