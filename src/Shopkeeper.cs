/*
 * Opens the shop when the player's collider enters this trigger and shows a random greeting
 * subtitle.
 */
using UnityEngine;



public class Shopkeeper : MonoBehaviour

{

    public string[] messages;

    private void OnTriggerEnter(Collider other)

    {

        if(other.gameObject== GameManager.Instance.Player)
        {

            // messages must hold at least one entry, since Random.Range(0, 0) returns 0 and
            // indexing an empty array throws.
            GameManager.Instance.subSys.ShowsubTitle("Wallace", messages[Random.Range(0, messages.Length)]);

            GameManager.Instance.shop.OpenShop();

        }
    }

}
