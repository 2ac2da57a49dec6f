/*
 * Applies the player's saved face, hat and body choices to the local player and sends them to
 * other players in the room. LoadSkin and the Update methods each match a chosen name or texture
 * by position: against the Faces array for faces, and against the children of HatHolder or
 * BodyHolder for hats and bodies. They save the matched name to PlayerPrefs and remember its index
 * in FaceID, hatID or bodyID. Each of them ends by calling UploadSkin, which refreshes local
 * visibility and, inside a Photon room, sends the three indices to the other clients through the
 * SyncSkin RPC.
 */
using Photon.Pun;



using UnityEngine;

using UnityEngine.UI;



public class ProfileMaster : MonoBehaviour

{

    /// <summary>
    /// Face textures are matched by their asset name against the saved "Face" value, and the array
    /// order decides the index sent as FaceID.
    /// </summary>
    public Texture2D[] Faces;

    /// <summary>
    /// Indices sent over the network; each keeps its previous value, 0 at first, when no entry
    /// matches.
    /// </summary>
    int FaceID, hatID, bodyID;

    public void LoadSkin()

    {

        // With no saved value the key "Face" is used, so a face only applies if a texture in Faces
        // has that name.
        string faceName = PlayerPrefs.GetString("Face", "Face");

        int i = 0;

        // If several textures share the saved name, the last one wins for both the texture and
        // FaceID.
        foreach(var face in Faces)
        {

            if(face.name == faceName)
            {

                GameManager.Instance.playerComponent.FaceRend.material.mainTexture = face;

                PlayerPrefs.SetString("Face", face.name);



                GameManager.Instance.mySliderFace.texture = face;



                FaceID= i;

            }

            i++;

        }



        i = 0;

        string hatName = PlayerPrefs.GetString("Hat", "Nothing");

        // Hats are the children of HatHolder in hierarchy order: with children Nothing, Cap and
        // Crown and a saved "Cap", only Cap stays active and hatID becomes 1.
        foreach(Transform hat in GameManager.Instance.playerComponent.HatHolder)

        {

            if(hat.gameObject.name == hatName)
            {

                hat.gameObject.SetActive(true);

                PlayerPrefs.SetString("Hat", hat.gameObject.name);



                hatID = i;

            }
            else
            {

                // A saved name that matches no child leaves every hat inactive and hatID
                // unchanged.
                hat.gameObject.SetActive(false);

            }
            i++;

        }

        i = 0;

        string bodyName = PlayerPrefs.GetString("Body", "Nothing");

        // Bodies follow the same rule as hats, using the children of BodyHolder.
        foreach(Transform body in GameManager.Instance.playerComponent.BodyHolder)

        {

            if(body.gameObject.name == bodyName)
            {

                body.gameObject.SetActive(true);

                PlayerPrefs.SetString("Body", body.gameObject.name);



                bodyID = i;

            }
            else
            {

                body.gameObject.SetActive(false);

            }
            i++;

        }

        UploadSkin();



    }



    public void UploadSkin()

    {

        GameManager.Instance.playerComponent.UpdateSkinVisibility();



        if (PhotonNetwork.InRoom)

        {

            // Only indices go over the network, so the receiving side must resolve them against
            // the same ordering of Faces and holder children.
            GameManager.Instance.playerComponent.PV.RPC("SyncSkin", RpcTarget.Others, FaceID, hatID, bodyID);

        }

    }

    /// <summary>
    /// Sends the current indices to a single player instead of all others.
    /// </summary>
    public void UploadSkinFor(Photon.Realtime.Player player)

    {

        GameManager.Instance.playerComponent.UpdateSkinVisibility();



        if (PhotonNetwork.InRoom)

        {

            GameManager.Instance.playerComponent.PV.RPC("SyncSkin", player, FaceID, hatID, bodyID);

        }

    }



    public void UpdateFace(Texture2D face)

    {

        int i = 0;

        foreach (var tface in Faces)

        {

            // Compares by reference, so only a texture taken from the Faces array itself can
            // match.
            if(tface == face)
            {

                GameManager.Instance.playerComponent.FaceRend.material.mainTexture = tface;

                PlayerPrefs.SetString("Face", tface.name);



                GameManager.Instance.mySliderFace.texture = tface;



                FaceID = i;

            }

            i++;

        }

        UploadSkin();

    }



    public void UpdateHat(string hatName)

    {

        int i = 0;

        foreach (Transform hat in GameManager.Instance.playerComponent.HatHolder)

        {

            if(hat.gameObject.name == hatName)
            {

                hat.gameObject.SetActive(true);

                PlayerPrefs.SetString("Hat", hat.gameObject.name);



                hatID = i;

            }
            else
            {

                hat.gameObject.SetActive(false);

            }
            i++;

        }

        UploadSkin();

    }



    public void UpdateBody(string bodyName)

    {

        int i = 0;

        foreach (Transform body in GameManager.Instance.playerComponent.BodyHolder)

        {

            if (body.gameObject.name == bodyName)
            {

                body.gameObject.SetActive(true);

                PlayerPrefs.SetString("Body", body.gameObject.name);



                bodyID = i;

            }
            else
            {

                body.gameObject.SetActive(false);

            }
            i++;

        }

        UploadSkin();

    }

}
