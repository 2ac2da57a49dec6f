/*
 * Shop entry whose ownership is stored in PlayerPrefs under "Bought" plus the item's name. Inspect
 * uses the item if it is owned, opens the purchase confirmation if it is affordable, and otherwise
 * plays the decline sound.
 */
using TMPro;

using UnityEngine;

using UnityEngine.Events;



public class ShopButton : MonoBehaviour

{

    public TMP_Text nameText;

    public int price;

    bool owned;

    public string Name;

    public UnityEvent onUse;

    private void Awake()
    {

        // The name is read from the label before any suffix is appended, so the label text set in
        // the scene is also the save key.
        Name = nameText.text;

        // Items priced at 0 count as owned without a saved flag.
        owned = PlayerPrefs.GetInt("Bought" + Name, 0) == 1 || price == 0;

        if (owned)

        {

            nameText.text = Name + " - Owned";
        }
        else
        {

            nameText.text += " - " + price + " BC";

        }
    }



    public void Inspect()
    {

        if (owned)
        {

            GameManager.Instance.shop.EquipItem();

            onUse.Invoke();

        }
        else if (PlayerPrefs.GetInt("BoxCreds", 0) >= price)
        {

            GameManager.Instance.shop.DoBuyConfirm(this);

        }
        else
        {

            GameManager.Instance.shop.NotEnoughMoney();

        }
    }



    public void Purchase()
    {

        PlayerPrefs.SetInt("Bought" + Name, 1);

        // Updates the flag in memory so the next Inspect uses the item instead of offering it for
        // sale again.
        owned = true;

        nameText.text = Name + " - Owned";

        onUse.Invoke();

    }

}
