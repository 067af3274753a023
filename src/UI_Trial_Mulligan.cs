/*
 * Shows a mulligan panel for a trial hand: one card object per deck card ID, each sliding in on a
 * timer, and collects the deck values the player marks for redraw. Init resolves the local player,
 * builds and skins every card, and staggers each card's own Init through LeanTween delayed calls
 * on this object. It then wires wrap-around keyboard or gamepad navigation and animates the panel
 * in. Each card calls back into ToggleRedraw when clicked. Done returns the collected list and
 * starts HideAnim, which either hands the panel to UI_Trial_Manager or destroys it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;

public class UI_Trial_Mulligan : MonoBehaviour
{

    /// <summary>
    /// Deck card IDs given to Init, kept in the same order as cards so index i in both refers to
    /// the same card.
    /// </summary>
    private int[] deckCardList;


    /// <summary>
    /// Deck values currently marked for redraw; created fresh in each Init and returned by Done.
    /// </summary>
    private List<int> redrawList;
    private List<GameObject> cards;


    public GameObject cardRef;
    public RectTransform cardParent;
    public TextMeshProUGUI title;

    [SerializeField]
    private Int_Reference DataBaseId;
    [SerializeField]
    private PlayerList_Reference PlayersInGame;
    [SerializeField]
    private PlayerInfo currentPlayer;
    // Start is called before the first frame update
    void Start()
    {
        
    }


   /// <summary>
   /// Must run before any card is clicked, because it creates redrawList and cards that
   /// ToggleRedraw and the delayed card setup use.
   /// </summary>
   public void Init(int[] DeckCardIDs)
    {
        DataBaseId = System_Scriptable_Data_Library.instance.Get_Int("DataBaseId");
        PlayersInGame = System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame");

        // Picks the player whose id string equals the database id; if several match the last one
        // wins, and if none match currentPlayer keeps its serialized value.
        foreach (PlayerInfo player in PlayersInGame.value)
        {
            if (player.id == DataBaseId.value.ToString())
            {
                currentPlayer = player;
            }
        }
        // This flag picks the order in which cards appear and, through the card's Init, the side
        // of the screen they slide in from.
        bool side = currentPlayer._Dark_DO_NOT_USE;

        EventManager.TriggerEvent("HideHandMulligan");
        redrawList = new List<int>();
        cards = new List<GameObject>();
        deckCardList = DeckCardIDs;

        GetComponent<Text_Resrouces>().Get_String("TrialText", "MULLIGAN_TITLE", title);

        if (ControlBarRemaster.instance != null)
        {
            ControlBarRemaster.instance.DisplayTitle("TRIAL_DRAW");
        }

        // Each card is created invisible (alpha 0); the card's own Init sets alpha back to 1 when
        // its delayed call fires.
        for (int i = 0; i < DeckCardIDs.Length; i++)
        {
            GameObject go = Instantiate(cardRef);
            go.transform.SetParent(cardParent.transform, false);
            go.SetActive(true);

            go.GetComponent<CanvasGroup>().alpha = 0;

            // UI ids above 49 are skinned with the energy frame and energy art, and all others
            // with the spell frame and spell art.
            int uiVal = Hand_To_UI.me.cardNumberToUIID(deckCardList[i]);
            if (uiVal > 49)
            {
                // Under child 0, child 3, the frame image sits at child 1 and the card art at
                // child 0.
                UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.energy), go.transform.GetChild(0).GetChild(3).GetChild(1).GetComponent<Image>());
                UpdateImageAsync(Resource_Master.Get_Energy_File(uiVal), go.transform.GetChild(0).GetChild(3).GetChild(0).GetComponent<Image>());
            }
            else
            {
                UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.spell), go.transform.GetChild(0).GetChild(3).GetChild(1).GetComponent<Image>());
                UpdateImageAsync(Resource_Master.Get_Spell_File(uiVal), go.transform.GetChild(0).GetChild(3).GetChild(0).GetComponent<Image>());
                uiVal.ToString();
            }

            cards.Add(go);


        }

        // Cards start 0.2 s apart, so with 5 cards the last one starts at 0.8 s, before the 1.2 s
        // focus call below.
        float time = 0;
        if (!side)
        {
            for (int i = cards.Count - 1; i >= 0; i--)
            {

                int UIVal = Hand_To_UI.me.cardNumberToUIID(deckCardList[i]);
                // Copies the loop variable so each lambda captures its own index instead of the
                // final value of i.
                int index = i;

                // Attached to this gameObject, so HideAnim's LeanTween.cancel(gameObject) drops
                // any card setups that have not fired yet.
                LeanTween.delayedCall(gameObject, time, () => {

                    cards[index].GetComponent<UI_Trial_Mulligan_Card>().Init(deckCardList[index], UIVal, this, side);

                });
                time += 0.2f;
            }
        }
        else
        {
            for (int i = 0; i < cards.Count; i++)
            {

                int UIVal = Hand_To_UI.me.cardNumberToUIID(deckCardList[i]);
                int index = i;

                LeanTween.delayedCall(gameObject, time, () => {

                    cards[index].GetComponent<UI_Trial_Mulligan_Card>().Init(deckCardList[index], UIVal, this, side);

                });
                time += 0.2f;
            }
        }

        // Focuses the card that was animated first in each order: the last card when side is
        // false, the first card otherwise.
        if (!side)
        {
            LeanTween.delayedCall(gameObject, 1.2f, () => {

                cards[cards.Count - 1].GetComponent<Button>().Select();

            });
        }
        else
        {
            LeanTween.delayedCall(gameObject, 1.2f, () => {

                cards[0].GetComponent<Button>().Select();

            });
        }

        // Explicit navigation wraps around: left from the first card goes to the last, and right
        // from the last goes to the first.
        for (int i = 0; i < cards.Count; i++)
        {
            Navigation n = new Navigation();

            n.mode = Navigation.Mode.Explicit;

            if (i == 0)
            {
                n.selectOnLeft = cards[cards.Count - 1].GetComponent<Button>();
                n.selectOnRight = cards[i + 1].GetComponent<Button>();
            }
            else if (i == cards.Count - 1)
            {
                if (i != 0)
                {
                    n.selectOnLeft = cards[i - 1].GetComponent<Button>();
                }
                else
                {
                    n.selectOnLeft = cards[0].GetComponent<Button>();
                }
                n.selectOnRight = cards[0].GetComponent<Button>();
            }
            else
            {
                n.selectOnLeft = cards[i - 1].GetComponent<Button>();
                n.selectOnRight = cards[i + 1].GetComponent<Button>();
            }

            cards[i].GetComponent<Button>().navigation = n;
        }

        ShowAnim();
    }

    /// <summary>
    /// On a cache hit while trialCaching is on, the sprite is set at once with no fade. Otherwise
    /// the load starts, the image is blackened if it has no sprite yet, and after the await it
    /// tweens from black to white over 0.1 s.
    /// </summary>
    private async void UpdateImageAsync(string sprite, Image img)
    {

        if (Resource_Master.trialCaching)
        {
            if (Resource_Master.imageCache.ContainsKey(sprite))
            {
                img.sprite = Resource_Master.imageCache[sprite];
                return;
            }
        }

        Task<Sprite> someTask = Resource_Master.Get_Graphic(sprite);
        if (img.sprite == null)
        {
            img.color = Color.black;
        }
        img.sprite = await someTask;
        LeanTween.value(img.gameObject, 0, 1, 0.1f).setOnUpdate((float val) => {

            img.color = Color.Lerp(Color.black, Color.white, val);

        }).setEaseOutExpo();
    }
    /// <summary>
    /// Toggles by deck value rather than by card: a value that is present is removed and one that
    /// is absent is added, and the list is logged after each change.
    /// </summary>
    public void ToggleRedraw(int cardVal)
    {
        if (redrawList.Contains(cardVal))
        {
            redrawList.Remove(cardVal);
        }
        else
        {
            redrawList.Add(cardVal);
        }
        Debug.Log(string.Join(",", redrawList.ToArray()));
    }

    /// <summary>
    /// Returns the same list object that the panel filled, not a copy, after starting the hide
    /// animation.
    /// </summary>
    public List<int> Done()
    {
        EventManager.TriggerEvent("ShowHandMulligan");
        HideAnim();
        return redrawList;
    }

    /// <summary>
    /// The panel root is child 0; it fades in over 0.5 s and shrinks from 1.1 to 1 over 2 s, and
    /// any tween already on it is cancelled first.
    /// </summary>
    void ShowAnim()
    {
        LeanTween.cancel(gameObject.transform.GetChild(0).gameObject);

        LeanTween.alphaCanvas(gameObject.transform.GetChild(0).GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();

        gameObject.transform.GetChild(0).GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1f);
        LeanTween.scale(gameObject.transform.GetChild(0).GetComponent<RectTransform>(), Vector3.one, 2f).setEaseOutExpo();
        AudioControlSystem.SFXSwitchBoard("TrialCardElementAppear", "Trial");
    }

    void HideAnim()
    {
        LeanTween.cancel(gameObject.transform.GetChild(0).gameObject);
        // Also cancels the delayed calls queued on this object by Init, so cards that have not yet
        // appeared never run their setup.
        LeanTween.cancel(gameObject);

        // Input is turned off right away, so cards cannot be clicked again during the 0.5 s
        // fade-out.
        gameObject.transform.GetChild(0).GetComponent<CanvasGroup>().interactable = false;
        gameObject.transform.GetChild(0).GetComponent<CanvasGroup>().blocksRaycasts = false;

        LeanTween.scale(gameObject.transform.GetChild(0).GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.5f).setEaseOutExpo();
       

        // When a trial manager exists, it removes the menu after the fade finishes; otherwise the
        // panel destroys itself.
        if (UI_Trial_Manager.me != null)
        {
            LeanTween.alphaCanvas(gameObject.transform.GetChild(0).GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo().setOnComplete(() => {

                UI_Trial_Manager.me.Remove_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mulligan);

            });
        }
        else
        {
            LeanTween.alphaCanvas(gameObject.transform.GetChild(0).GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo().setOnComplete(() => {

                Destroy(gameObject);

            });
        }


        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_IdentityCards_Flip_1", 0);
    }
}
