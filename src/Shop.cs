/*
 * Runs the shop UI: opens and closes it, shows the BoxCreds balance kept in PlayerPrefs, and moves
 * between the item list and a buy confirmation. A ShopButton calls DoBuyConfirm once the player
 * can afford the item. ConfirmPurchase then charges the stored currentItem and hands it back to
 * ShopButton.Purchase.
 */
using TMPro;

using UnityEngine;



public class Shop : MonoBehaviour

{

    public GameObject StoreRoot;

    public TMP_Text MoneyText;

    public Transform ItemHolder;

    public GameObject BuyConfirmation;

    public GameObject ItemScreen;



    public TMP_Text BuyConfirmationText;



    /// <summary>
    /// Set by DoBuyConfirm and read by ConfirmPurchase, so a confirmation has to be opened before
    /// it is confirmed.
    /// </summary>
    public ShopButton currentItem;



    public AudioClip Decline, Buy, Equip;



    public void OpenShop()

    {

        // Player controls stay off while the store is open and come back on only through
        // CloseShop.
        GameManager.Instance.playerComponent.controls.enabled = false;

        MoneyText.text = PlayerPrefs.GetInt("BoxCreds", 0) + " BoxCreds";

        StoreRoot.SetActive(true);

    }



    public void NotEnoughMoney()

    {

        GameManager.Instance.PlaySound(Decline);

    }



    public void CloseShop()

    {

        GameManager.Instance.playerComponent.controls.enabled = true;

        StoreRoot.SetActive(false);

    }



    public void DoBuyConfirm(ShopButton item)

    {

        currentItem = item;

        BuyConfirmationText.text = "buy " + item.Name + " for " + item.price + " BoxCreds?";

        ItemScreen.SetActive(false);

        BuyConfirmation.SetActive(true);

    }



    public void CancelPurchase()

    {

        currentItem = null;

        GameManager.Instance.PlaySound(Decline);

        BuyConfirmation.SetActive(false);

        ItemScreen.SetActive(true);

    }



    public void ConfirmPurchase()

    {

        // Does not check the balance again; the affordability check happens in ShopButton.Inspect
        // before the confirmation is shown. For example, 120 BoxCreds and a price of 50 leave 70.
        PlayerPrefs.SetInt("BoxCreds", PlayerPrefs.GetInt("BoxCreds", 0) - currentItem.price);

        MoneyText.text = PlayerPrefs.GetInt("BoxCreds", 0) + " BoxCreds";

        // Runs after the charge, so the saved ownership flag and onUse follow a deducted balance.
        currentItem.Purchase();

        BuyConfirmation.SetActive(false);

        ItemScreen.SetActive(true);

        GameManager.Instance.PlaySound(Buy);

    }



    public void EquipItem()

    {

        GameManager.Instance.PlaySound(Equip);

    }
}
