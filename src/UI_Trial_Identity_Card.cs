/*
 * Drives one identity card on a trial selection screen. Start fetches shared values from the data
 * library and hooks the Button's click. The hover and selection handlers track mouse and selection
 * state and call Show_Anim or Hide_Anim, which work on child objects by index: children 0 and 1
 * fade, and children 1 and 2 scale. Child 2 holds the card border image and a flash overlay, and
 * child 3 holds a name label. OnClick raises "playerSelectedCard" and locks the card. FlipCard
 * then reveals it once, with one outcome for the local player's card and another for the others.
 * isActive gates every hover animation, and a flip clears it.
 */
using System.Globalization;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_Trial_Identity_Card : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    bool isMoused;
    public bool isSelected;
    bool isActive;
    /// <summary>
    /// Replaced in Start by the library value, so any value set in the Inspector is discarded.
    /// </summary>
    [SerializeField] Int_Reference DataBaseId;
    [SerializeField] PlayerList_Reference PlayersInGame;
    [SerializeField] PlayerInfo currentPlayer;

    bool isHighlight;

    public bool isGod;
    public int position;
    public Int_Reference myID;

    bool wasClicked;

    bool hasFlipped;

    private void Start()
    {
        DataBaseId = System_Scriptable_Data_Library.instance.Get_Int("DataBaseId");
        // Fetched with the same "DataBaseId" key as DataBaseId, so FlipCard's two identity checks
        // test the same id.
        myID = System_Scriptable_Data_Library.instance.Get_Int("DataBaseId");
        PlayersInGame = System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame");

        gameObject.GetComponent<Button>().onClick.AddListener(OnClick);
        isActive = true;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHighlight = true;
        isMoused = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isMoused = false;
        // Leaving with the mouse keeps the highlight only while the card is still selected.
        isHighlight = isSelected;
    }

    public void OnSelect(BaseEventData eventData)
    {
        // The hover sound plays only if the card is not already highlighted. When selection
        // follows a pointer enter, which already set isHighlight, the sound does not play a second
        // time.
        if (isActive && !isHighlight)
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_IdentityCards_Hover", 0, -1, FMOD.Studio.STOP_MODE.IMMEDIATE);
        }

        isSelected = true;
        if (isActive)
        {
            Show_Anim();
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        isSelected = false;
        if (isActive)
        {
            Hide_Anim();
        }
        isHighlight = false;
    }

    public void Show_Anim()
    {
        // Cancelling the tweens on all three children also cancels Hide_Anim's pending
        // deactivation calls, which are attached to children 0 and 1. Without this, a quick
        // re-select could be hidden 0.2 s later.
        LeanTween.cancel(transform.GetChild(0).gameObject);
        LeanTween.cancel(transform.GetChild(1).gameObject);
        LeanTween.cancel(transform.GetChild(2).gameObject);

        LeanTween.scale(transform.GetChild(1).GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), .5f).setEaseOutExpo();
        LeanTween.scale(transform.GetChild(2).GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), .5f).setEaseOutExpo();
        transform.GetChild(0).gameObject.SetActive(true);
        // Alpha is reset to 0 on every call, so the panels always fade in from invisible.
        transform.GetChild(0).GetComponent<CanvasGroup>().alpha = 0f;
        transform.GetChild(1).gameObject.SetActive(true);
        transform.GetChild(1).GetComponent<CanvasGroup>().alpha = 0f;

        LeanTween.alphaCanvas(transform.GetChild(0).GetComponent<CanvasGroup>(), 1, .5f).setEaseOutExpo();
        LeanTween.alphaCanvas(transform.GetChild(1).GetComponent<CanvasGroup>(), 1, .5f).setEaseOutExpo();
    }
    public void Hide_Anim()
    {
        LeanTween.cancel(transform.GetChild(0).gameObject);
        LeanTween.cancel(transform.GetChild(1).gameObject);
        LeanTween.cancel(transform.GetChild(2).gameObject);

        LeanTween.scale(transform.GetChild(1).GetComponent<RectTransform>(), new Vector3(1f, 1f, 1f), .5f).setEaseOutExpo();
        LeanTween.scale(transform.GetChild(2).GetComponent<RectTransform>(), new Vector3(1f, 1f, 1f), .5f).setEaseOutExpo();

        LeanTween.alphaCanvas(transform.GetChild(0).GetComponent<CanvasGroup>(), 0, .2f).setEaseOutExpo();
        // Deactivation waits for the 0.2 s fade-out. It is tied to the child object so that
        // Show_Anim's cancel can stop it.
        LeanTween.delayedCall(transform.GetChild(0).gameObject, .2f, () =>
        {
            transform.GetChild(0).gameObject.SetActive(false);
        });

        LeanTween.alphaCanvas(transform.GetChild(1).GetComponent<CanvasGroup>(), 0, .2f).setEaseOutExpo();
        LeanTween.delayedCall(transform.GetChild(1).gameObject, .2f, () =>
        {
            transform.GetChild(1).gameObject.SetActive(false);
        });

        Debug.Log("Deselect");
    }

    /// <summary>
    /// Only sets the gating flag and does not activate or deactivate the GameObject.
    /// </summary>
    public void SetActive(bool value)
    {
        isActive = value;
    }

    public bool GetActive()
    {
        return isActive;
    }

    public void OnClick()
    {
        if (isActive)
        {
            EventManager.TriggerEvent("playerSelectedCard");

            // Locks the card after the first valid click, and Show_Anim keeps it shown even after
            // deselection.
            gameObject.GetComponent<Button>().interactable = false;

            Show_Anim();
        }
    }



    /// <summary>
    /// Reveals this card as a god card for player id 0.
    /// </summary>
    public void Flippa()
    {
        FlipCard(true, 0);
    }

    public void FlipCard(bool isGod, int playerID)
    {
        // Looks up the entry whose string id equals the database id. If several match, the last
        // one wins. If none match, currentPlayer keeps its earlier value.
        foreach (PlayerInfo p in PlayersInGame.value)
        {
            if (p.id == DataBaseId.value.ToString())
            {
                currentPlayer = p;
            }
        }
        // Ids are strings parsed as integers with en-US rules. A non-numeric id makes int.Parse
        // throw.
        if (playerID == int.Parse(currentPlayer.id, new CultureInfo("en-US")))
        {
            // On the local player's card, the control bar colour is set and the god flag is stored
            // on the UI_Trial_Identity_Select two levels up the hierarchy.
            ControlBarRemaster.instance.SetBarColour(isGod);

            this.transform.parent.parent.GetComponent<UI_Trial_Identity_Select>().isGod = isGod;
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_IdentityCards_Flip_2", 0, -1, FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
        else
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_IdentityCards_Flip_1", 0, -1, FMOD.Studio.STOP_MODE.IMMEDIATE);
        }

        // The flip sound plays on every call, but the animation runs only once per card.
        if (hasFlipped)
        {
            return;
        }


        hasFlipped = true;
        isActive = false;

        LeanTween.cancel(transform.GetChild(0).gameObject);
        LeanTween.cancel(transform.GetChild(1).gameObject);
        LeanTween.cancel(transform.GetChild(2).gameObject);

        // The card turns edge-on (-90°) in 0.25 s. At 0.25 s the border sprite is swapped while
        // the face cannot be seen, and the card turns back to 0° by 0.5 s.
        LeanTween.rotateY(gameObject, -90, .25f).setEaseOutQuad();
        LeanTween.alphaCanvas(transform.GetChild(0).GetComponent<CanvasGroup>(), 0, .2f).setEaseOutExpo();
        LeanTween.alphaCanvas(transform.GetChild(1).GetComponent<CanvasGroup>(), 0, .2f).setEaseOutExpo();

        if (isGod)
        {
            LeanTween.delayedCall(gameObject, .25f, () =>
            {
                UpdateImageAsync(Resource_Master.Get_Card_Border(Resource_Master.CardType.identityGod), transform.GetChild(2).GetChild(0).GetComponent<Image>());
            });
        }
        else
        {
            LeanTween.delayedCall(gameObject, .25f, () =>
            {
                UpdateImageAsync(Resource_Master.Get_Card_Border(Resource_Master.CardType.identityDevil), transform.GetChild(2).GetChild(0).GetComponent<Image>());
            });
        }

        // At the midpoint the overlay on child 2 jumps to full opacity and then fades out over 2
        // s, giving a flash on reveal.
        LeanTween.delayedCall(gameObject, .25f, () =>
        {
            transform.GetChild(2).GetChild(1).GetComponent<CanvasGroup>().alpha = 1f;
        });
        LeanTween.delayedCall(gameObject, .25f, () =>
        {
            LeanTween.alphaCanvas(transform.GetChild(2).GetChild(1).GetComponent<CanvasGroup>(), 0, 2f).setEaseOutExpo();
        });

        LeanTween.delayedCall(gameObject, .25f, () =>
        {
            LeanTween.rotateY(gameObject, 0, .25f).setEaseOutQuad();
        });

        // Local card: the panels become visible again and the card stays enlarged, unlike other
        // players' cards.
        if (playerID == myID.value)
        {
            Debug.Log("I flipped");
            LeanTween.cancel(transform.GetChild(1).gameObject);
            LeanTween.cancel(transform.GetChild(1).gameObject);

            transform.GetChild(0).gameObject.SetActive(true);
            transform.GetChild(1).gameObject.SetActive(true);

            LeanTween.alphaCanvas(transform.GetChild(0).GetComponent<CanvasGroup>(), 1, .5f).setEaseOutExpo();
            LeanTween.alphaCanvas(transform.GetChild(1).GetComponent<CanvasGroup>(), 1, .5f).setEaseOutExpo();

            LeanTween.scale(transform.GetChild(1).GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), .5f).setEaseOutExpo();
            LeanTween.scale(transform.GetChild(2).GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), .5f).setEaseOutExpo();

            // A second fade to 1 after 0.5 s leaves both panels fully visible once the earlier
            // fade-outs in this call have ended.
            LeanTween.delayedCall(gameObject, .5f, () =>
            {
                LeanTween.alphaCanvas(transform.GetChild(0).GetComponent<CanvasGroup>(), 1, .2f).setEaseOutExpo();
            });
            LeanTween.delayedCall(gameObject, .5f, () =>
            {
                LeanTween.alphaCanvas(transform.GetChild(1).GetComponent<CanvasGroup>(), 1, .2f).setEaseOutExpo();
            });
            return;
        }
        Debug.Log("Someone else flipped");
        // Another player's card is locked, returned to normal size, and gets the name label
        // instead of the info panels.
        gameObject.GetComponent<Button>().interactable = false;

        LeanTween.scale(transform.GetChild(1).GetComponent<RectTransform>(), new Vector3(1f, 1f, 1f), .5f).setEaseOutExpo();
        LeanTween.scale(transform.GetChild(2).GetComponent<RectTransform>(), new Vector3(1f, 1f, 1f), .5f).setEaseOutExpo();


        // The name label on child 3 fades in at 0.5 s, once the rotation has finished.
        LeanTween.delayedCall(gameObject, .5f, () =>
        {
            LeanTween.alphaCanvas(transform.GetChild(3).GetComponent<CanvasGroup>(), 1, .2f).setEaseOutExpo();
        });

        // The name comes from the first matching player in Players_To_UI's list. If none matches,
        // the label keeps its old text.
        foreach (PlayerInfo playerInfo in Players_To_UI.me.players.value)
        {
            if (int.Parse(playerInfo.id, new CultureInfo("en-US")) == playerID)
            {
                transform.GetChild(3).GetChild(0).GetComponent<TextMeshProUGUI>().text = playerInfo.name;
                return;
            }
        }

    }

    /// <summary>
    /// Runs async void, so the caller does not wait. While the sprite task is pending, an empty
    /// image shows black. After the sprite arrives, its colour is tweened from black to white over
    /// 0.1 s. The tween starts from black even when a sprite was already present.
    /// </summary>
    private async void UpdateImageAsync(Task<Sprite> task, Image img)
    {
        if (img.sprite == null)
        {
            img.color = Color.black;
        }
        img.sprite = await task;

        LeanTween.value(img.gameObject, 0f, 1f, .1f).setOnUpdate((float val) =>
        {
            img.color = Color.Lerp(Color.black, Color.white, val);
        }).setEaseOutExpo();
    }
}
