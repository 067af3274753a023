/*
 * Fills one store tile with one or two items and handles highlighting and opening them. Initalise
 * passes each item to SetupItem with its index into panels, hides the second child when there are
 * two panels but no second item, and attaches selectableShopPanel to the tile or to each of its
 * first two children. SetupItem starts the sprite loads; AsyncLoading polls them once per frame
 * and then assigns the sprites and fades the panel in. OnSelected and OnDeselected take a panel
 * index and tint and zoom that entry. The More Info buttons ask ShopMaster to open the info panel
 * for item1 or item2.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Threading.Tasks;

public class StorePanel : MonoBehaviour
{

    /// <summary>
    /// UI references for one item slot: entry 0 serves the first item and entry 1 the second.
    /// </summary>
    [System.Serializable]
    public struct panelRef
    {
        public GameObject Title;
        public GameObject ButtonText;
        public GameObject CoinObject;
        public GameObject Price;
        public GameObject Money;
        public GameObject Purchased;
        public GameObject Image;
        public GameObject ScaleParent;
        public GameObject Logo1;
        public GameObject Logo2;
        public GameObject PanelParent;
        public GameObject GP_Anim;
    }

    public panelRef[] panels;

    [SerializeField] PlayerSaveObj playerSave;

    StoreItem item1;
    StoreItem item2;
    ShopMaster parent;

    /// <summary>
    /// Set when any item on this tile is already unlocked; nothing here resets it.
    /// </summary>
    bool purchased;

    LTDescr tween;
    /// <summary>
    /// Keeps the GP_Animation loop running; OnDestroy clears it.
    /// </summary>
    bool animRun;
    public void Initalise(StoreItem item, StoreItem item2, ShopMaster p)
    {
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;

        parent = p;
        item1 = item;
        SetupItem(item, 0);
        if (item2 != null)
        {
            this.item2 = item2;
            SetupItem(item2, 1);
        }

        // With two slots and no second item, child index 1 is taken as the second slot's object
        // and hidden.
        if (panels.Length == 2 && item2 == null)
        {
            transform.GetChild(1).gameObject.SetActive(false);
        }

        // The first item's display type decides where selection lives. Half display makes the
        // whole tile one selectable with index 0; otherwise children 0 and 1 are selectable with
        // indices 0 and 1.
        if (item.display == StoreItem.displayType.half)
        {
            this.gameObject.AddComponent<selectableShopPanel>();
            this.gameObject.GetComponent<selectableShopPanel>().Init(this, 0);
        }
        else
        {
            this.gameObject.transform.GetChild(0).gameObject.AddComponent<selectableShopPanel>();
            this.gameObject.transform.GetChild(0).gameObject.GetComponent<selectableShopPanel>().Init(this, 0);

            this.gameObject.transform.GetChild(1).gameObject.AddComponent<selectableShopPanel>();
            this.gameObject.transform.GetChild(1).gameObject.GetComponent<selectableShopPanel>().Init(this, 1);
        }


    }
    public void SetupItem(StoreItem item, int panelIndex)
    {
        Task<Sprite> imageLoad;
        Task<Sprite> icon1Load = null;
        Task<Sprite> icon2load = null;
        panels[panelIndex].Title.GetComponent<TextMeshProUGUI>().text = ShopMaster.storeText[item.description_ID, 1];
        panels[panelIndex].CoinObject.SetActive(false);
        panels[panelIndex].Money.SetActive(false);
        panels[panelIndex].Purchased.SetActive(false);

        // Unowned bound game pass items show a redeem label in the price area and start the pulse
        // animation. Other unowned items show a coin or money price, and physical items show none.
        if (!playerSave.CheckUnlock(item.keyOnUnlock))
        {
            if (playerSave.gpState == PlayerSaveObj.GamePass.bound && item.gamePass)
            {
                panels[panelIndex].Purchased.SetActive(true);
                GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "GP_REDEEM", panels[panelIndex].Purchased.GetComponent<TextMeshProUGUI>());
                Color temp;
                ColorUtility.TryParseHtmlString("#E9C668", out temp);
                panels[panelIndex].Purchased.GetComponent<TextMeshProUGUI>().color = temp;
                StartCoroutine(GP_Animation());
            }
            else 
            {

                switch (item.type)
                {
                    case StoreItem.priceType.coins:
                        panels[panelIndex].CoinObject.SetActive(true);
                        panels[panelIndex].Price.GetComponent<TextMeshProUGUI>().text = string.Format("{0:n0}", item.priceValue);
                        break;
                    case StoreItem.priceType.currency:
                        panels[panelIndex].Money.SetActive(true);
                        panels[panelIndex].Money.GetComponent<TextMeshProUGUI>().text = "$" + item.priceValue;
                        break;
                }
            }
        }
        else
        {
            // Owned items get the unlocked label and their image at 75% alpha.
            panels[panelIndex].Purchased.SetActive(true);
            purchased = true;
            Color temp = Color.white;
            temp.a = 0.75f;
            panels[panelIndex].Image.GetComponent<Image>().color = temp;
            GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "UNLOCKED", panels[panelIndex].Purchased.GetComponent<TextMeshProUGUI>());
        }

        // With none, the logo objects are left as they are and their load tasks stay null.
        switch (item.icons)
        {
            case StoreItem.iconDisplay.one:
                panels[panelIndex].Logo1.SetActive(true);
                icon1Load = Resource_Master.Get_Graphic(item.icon1);
                break;
            case StoreItem.iconDisplay.two:
                panels[panelIndex].Logo1.SetActive(true);
                icon1Load = Resource_Master.Get_Graphic(item.icon1);
                panels[panelIndex].Logo2.SetActive(true);
                icon2load = Resource_Master.Get_Graphic(item.icon2);
                break;
        }

        // The key image, and any icons, load concurrently while AsyncLoading polls them.
        imageLoad = Resource_Master.Get_Graphic(item.imageName);

        GetComponent<Text_Resrouces>().Get_String("HardCodedMenu", "MORE_INFO", panels[panelIndex].ButtonText.GetComponent<TextMeshProUGUI>());
        // Slot 0 opens item1 and any other index opens item2, matching the fields set in
        // Initalise.
        if (panelIndex == 0)
        {
            panels[panelIndex].ButtonText.transform.parent.GetComponent<Button>().onClick.AddListener(OpenItem1);
        }
        else
        {
            panels[panelIndex].ButtonText.transform.parent.GetComponent<Button>().onClick.AddListener(OpenItem2);
        }
        // The slot stays invisible until AsyncLoading has every sprite it needs.
        panels[panelIndex].PanelParent.GetComponent<CanvasGroup>().alpha = 0;
        StartCoroutine(AsyncLoading(item, panelIndex, imageLoad, icon1Load, icon2load));
    }

    /// <summary>
    /// Checks once per frame until the key image and the icons the item uses are complete; with two
    /// icons, all three tasks must finish. Reading Result afterwards does not block, because every
    /// task read has already completed.
    /// </summary>
    IEnumerator AsyncLoading(StoreItem item, int panelIndex, Task<Sprite> imageLoad, Task<Sprite> icon1Load, Task<Sprite> icon2load)
    {
        bool loaded = false;

        while (!loaded) 
        {
            if (item.icons == StoreItem.iconDisplay.none)
            {
                loaded |= imageLoad.IsCompleted;
            } else if (item.icons == StoreItem.iconDisplay.one)
            {
                loaded |= imageLoad.IsCompleted && icon1Load.IsCompleted;
            } else if (item.icons == StoreItem.iconDisplay.two)
            {
                loaded |= imageLoad.IsCompleted && icon1Load.IsCompleted && icon2load.IsCompleted;
            }
            yield return null;
        }

        panels[panelIndex].Image.GetComponent<Image>().sprite = imageLoad.Result;
        switch (item.icons)
        {
            case StoreItem.iconDisplay.one:
                panels[panelIndex].Logo1.SetActive(true);
                panels[panelIndex].Logo1.GetComponent<Image>().sprite = icon1Load.Result;
                break;
            case StoreItem.iconDisplay.two:
                panels[panelIndex].Logo1.SetActive(true);
                panels[panelIndex].Logo1.GetComponent<Image>().sprite = icon1Load.Result;
                panels[panelIndex].Logo2.SetActive(true);
                panels[panelIndex].Logo2.GetComponent<Image>().sprite = icon2load.Result;
                break;
        }
        // The slot fades in over 0.4 s once its sprites are set.
        LeanTween.alphaCanvas(panels[panelIndex].PanelParent.GetComponent<CanvasGroup>(), 1, 0.4f).setEaseOutExpo();
    }

    /// <summary>
    /// Highlights a slot: the button gets the accent color with black text, and the slot's image
    /// zooms in.
    /// </summary>
    public void OnSelected(int index)
    {
        Color temp;
        ColorUtility.TryParseHtmlString("#E9C668", out temp);
        panels[index].ButtonText.transform.parent.GetComponent<Image>().color = temp;
        panels[index].ButtonText.GetComponent<TextMeshProUGUI>().color = Color.black;
        Zoom(index);
    }

    /// <summary>
    /// Restores the black button with white text and zooms the slot back to normal size.
    /// </summary>
    public void OnDeselected(int index)
    {
        panels[index].ButtonText.transform.parent.GetComponent<Image>().color = Color.black;
        panels[index].ButtonText.GetComponent<TextMeshProUGUI>().color = Color.white;
        ZoomOut(index);
    }

    void Zoom (int index)
    {
        LeanTween.scale(panels[index].ScaleParent, new Vector3(1.1f, 1.1f, 1f), 0.5f).setEaseOutExpo();
    }

    /// <summary>
    /// Any zoom still running is cancelled first so it does not fight the scale back to 1.
    /// </summary>
    void ZoomOut (int index)
    {
        panels[index].ScaleParent.LeanCancel();
        LeanTween.scale(panels[index].ScaleParent, new Vector3(1f, 1f, 1f), 0.5f).setEaseOutExpo();
    }

    /// <summary>
    /// Press feedback: the whole tile shrinks to 0.98 in 0.05 s, and ButtonReturn then cancels
    /// tweens and scales it back to 1.
    /// </summary>
    void ButtonHit()
    {
        LeanTween.scale(this.gameObject, new Vector3(0.98f, 0.98f, 0.98f), 0.05f).setEaseOutExpo().setOnComplete(ButtonReturn);
    }

    void ButtonReturn()
    {
        LeanTween.cancel(this.gameObject);
        LeanTween.scale(this.gameObject, new Vector3(1, 1, 1), 0.05f).setEaseOutExpo();
    }

    public void OpenItem1()
    {
        ButtonHit();
        parent.OpenInfoPanel(item1);
    }

    public void OpenItem2()
    {
        ButtonHit();
        parent.OpenInfoPanel(item2);
    }

    void OnDestroy()
    {
        animRun = false;
    }

    /// <summary>
    /// Turns on every slot's GP_Anim. Then, every 2 seconds, it clones each one as a child, and
    /// each clone grows to 1.2 and fades out over 1.5 s before being destroyed. Each clone needs a
    /// CanvasGroup for the fade.
    /// </summary>
    IEnumerator GP_Animation()
    {
        animRun = true;

        for (int i = 0; i < panels.Length; i++) 
        {
            panels[i].GP_Anim.SetActive(true);
        }

        while (animRun) 
        {
            for (int i = 0; i < panels.Length; i++)
            {
                GameObject f = Instantiate(panels[i].GP_Anim);
                f.transform.SetParent(panels[i].GP_Anim.transform, false);
                LeanTween.scale(f, new Vector3(1.2f, 1.2f, 1), 1.5f).setEaseOutExpo().setDestroyOnComplete(f);
                LeanTween.alphaCanvas(f.GetComponent<CanvasGroup>(), 0, 1.5f).setEaseOutExpo();
            }
            yield return new WaitForSeconds(2);
        }
    }
}
