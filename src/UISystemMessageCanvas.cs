/*
 * Shows a purchase confirmation popup for a store item, themed light or dark from the player save.
 * OnEnable registers the instance in the static field and colours the box, price texts, loading
 * icon and account logo. PurchaseInitalise then fills the labels, picks a price or redeem display
 * and wires both buttons. Cancel fades the popup and destroys it. Purchase shows a loading
 * overlay, either raises an in-app purchase event or sends a purchase request, and closes the
 * parent store panel.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UISystemMessageCanvas : MonoBehaviour
{
    public Color primaryDark;
    public Color secondaryDark;
    public Color tertiaryDark;
    public Color primaryLight;
    public Color secondaryLight;
    public Color tertiaryLight;

    public Image accountLogo;
    public GameObject loadingIcon;
    public Image CrownMageLogo;
    public TextMeshProUGUI noticeText;
    public TextMeshProUGUI tertiaryText;
    public GameObject button1;
    public GameObject button2;
    public Image backgroundImage;
    public Image boxBackground;
    public GameObject priceContainer;

    [SerializeField] PlayerSaveObj playerSave;

    /// <summary>
    /// Holds whichever instance was enabled most recently, since OnEnable overwrites it each time.
    /// </summary>
    public static UISystemMessageCanvas me;
    public StoreItem currentItem;

    void OnEnable()
    {
        me = this;
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;

        // Only the skin flag picks the palette; the primary colour's alpha is forced to 1 on the
        // field itself, so the box is opaque whatever alpha was set in the Inspector.
        if (playerSave.lightSkin == false)
        {
            primaryDark.a = 1f;

            //Set background color, set text color current theme
            boxBackground.color = primaryDark;
            tertiaryText.color = tertiaryDark;
            // Price container layout: child 0 wraps the coin amount text one level down, while
            // child 1 is a text component directly.
            priceContainer.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().color = secondaryDark;
            priceContainer.transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = secondaryDark;

            //set loading icon color                       
            loadingIcon.transform.GetChild(0).GetComponent<Image>().color = secondaryDark;
            loadingIcon.transform.GetChild(1).GetComponent<Image>().color = secondaryDark;

            //set account logo
            accountLogo.color = secondaryDark;
        }
        else if (playerSave.lightSkin == true)
        {
            primaryLight.a = 1f;

            //Set background color and text color light theme
            boxBackground.color = primaryLight;
            tertiaryText.color = tertiaryLight;
            priceContainer.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().color = secondaryLight;
            priceContainer.transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = secondaryLight;

            //set loading icon color            
            loadingIcon.transform.GetChild(0).GetComponent<Image>().color = secondaryLight;
            loadingIcon.transform.GetChild(1).GetComponent<Image>().color = secondaryLight;

            //set account logo
            accountLogo.color = secondaryLight;
        }
    }

    /// <summary>
    /// Each call adds another pair of click listeners to the buttons, so it is meant to run once
    /// per popup instance.
    /// </summary>
    public void PurchaseInitalise(StoreItem item)
    {
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        currentItem = item;

        //Populate text options
        gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "POPUP_CANCEL", button1.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);
        gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "POPUP_PURCHASE", button2.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);
        gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "PURCHASE_NOTICE", noticeText, false);

        // A game-pass item with a bound pass shows a redeem label in the child 1 slot instead of a
        // price and relabels the purchase button and notice.
        if (item.gamePass == true && playerSave.gpState == PlayerSaveObj.GamePass.bound)
        {
            priceContainer.transform.GetChild(1).gameObject.SetActive(true);
            gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "GP_REDEEM", priceContainer.transform.GetChild(1).GetComponent<TextMeshProUGUI>(), false);
            gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "REDEEM", button2.transform.GetChild(0).GetComponent<TextMeshProUGUI>(), false);
            gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "UNLOCK_NOTICE", noticeText, false);
        }
        else
        {
            // Price types other than coins and currency show no price slot.
            switch (item.type)
            {
                case StoreItem.priceType.coins:
                    priceContainer.transform.GetChild(0).gameObject.SetActive(true);
                    // The n0 format groups thousands with no decimals, so 12500 becomes "12,500"
                    // under an English culture.
                    priceContainer.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = string.Format("{0:n0}", item.priceValue);
                    break;
                case StoreItem.priceType.currency:
                    priceContainer.transform.GetChild(1).gameObject.SetActive(true);
                    priceContainer.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = item.priceValue.ToString();
                    break;
            }
        }

        // Row 1, columns 1 and 2 of the store text table wrap the item's description row, with
        // underscores turned into spaces only in those two wrapper strings.
        tertiaryText.text = ShopMaster.storeText[1, 1].Replace("_", " ") + ShopMaster.storeText[item.description_ID, 1] + ShopMaster.storeText[1, 2].Replace("_", " ");

        //Add button listners
        button1.GetComponent<Button>().onClick.AddListener(CloseCurrentPanel);
        button2.GetComponent<Button>().onClick.AddListener(PurchaseItem);
    }

    /// <summary>
    /// Buttons are disabled so a second click during the 0.4 second fade cannot fire again before
    /// the object is destroyed.
    /// </summary>
    void ClosePanelParent()
    {
        CloseCurrentPanel();
        button1.GetComponent<Button>().interactable = false;
        button2.GetComponent<Button>().interactable = false;
        gameObject.transform.parent.GetComponent<StoreInfoPanel>().Close();
    }

    void CloseCurrentPanel()
    {
        // Cancelling running tweens first stops an earlier tween from fighting the fade and
        // scale-up.
        LeanTween.cancel(gameObject);
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0, 0.4f).setEaseOutExpo();
        LeanTween.scale(gameObject.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.4f).setEaseOutExpo().setOnComplete(() =>
        {
            Destroy(gameObject);
        });
    }

    /// <summary>
    /// Both purchase paths end by closing the parent store panel.
    /// </summary>
    void PurchaseItem()
    {
        //Show loading bar
        LoadingCanvasComponent loadingCanvas = Instantiate(Resource_Master.Get_Core_Object("LoadingCanvas").GetComponent<LoadingCanvasComponent>());
        loadingCanvas.Start_Loading(LoadingCanvasComponent.state.overlayBar);
        // The overlay stays up until the "purchaseLoadClose" event is raised.
        EventManager.StartListening("purchaseLoadClose", () =>
        {
            // Unity's null check also catches an overlay that has already been destroyed.
            if (loadingCanvas != null)
                loadingCanvas.Finish_Loading();
        });

        // Real-currency items go through the "purchaseIAP" event; every other type sends the
        // description ID as a string request.
        if (currentItem.type == StoreItem.priceType.currency)
        {
            EventManager.TriggerEvent("purchaseIAP");
            ClosePanelParent();
            return;
        }
        else
            playerSave.Send_Purchase_Request(currentItem.description_ID.ToString());

        ClosePanelParent();
    }
}
