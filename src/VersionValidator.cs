/*
 * Compares the app version with a number fetched from CheckUrl and either moves on to the intro or
 * shows an update prompt. GetValidation does the request, while WaitForVersion acts as a ten
 * second timeout. They share checkedVer and Failed so that only one of them ends the check. A
 * successful check either deactivates this object, which stops the timeout coroutine, or sets
 * Failed.
 */
using System.Collections;

using System.Collections.Generic;

using System.IO;

using System.Net;

using TMPro;

using UnityEngine;



public class VersionValidator : MonoBehaviour

{

    public string DownloadUrl;

    public string CheckUrl;

    public GameObject DownloadButton;

    public TMP_Text ValidatorText;

    public int versionCheckValue, versionValueDownloaded;

    /// <summary>
    /// Kept across calls, so a body that has already been read is not read again.
    /// </summary>
    string output = null;

    public bool Failed;

    bool checkedVer;

    public GameObject Intro;

    private void Awake()

    {

        GetValidation();



        StartCoroutine(WaitForVersion());

    }



    public void Download()

    {

        Application.OpenURL(DownloadUrl);

    }



    public IEnumerator WaitForVersion()
    {

        // Fires only if the request has neither failed nor been answered as outdated within ten
        // seconds.
        yield return new WaitForSeconds(10);

        if (!checkedVer && !Failed)
        {

            checkedVer = true;

            ValidatorText.text = "Version Validation had an issue. We apologize for the inconvenience.";

            yield return new WaitForSeconds(3);

            Intro.SetActive(true);

            gameObject.SetActive(false);

        }

    }

    async void GetValidation()
    {

        var request = WebRequest.CreateHttp(CheckUrl);

        WebResponse response = null;

        try
        {

            response = await request.GetResponseAsync();

        }
        catch(WebException)
        {

            // The timeout has already moved on to the intro, so a late failure does nothing.
            if (checkedVer)

                return;

            checkedVer = true;

            Failed = true;

            Intro.SetActive(true);

            gameObject.SetActive(false);

            if (response != null)
                response.Dispose();

            return;

        }

        StreamReader reader = new StreamReader(response.GetResponseStream());

        if (string.IsNullOrEmpty(output))

        {

            output = reader.ReadToEnd();

        }

        // A body that does not parse leaves the value at 0, which counts as up to date.
        int.TryParse(output, out versionValueDownloaded);
        // Removes the dots so "1.2.3" becomes 123 and can be compared with the downloaded number.
        string appversion = Application.version.Replace(".","");

        versionCheckValue = int.Parse(appversion);



        if (versionValueDownloaded <= versionCheckValue)

        {

            Intro.SetActive(true);
            gameObject.SetActive(false);

        }
        else
        {
            string latestVersion = versionValueDownloaded.ToString();
            // Rebuilds a dotted version for display: 124 becomes "1.24" and then "1.2.4". This
            // assumes single-digit parts.
            latestVersion = latestVersion.Insert(1,".");
            latestVersion = latestVersion.Insert(3, ".");


            ValidatorText.text = "Detected outdated version.\nDownload the newest version from our Discord server\n(" + Application.version + " >> " + latestVersion + ")";
            Failed = true;

            DownloadButton.SetActive(true);

        }

        response.Dispose();

        reader.Dispose();

    }

}
