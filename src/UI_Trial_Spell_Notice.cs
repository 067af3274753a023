/*
 * Shows a short spell notice for the god or devil side, with at most one live popup per side.
 * Show_Popup reloads shared data references. If a popup is already showing on that side, it hides
 * it and retries after 0.1 seconds; otherwise it instantiates the side's prefab, fills the spell
 * art, title, text and caster name, and schedules Hide_Popup after displayTime seconds. Hide_Popup
 * clears the side's slot at once and destroys the popup after its 0.5 second slide-out. Auto-hide
 * timers are bound to child 2 (god) or child 3 (devil) of this object, so a replacement can cancel
 * them.
 */
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_Trial_Spell_Notice : MonoBehaviour
{
    [SerializeField] private GameObject popupGod = null;
    [SerializeField] private GameObject popupDevil = null;
    /// <summary>
    /// Holds the live popup for each side; null means the slot is free. Hide_Popup nulls the slot
    /// before the destroy completes.
    /// </summary>
    private GameObject currentGod;
    private GameObject currentDevil;
    [SerializeField] private PlayerList_Reference PlayersInGame;
    [SerializeField] private Int_Reference DataBaseId;
    /// <summary>
    /// Filled the first time its name is empty, by matching DataBaseId against PlayersInGame. It is
    /// used to highlight the local player's own name.
    /// </summary>
    [SerializeField] private PlayerInfo currentPlayer;

    public Int_Reference Room_GameType;

    // Start is called before the first frame update
    private void Start()
    {

    }

    // Update is called once per frame
    private void Update()
    {

    }

    /// <summary>
    /// When side is true the popup is the god popup. A playerID of -1 means no caster lookup
    /// happens, and the name plate reads "Null".
    /// </summary>
    public void Show_Popup(bool side, Resource_Master.EnergyElement element, int variation, int playerID)
    {
        PlayersInGame = System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame");
        DataBaseId = System_Scriptable_Data_Library.instance.Get_Int("DataBaseId");
        Room_GameType = System_Scriptable_Data_Library.instance.Get_Int("Room_GameType");

        if (side == true)
        {
            if (currentGod != null)
            {
                // Cancels the old auto-hide timer bound to child 2. Without this, that timer could
                // later call Hide_Popup and remove the replacement popup early.
                LeanTween.cancel(gameObject.transform.GetChild(2).gameObject);
                Hide_Popup(side);

                // By the time this retry runs, currentGod is already null, so it goes straight to
                // creating the popup while the old one is still fading out.
                LeanTween.delayedCall(gameObject, 0.1f, () => {
                    Show_Popup(side, element, variation, playerID); });

                return;
            }
        }
        else
        {
            if (currentDevil != null)
            {
                LeanTween.cancel(gameObject.transform.GetChild(3).gameObject);
                Hide_Popup(side);

                LeanTween.delayedCall(gameObject, 0.1f, () => {
                    Show_Popup(side, element, variation, playerID); });

                return;
            }
        }

        GameObject popup = null;

        if (side == true)
        {
            popup = Instantiate(popupGod);
            currentGod = popup;
            
        }
        else
        {
            popup = Instantiate(popupDevil);
            currentDevil = popup;
        }

        // Passing false keeps the prefab's local layout under this object.
        popup.transform.SetParent(gameObject.transform, false);
        popup.gameObject.SetActive(true);

        LeanTween.cancel(popup);
        popup.GetComponent<CanvasGroup>().alpha = 0;

        LeanTween.alphaCanvas(popup.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();

        // The popup starts 30 units toward its own side and 140 down, then eases x to 0 over 1
        // second. Hide_Popup slides it back out toward the same side.
        if(side == true)
            popup.GetComponent<RectTransform>().anchoredPosition = new Vector3(-30, -140);
        else
            popup.GetComponent<RectTransform>().anchoredPosition = new Vector3(30, -140);
            
        LeanTween.moveX(popup.GetComponent<RectTransform>(), 0, 1).setEaseOutExpo();

        // Relies on the prefab hierarchy: child 0/1/0 holds the spell art image, child 2 the
        // title, child 3 the body text, and child 1 the name plate, with its text as child 0.
        UpdateImageAsync(Resource_Master.Get_Spell_File(element, variation), popup.transform.GetChild(0).GetChild(1).GetChild(0).GetComponent<Image>());

        gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "SPELL_TITLE_" + variation, popup.transform.GetChild(2).GetComponent<TextMeshProUGUI>());

        // When Room_GameType is 1, the body text comes from HeroTakeoverTextStrings; the title
        // always comes from HeroTextStrings. Keys are built from the variation, e.g. variation 4
        // gives SPELL_TEXT_4.
        if (Room_GameType.value == 1)
        {
            gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTakeoverTextStrings", "SPELL_TEXT_" + variation, popup.transform.GetChild(3).GetComponent<TextMeshProUGUI>());
        }
        else
        {
            gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "SPELL_TEXT_" + variation, popup.transform.GetChild(3).GetComponent<TextMeshProUGUI>());
        }

        string playerName = "Null";

        if (playerID != -1)
        {
            // Ids are compared as strings. If several entries match, the last one wins.
            foreach (var item in PlayersInGame.value)
            {
                if (item.id == playerID.ToString())
                {
                    playerName = item.name;
                }
            }

            // The local player is looked up only while its name is empty, and only when a caster
            // id was given.
            if(currentPlayer.name == "")
            {
                foreach (var item in PlayersInGame.value)
                {
                    if (item.id == DataBaseId.value.ToString())
                    {
                        currentPlayer = item;
                    }
                }
            }
        }

        popup.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = playerName;

        // When the caster is the local player, the name is shown as black text on a gold #E9C668
        // plate; otherwise it is white text on an 80% opaque black plate.
        if (playerName == currentPlayer.name)
        {
            Color hexColor;
            ColorUtility.TryParseHtmlString("#E9C668", out hexColor);
            popup.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.black;
            popup.transform.GetChild(1).GetComponent<Image>().color = hexColor;
        }
        else
        {
            Color hexColor = Color.black;
            hexColor.a = 0.8f;
            popup.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.white;
            popup.transform.GetChild(1).GetComponent<Image>().color = hexColor;
        }

        if (side == true)
        {
            // Auto-hides after displayTime seconds. The timer is bound to child 2 or child 3 so
            // that a replacement popup can cancel it.
            LeanTween.delayedCall(gameObject.transform.GetChild(2).gameObject, displayTime, () => {
                Hide_Popup(side); });
        }
        else
        {
            LeanTween.delayedCall(gameObject.transform.GetChild(3).gameObject, displayTime, () => {
                Hide_Popup(side); });
        }

        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_Ability3_Popup");
    }

    /// <summary>
    /// Does nothing if the side has no popup. The slot is cleared immediately, so Show_Popup can
    /// create a new popup while the old one animates out.
    /// </summary>
    public void Hide_Popup(bool side)
    {
        GameObject toclose = null;

        if (side == true)
        {
            if (currentGod != null)
            {
                toclose = currentGod;
                currentGod = null;

                // Stops the popup's fade-in and slide tweens so the fade-out is not overridden.
                LeanTween.cancel(toclose);
                LeanTween.alphaCanvas(toclose.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
                LeanTween.moveX(toclose.GetComponent<RectTransform>(), -30, 0.5f).setEaseOutExpo().setOnComplete(() => {
                    Destroy(toclose);
                });
            }
        }
        else
        {
            if (currentDevil != null)
            {
                toclose = currentDevil;
                currentDevil = null;

                LeanTween.cancel(toclose);
                LeanTween.alphaCanvas(toclose.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
                LeanTween.moveX(toclose.GetComponent<RectTransform>(), 30, 0.5f).setEaseOutExpo().setOnComplete(() => {
                    Destroy(toclose);
                });
            }
        }


    }

    private async void UpdateImageAsync(string sprite, Image img)
    {
        // With trialCaching on, a cached sprite is assigned directly, with no load and no color
        // fade.
        if(Resource_Master.trialCaching && Resource_Master.imageCache.ContainsKey(sprite))
        {
            img.sprite = Resource_Master.imageCache[sprite];
            return;
        }
        // Starts the load before possibly blacking out an empty image, then waits for it.
        Task<Sprite> pendingTask = Resource_Master.Get_Graphic(sprite);
        if (img.sprite == null)
        {
            img.color = Color.black;
        }
        img.sprite = await pendingTask;
            
        LeanTween.value(img.gameObject, 0,1, 0.1f).setOnUpdate((float val) =>
        {
            img.color = Color.Lerp(Color.black, Color.white, val);
        }).setEaseOutExpo();
    }

    /// <summary>
    /// Seconds a spell popup stays on screen before it hides itself.
    /// </summary>
    int displayTime = 3;
}
