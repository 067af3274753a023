/*
 * Drives one card entry in a deck-building storage list. It shows the card's art, a localized
 * title and an "xN" copy count, and it moves copies to the deck when clicked. Init must run first:
 * it stores the element, type, variation, count, data and owning UI_Deck_Custom that every other
 * method reads, and it wires the button to RemoveCard. AddCard and RemoveCard change the count
 * and, for energy cards, step the variation, routing the art change through MakeCardID and
 * UpdateImage. Select and pointer events highlight the entry and ask the parent to show or hide
 * the card's details.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class UI_Deck_Custom_StorageCard : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
{
    [Header("UI Elements")]
    public Image cardImage;

    public Image cardBorder, cardMask;

    public RectTransform infoParent;
    public TextMeshProUGUI infoTitle, infoAmount;

    private string spellTitleText, descriptionText, tooltipText;

    public CanvasGroup selection;

    #region Internal References
    private UI_Deck_Custom parent;
    private CardData data;

    private Resource_Master.EnergyElement element;
    private Resource_Master.CardType cardType;

    /// <summary>
    /// For energy cards this is a 1–5 art index that AddCard and RemoveCard cycle with wraparound.
    /// For spell cards it is the number appended to the title and text keys. MakeCardID adds it to
    /// the element base.
    /// </summary>
    private int variation;
    private int count;

    /// <summary>
    /// True while UpdateImage is cross-fading, so later calls wait rather than stacking extra image
    /// copies.
    /// </summary>
    private bool swappingImage = false;
    #endregion


    private void Start() { }

    public void Init(Resource_Master.EnergyElement element, Resource_Master.CardType cardType, int variation, int count, CardData data, UI_Deck_Custom parent)
    {
        this.element = element;
        this.cardType = cardType;
        this.variation = variation;
        this.parent = parent;
        this.count = count;
        this.data = data;


        SetCardImages();

        // Energy cards share one title key and pick the description by element; an element not
        // listed leaves descriptionText as it was. Spell cards build both keys from variation,
        // e.g. variation 7 gives SPELL_TITLE_7 and SPELL_TEXT_7.
        if (cardType == Resource_Master.CardType.energy)
        {
            switch (element)
            {
                case Resource_Master.EnergyElement.red:
                    descriptionText = "ELEMENT_TEXT_RED";
                    break;
                case Resource_Master.EnergyElement.green:
                    descriptionText = "ELEMENT_TEXT_GREEN";
                    break;
                case Resource_Master.EnergyElement.yellow:
                    descriptionText = "ELEMENT_TEXT_YELLOW";
                    break;
                case Resource_Master.EnergyElement.blue:
                    descriptionText = "ELEMENT_TEXT_BLUE";
                    break;
            }

            GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "ELEMENT_TITLE_0", infoTitle, false);

            this.spellTitleText = "ELEMENT_TITLE_0";
        }
        else if (cardType == Resource_Master.CardType.spell)
        {
            descriptionText = "SPELL_TEXT_" + variation.ToString();
            GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "SPELL_TITLE_" + variation.ToString(), infoTitle, false);

            this.spellTitleText = "SPELL_TITLE_" + variation.ToString();
        }

        infoAmount.text = "x" + count.ToString();

        GetComponent<Button>().onClick.AddListener(RemoveCard);
    }

    public void AddCard()
    {
        LeanTween.scale(gameObject, new Vector3(1.02f, 1.02f, 1f), 0.05f).setEaseOutExpo().setOnComplete(() =>
        {
            LeanTween.scale(gameObject, Vector3.one, 0.05f).setEaseOutExpo();
        });

        count++;
        infoAmount.text = "x" + count.ToString();

        if (cardType == Resource_Master.CardType.energy)
        {
            // Wraps 5 back to 1, so variation stays in 1–5 and the art rotates with each added
            // copy.
            if (variation == 5) variation = 1;
            else variation++;

            UpdateImage(MakeCardID());
        }
    }


    public void RemoveCard()
    {
        // The parent decides whether the card may move to the deck; on refusal only the error
        // sound plays and nothing here changes.
        if (!parent.StorageToDeck(data)) { AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_CardCannotbeUsed3",
            0, -1, FMOD.Studio.STOP_MODE.IMMEDIATE);
            return; }

        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_TrialCardElement_ShuffleEnd", 0, -1, FMOD.Studio.STOP_MODE.IMMEDIATE);

        if (count == 0)
        {
            Debug.LogWarning("Trying to remove a card from storge when we're out.");
            return;
        }

        count--;
        infoAmount.text = "x" + count.ToString();

        if (cardType == Resource_Master.CardType.energy)
        {
            // Steps backwards with 1 wrapping to 5, mirroring AddCard, so an add followed by a
            // remove returns to the same art.
            if (variation == 1) variation = 5;
            else variation--;

            UpdateImage(MakeCardID());
        }

        parent.ShowSpell(spellTitleText, descriptionText, count, cardType, GetComponent<RectTransform>());

        LeanTween.scale(gameObject, new Vector3(0.98f, 0.98f, 1f), 0.05f).setEaseOutExpo().setOnComplete(() =>
        {
            LeanTween.scale(gameObject, Vector3.one, 0.05f).setEaseOutExpo();
        });
    }

    /// <summary>
    /// Both border and mask start black. The border sprite, always the energy-type border whatever
    /// cardType is, is awaited, then both lerp to white over 0.1 s while the card art loads through
    /// UpdateImage.
    /// </summary>
    private async void SetCardImages()
    {
        cardBorder.color = Color.black;
        cardMask.color = Color.black;

        UpdateImage(MakeCardID());

        cardBorder.sprite = await Resource_Master.Get_Card_Border(Resource_Master.CardType.energy);

        LeanTween.value(cardBorder.gameObject, 0, 1, 0.1f).setOnUpdate((float val) =>
        {
            cardBorder.color = Color.Lerp(Color.black, Color.white, val);
            cardMask.color = Color.Lerp(Color.black, Color.white, val);
        }).setEaseOutExpo();
    }

    /// <summary>
    /// Cross-fades to the art for cardID: a copy of cardImage sits above it at alpha 0, receives
    /// the loaded sprite and fades in over 0.25 s. Its sprite then moves to cardImage and the copy
    /// is destroyed. cardImage's object must carry a CanvasGroup.
    /// </summary>
    private async void UpdateImage(int cardID)
    {
        // While a swap runs, this ID is retried after 0.1 s, and it keeps being rescheduled until
        // the flag clears.
        if (swappingImage) { LeanTween.delayedCall(gameObject, 0.1f, () => { UpdateImage(cardID); }); return; }

        swappingImage = true;

        GameObject imageCopy = Instantiate(cardImage.gameObject);
        imageCopy.transform.SetParent(cardImage.transform.parent, false);
        imageCopy.transform.SetSiblingIndex(1);

        imageCopy.GetComponent<CanvasGroup>().alpha = 0.0f;

        if (cardImage.sprite == null) { cardImage.color = Color.black; }
        
        Task<Sprite> sp;

        // IDs of 50 and above load energy art and lower ones spell art, matching the bases in
        // MakeCardID; e.g. 63 is energy and 23 is spell.
        if (cardID >= 50) sp = Resource_Master.Get_Energy_Graphic(cardID);
        else sp = Resource_Master.Get_Spell_Graphic(cardID);

        imageCopy.GetComponent<Image>().sprite = await sp;

        LeanTween.alphaCanvas(imageCopy.GetComponent<CanvasGroup>(), 1, 0.25f).setEaseOutExpo().setOnComplete(() =>
        {
            cardImage.color = Color.white;

            cardImage.sprite = imageCopy.GetComponent<Image>().sprite;

            Destroy(imageCopy);
            swappingImage = false;
        });
    }

    /// <summary>
    /// Art ID = element base + variation. Energy bases are 50/60/70/80 for blue/red/yellow/green
    /// and spell bases 10/20/30/40; unlisted elements use the blue base, and other card types use
    /// 0. Example: red energy with variation 3 gives 60 + 3 = 63.
    /// </summary>
    private int MakeCardID()
    {
        int ID = 0;

        if (cardType == Resource_Master.CardType.energy)
        {
            switch (element)
            {
                case Resource_Master.EnergyElement.blue:
                    ID += 50;
                    break;
                case Resource_Master.EnergyElement.red:
                    ID += 60;
                    break;
                case Resource_Master.EnergyElement.yellow:
                    ID += 70;
                    break;
                case Resource_Master.EnergyElement.green:
                    ID += 80;
                    break;
                default:
                    ID += 50;
                    break;
            }
        }
        else if (cardType == Resource_Master.CardType.spell)
        {
            switch (element)
            {
                case Resource_Master.EnergyElement.blue:
                    ID += 10;
                    break;
                case Resource_Master.EnergyElement.red:
                    ID += 20;
                    break;
                case Resource_Master.EnergyElement.yellow:
                    ID += 30;
                    break;
                case Resource_Master.EnergyElement.green:
                    ID += 40;
                    break;
                default:
                    ID += 10;
                    break;
            }
        }

        ID += variation;

        return ID;
    }

    public void OnSelect(BaseEventData eventData)
    {
        Highlight();
        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_PassbyCard_Play",
            0, -1, FMOD.Studio.STOP_MODE.IMMEDIATE);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Unhighlight();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Highlight();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Unhighlight();
    }

    /// <summary>
    /// Shows the details through the parent, tints the texts gold, makes the info backing opaque
    /// black, widens it from 300 to 320 and fades in the selection overlay.
    /// </summary>
    private void Highlight()
    {
        parent.ShowSpell(spellTitleText, descriptionText, count, cardType, GetComponent<RectTransform>());

        Color newColour;

        ColorUtility.TryParseHtmlString("#E9C668", out newColour);

        infoTitle.color = newColour;
        infoAmount.color = newColour;

        infoParent.GetComponent<Image>().color = Color.black;

        // Running tweens are cancelled first, so a quick hover-out and hover-in do not leave grow
        // and shrink tweens fighting.
        LeanTween.cancel(infoParent.gameObject);
        LeanTween.size(infoParent, new Vector2(320f, 105f), 0.5f).setEaseOutExpo();

        LeanTween.cancel(selection.gameObject);
        LeanTween.alphaCanvas(selection, 1f, 0.5f).setEaseOutExpo();
    }

    private void Unhighlight()
    {
        parent.HideSpell();

        infoTitle.color = Color.white;
        infoAmount.color = Color.white;

        Color newColour = Color.black;
        newColour.a = 0.5f;

        infoParent.GetComponent<Image>().color = newColour;

        LeanTween.cancel(infoParent.gameObject);
        LeanTween.size(infoParent, new Vector2(300f, 105f), 0.5f).setEaseOutExpo();

        LeanTween.cancel(selection.gameObject);
        LeanTween.alphaCanvas(selection, 0f, 0.5f).setEaseOutExpo();
    }

    /// <summary>
    /// The image is blacked out if it has no sprite, so the awaited sprite fades up from black to
    /// white over 0.1 s.
    /// </summary>
    private async void UpdateImageAsync(Task<Sprite> task, Image img)
    {
        if (img.sprite == null) { img.color = Color.black; }

        img.sprite = await task;

        LeanTween.value(img.gameObject, 0, 1, 0.1f).setOnUpdate((float val) =>
        {
            img.color = Color.Lerp(Color.black, Color.white, val);
        }).setEaseOutExpo();
    }
}
