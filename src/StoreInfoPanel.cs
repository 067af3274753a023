/*
 * Shows a detail panel for one store item and routes its main button to the purchase flow that
 * fits the item. Init can run again on the same instance: it clears old state, fades and scales
 * the panel in, loads artwork through Resource_Master, and fills localized labels through
 * Text_Resrouces. It then picks button2's handler from ownership, price type and game pass state.
 * Purchase handlers store the item in a shared reference, open a purchase popup and wait for the
 * "purchaseComplete" event. PurchaseComplete refreshes the parent ShopMaster and closes the panel.
 */
using UnityEngine.UI;
using TMPro;
using System.Globalization;
using System.Threading.Tasks;
using UnityEngine;

public class StoreInfoPanel : MonoBehaviour
{
    public GameObject heroArtworkScale;
    public GameObject heroArtwork;
    public GameObject keyArtworkParent;
    public GameObject keyArtwork;
    public GameObject logo1;
    public GameObject logo2;

    public TextMeshProUGUI infoTitle;
    public TextMeshProUGUI supplimentText;
    public TextMeshProUGUI itemTitle;
    public TextMeshProUGUI itemDescription;
    public GameObject descriptionPos;

    public GameObject CoinObject;
    public TextMeshProUGUI price;
    public GameObject Money;
    public GameObject Purchased;
    public TextMeshProUGUI errorText;
    public GameObject button1;
    public GameObject button2;

    public GameObject game_pass_tooltip;

    /// <summary>
    /// Shared store-item reference looked up under "PurchasedItem". Every purchase handler writes
    /// the current item into its data.RuntimeValue before opening the popup.
    /// </summary>
    StoreItem_Reference itemCurrentlyBeingPurchased;
    [SerializeField] PlayerSaveObj playerSave;
    StoreItem item;
    ShopMaster parent;

    /// <summary>
    /// Set by Init from CheckUnlock. The game pass block reads it so that the button handler of an
    /// owned item is not replaced.
    /// </summary>
    bool hasBeenPurchased;

    int currentLocale;

    /// <summary>
    /// Popup created by PurchaseCoins or RedeemFree. Disable and the next Init destroy it, so a
    /// reused panel does not keep a stale popup.
    /// </summary>
    GameObject purchasePanel;

    /// <summary>
    /// Any order of calls works, since every listener, visibility flag and label this method
    /// touches is reset before it is set again. The item must have a valid description_ID row in
    /// ShopMaster.storeText.
    /// </summary>
    public void Init(StoreItem item, ShopMaster parent)
    {
        itemCurrentlyBeingPurchased = System_Scriptable_Data_Library.instance.Get_StoreItem("PurchasedItem");

        if (purchasePanel != null)
        {
            Destroy(purchasePanel);
        }

        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        currentLocale = playerSave.GetLocale();

        this.item = item;
        this.parent = parent;

        // Alpha is forced to 0 first so the fade always starts from invisible, even when the panel
        // is reopened partway through a Close fade.
        gameObject.GetComponent<CanvasGroup>().alpha = 0;

        //Animation
        heroArtworkScale.LeanCancel();
        // The running hero scale tween is cancelled first so the slow 5-second settle from 1.1
        // back to 1 restarts cleanly on each open.
        heroArtworkScale.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1.1f);
        // OnOpen runs when the fade-in ends and enables both buttons, which Close had disabled.
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo().setOnComplete(OnOpen);
        gameObject.GetComponent<RectTransform>().localScale = new Vector3(1.05f, 1.05f, 1.05f);
        LeanTween.scale(this.gameObject, new Vector3(1, 1, 1), 0.2f).setEaseOutExpo();
        LeanTween.scale(heroArtworkScale, new Vector3(1f, 1f, 1f), 5f).setEaseOutExpo();

        // With none, both logos are hidden. Otherwise each graphic request starts now, and
        // UpdateImageAsync sets the sprite when it arrives.
        switch (item.icons)
        {
            case StoreItem.iconDisplay.none:
                logo1.SetActive(false);
                logo2.SetActive(false);
                break;
            case StoreItem.iconDisplay.one:
                logo1.SetActive(true);
                logo2.SetActive(false);
                UpdateImageAsync(Resource_Master.Get_Graphic(item.icon1), logo1.GetComponent<Image>());
                break;
            case StoreItem.iconDisplay.two:
                logo1.SetActive(true);
                logo2.SetActive(true);
                UpdateImageAsync(Resource_Master.Get_Graphic(item.icon1), logo1.GetComponent<Image>());
                UpdateImageAsync(Resource_Master.Get_Graphic(item.icon2), logo2.GetComponent<Image>());
                break;
        }

        // The header title is localized by item type; a type not listed here keeps whatever text
        // the label already had.
        switch (item.itemType)
        {
            case StoreItem.ItemType.coin:
                gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "COIN_STORE", infoTitle);
                break;
            case StoreItem.ItemType.hero:
                gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "HERO_PACK", infoTitle);
                break;
            case StoreItem.ItemType.icon:
                gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "ICON_PACK", infoTitle);
                break;
            case StoreItem.ItemType.pawprint:
                gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "PAWPRINT_PRESS", infoTitle);
                break;
            case StoreItem.ItemType.skin:
                gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "HERO_SKIN", infoTitle);
                break;
            case StoreItem.ItemType.trial:
                gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "TRIAL_SKIN", infoTitle);
                break;
        }
        gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "UNLOCKED", Purchased.GetComponent<TextMeshProUGUI>());
        gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "RETURN", button1.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "PURCHASE", button2.transform.GetChild(0).GetComponent<TextMeshProUGUI>());


        string imageName = item.imageName;
        // Half display: the key artwork fills a 400x400 parent, and the hero background is a fixed
        // image chosen by the player's lightSkin setting.
        if (item.display == StoreItem.displayType.half)
        {
            keyArtworkParent.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 400);
            keyArtwork.GetComponent<RectTransform>().SetLeft(0);
            keyArtwork.GetComponent<RectTransform>().SetRight(0);

            // The light skin uses imageName as it is; the dark skin uses the variant whose middle
            // number is one higher.
            if (playerSave.lightSkin)
            {
                UpdateImageAsync(Resource_Master.Get_Graphic(item.imageName), keyArtwork.GetComponent<Image>());
                imageName = "Store_Icon_EX0_L";
                UpdateImageAsync(Resource_Master.Get_Graphic(imageName), heroArtwork.GetComponent<Image>());

            }
            else
            {
                // Expects imageName shaped as three underscore-separated parts with an integer
                // middle, e.g. "A_3_B" becomes "A_4_B"; any other shape throws here.
                string[] data = imageName.Split('_');
                int num = int.Parse(data[1], new CultureInfo("en-US", false));
                num++;
                imageName = data[0] + '_' + num + '_' + data[2];
                UpdateImageAsync(Resource_Master.Get_Graphic(imageName), keyArtwork.GetComponent<Image>());
                imageName = "Store_Icon_EX0_D";
                UpdateImageAsync(Resource_Master.Get_Graphic(imageName), heroArtwork.GetComponent<Image>());
            }
        }
        else
        {
            // Full display: the description is moved, and the key artwork is stretched past its
            // 400x550 parent's edges (-20 left, -170 right).
            descriptionPos.GetComponent<RectTransform>().anchoredPosition = new Vector2(460, -422);
            keyArtworkParent.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 550);
            keyArtwork.GetComponent<RectTransform>().SetLeft(-20);
            keyArtwork.GetComponent<RectTransform>().SetRight(-170);
            keyArtworkParent.SetActive(true);
            // One Task serves both images, so the graphic is requested once; a Task can be awaited
            // more than once.
            Task<Sprite> i = Resource_Master.Get_Graphic(item.imageName);
            UpdateImageAsync(i, heroArtwork.GetComponent<Image>());
            UpdateImageAsync(i, keyArtwork.GetComponent<Image>());
        }

        // The price, ownership and error widgets are cleared before the ownership branch turns on
        // only the ones that apply.
        CoinObject.SetActive(false);
        Money.SetActive(false);
        Purchased.SetActive(false);
        button2.SetActive(true);
        errorText.text = "";

        // Old listeners are removed so that a repeated Init does not stack handlers from an
        // earlier item on the same buttons.
        button2.GetComponent<Button>().onClick.RemoveAllListeners();
        button1.GetComponent<Button>().onClick.RemoveAllListeners();
        button2.GetComponent<Button>().interactable = true;

        if (!playerSave.CheckUnlock(item.keyOnUnlock))
        {
            gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "RETURN", button1.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
            hasBeenPurchased = false;
            switch (item.type)
            {
                case StoreItem.priceType.coins:
                    CoinObject.SetActive(true);
                    // The n0 format adds group separators and no decimals. For example, 12500
                    // shows as "12,500" under a culture that uses commas.
                    price.GetComponent<TextMeshProUGUI>().text = string.Format("{0:n0}", item.priceValue);
                    gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "PURCHASE", button2.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                    // Coins are checked only when the panel opens. If they are short, the button
                    // shows a notice notification, whose callback does nothing, instead of opening
                    // the popup.
                    if (playerSave.GetCoins() >= item.priceValue)
                    {
                        button2.GetComponent<Button>().onClick.AddListener(PurchaseCoins);
                    }
                    else
                    {
                        errorText.gameObject.SetActive(true);
                        gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "ERROR_COIN", errorText);
                        button2.GetComponent<Button>().onClick.AddListener(() => 
                        {
                            NotificationMaster.instance.NewNotification(new NotificationMaster.notification(52, NotificationMaster.NotificationType.notice, -1,() => 
                            {
                                return;
                            }));

                        });
                    }
                    break;
                case StoreItem.priceType.currency:
                    Money.SetActive(true);
                    // The price is plain concatenation. For example, a priceValue of 5 shows as
                    // "$5".
                    Money.GetComponent<TextMeshProUGUI>().text = "$" + item.priceValue;
                    gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "PURCHASE", button2.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                    button2.GetComponent<Button>().onClick.AddListener(PurchaseIAP);
                    break;
                // Physical items get a different button label, and clicking opens the external
                // store page through GoToStore.
                case StoreItem.priceType.physical:
                    GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "PAWPRINT_BUTTON", button2.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                    button2.GetComponent<Button>().onClick.AddListener(GoToStore);
                    break;
            }
        }
        else
        {
            // Owned item: the purchase button is hidden and the unlocked label and owned message
            // are shown, so only Return stays available.
            Purchased.SetActive(true);
            button2.SetActive(false);
            errorText.gameObject.SetActive(true);
            gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "ERROR_OWNED", errorText);
            hasBeenPurchased = true;
        }

        // Columns 1, 2 and 3 of the item's storeText row hold the title, description and
        // supplement. Underscores in the description become line breaks, so "A_B" shows as two
        // lines.
        itemTitle.text = ShopMaster.storeText[item.description_ID, 1];
        string description = ShopMaster.storeText[item.description_ID, 2];
        description = description.Replace("_", "\n");
        itemDescription.text = description;
        supplimentText.text = ShopMaster.storeText[item.description_ID, 3];

        // The game pass tag appears only for game pass items when the save state is bound or
        // notSet; in every other case the tooltip is hidden.
        if ((item.gamePass && playerSave.gpState == PlayerSaveObj.GamePass.bound) || (item.gamePass && playerSave.gpState == PlayerSaveObj.GamePass.notSet))
        {
            GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "STORE_INFO_GP_TAG", game_pass_tooltip.GetComponent<TextMeshProUGUI>());
            game_pass_tooltip.SetActive(true);

            // notSet and unowned: clicking first shows the bind info panel. Its callback,
            // PurchaseCheck, then continues with the normal price-type flow.
            if (!hasBeenPurchased && playerSave.gpState == PlayerSaveObj.GamePass.notSet)
            {
                button2.GetComponent<Button>().onClick.RemoveAllListeners();
                button2.GetComponent<Button>().onClick.AddListener(ShowBindInfo);
            }
            else if (!hasBeenPurchased && playerSave.gpState == PlayerSaveObj.GamePass.bound)
            {
                button2.GetComponent<Button>().onClick.RemoveAllListeners();
                button2.GetComponent<Button>().onClick.AddListener(RedeemFree);
                gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "REDEEM", button2.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                CoinObject.SetActive(false);
                Money.SetActive(true);
                gameObject.GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "GP_ITEM", Money.GetComponent<TextMeshProUGUI>());
            }


        }
        else
        {
            game_pass_tooltip.SetActive(false);
        }

        // Close is added last. It is the only listener button1 gets, because button1's listeners
        // were cleared earlier.
        button1.GetComponent<Button>().onClick.AddListener(Close);
    }

    /// <summary>
    /// Both buttons are disabled at once to block clicks during the 0.4 s fade. Tweens are
    /// cancelled and alpha reset to 1 so the fade-out starts from full; Disable runs when the fade
    /// ends.
    /// </summary>
    public void Close()
    {
        button1.GetComponent<Button>().interactable = false;
        button2.GetComponent<Button>().interactable = false;
        LeanTween.cancel(this.gameObject);
        gameObject.GetComponent<CanvasGroup>().alpha = 1;
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0, 0.4f).setEaseOutExpo().setOnComplete(Disable);
        LeanTween.scale(this.gameObject, new Vector3(1.05f, 1.05f, 1.05f), 0.4f).setEaseOutExpo();
    }

    /// <summary>
    /// The popup prefab loads asynchronously. It is parented with worldPositionStays false so that
    /// it takes the panel's local layout, and this panel then waits for "purchaseComplete".
    /// </summary>
    public async void PurchaseCoins()
    {
        itemCurrentlyBeingPurchased.data.RuntimeValue = item;
        purchasePanel = Instantiate(await Resource_Master.Get_GameObject("SystemPurchasePopup"));
        purchasePanel.transform.SetParent(this.transform, false);
        purchasePanel.GetComponent<UISystemMessageCanvas>().PurchaseInitalise(item);
        EventManager.StartListening("purchaseComplete", PurchaseComplete);
    }

    /// <summary>
    /// Same popup flow as PurchaseCoins, used for real-currency items; the popup instance is held
    /// in the local m.
    /// </summary>
    public async void PurchaseIAP()
    {
        itemCurrentlyBeingPurchased.data.RuntimeValue = item;
        GameObject m = Instantiate(await Resource_Master.Get_GameObject("SystemPurchasePopup"));
        m.transform.SetParent(this.transform, false);
        m.GetComponent<UISystemMessageCanvas>().PurchaseInitalise(item);
        EventManager.StartListening("purchaseComplete", PurchaseComplete);
    }

    /// <summary>
    /// Used for unowned game pass items when the save state is bound; it follows the same popup and
    /// event path as PurchaseCoins.
    /// </summary>
    public async void RedeemFree()
    {
        itemCurrentlyBeingPurchased.data.RuntimeValue = item;
        purchasePanel = Instantiate(await Resource_Master.Get_GameObject("SystemPurchasePopup"));
        purchasePanel.transform.SetParent(this.transform, false);
        purchasePanel.GetComponent<UISystemMessageCanvas>().PurchaseInitalise(item);
        EventManager.StartListening("purchaseComplete", PurchaseComplete);
    }

    /// <summary>
    /// Opens the external store page in the system browser; used for physical items.
    /// </summary>
    public void GoToStore()
    {
        Application.OpenURL("https://store.shop.example");
    }

    /// <summary>
    /// Unsubscribes first so that a later "purchaseComplete" does not call back into this panel.
    /// The parent menu is refreshed to show the new ownership before the panel fades out.
    /// </summary>
    public void PurchaseComplete()
    {
        EventManager.TriggerEvent("FinishLoading");
        EventManager.StopListening("purchaseComplete", PurchaseComplete);
        parent.RefreshMenu();
        Close();
    }

    /// <summary>
    /// Opens the info panel in GamePassPurchase mode and passes PurchaseCheck as the action to run
    /// afterwards.
    /// </summary>
    public async void ShowBindInfo()
    {
        GameObject m = Instantiate(await Resource_Master.Get_GameObject("UI_Info_Panel"));
        m.GetComponent<UI_Info_Panel>().Init(UI_Info_Panel.menu.GamePassPurchase, PurchaseCheck);
    }

    /// <summary>
    /// Uses the same price-type mapping as Init, so the flow after binding matches what the button
    /// would have done.
    /// </summary>
    public void PurchaseCheck()
    {
        switch (item.type)
        {
            case StoreItem.priceType.coins:
                PurchaseCoins();
                break;
            case StoreItem.priceType.currency:
                PurchaseIAP();
                break;
            case StoreItem.priceType.physical:
                GoToStore();
                break;
        }
    }

    /// <summary>
    /// Runs at the end of the Init fade-in.
    /// </summary>
    public void OnOpen()
    {
        button1.GetComponent<Button>().interactable = true;
        button2.GetComponent<Button>().interactable = true;
    }

    /// <summary>
    /// Runs at the end of the Close fade. Any open popup is destroyed before the panel is
    /// deactivated.
    /// </summary>
    public void Disable()
    {
        if (purchasePanel != null)
        {
            Destroy(purchasePanel);
        }
        gameObject.SetActive(false);
    }


    /// <summary>
    /// Tints the image black while its first sprite loads, then fades from black to white over 0.1
    /// s once the sprite is set. An image that already has a sprite keeps its current color until
    /// the new sprite arrives.
    /// </summary>
    async void UpdateImageAsync(Task<Sprite> task, Image img)
    {
        if (img.sprite == null)
        {
            img.color = Color.black;
        }
        img.sprite = await task;

        LeanTween.value(img.gameObject, 0, 1, 0.1f).setOnUpdate((float val) => 
        {
            img.color = Color.Lerp(Color.black, Color.white, val);
        }).setEaseOutExpo();
  
    }
}
