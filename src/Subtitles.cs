/*
 * Shows a speaker name and line in a subtitle panel, and hides it three seconds after
 * SubtitlesDone is called.
 */
using System.Collections;

using System.Collections.Generic;

using TMPro;

using UnityEngine;



public class Subtitles : MonoBehaviour

{

    public TMP_Text textBox, nameBox;

    public AudioSource AS;

    public AudioClip[] sounds;

    public GameObject subtitleHolder;

    public void ShowsubTitle(string name, string text)

    {

        nameBox.text = name;

        textBox.text = text;



        // The sounds array must not be empty, for the same reason the random index would fail.
        AS.clip = sounds[Random.Range(0, sounds.Length)];



        subtitleHolder.SetActive(true);

        // Stops any pending hide from an earlier SubtitlesDone, so it cannot close this new
        // subtitle early.
        StopAllCoroutines();

    }



    public void SubtitlesDone()
    {

        StartCoroutine(DoSubtitles());

    }

    public IEnumerator DoSubtitles()

    {

        yield return new WaitForSeconds(3);

        subtitleHolder.SetActive(false);

    }

}
