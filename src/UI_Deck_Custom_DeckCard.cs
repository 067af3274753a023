/*
 * Shows one card stack in the custom deck list and animates it as copies move out of the deck.
 * Init stores the card's element, type, variation, count and owning list. It loads localized text
 * and the art, and wires the button click to RemoveCard. RemoveCard asks the parent to move a copy
 * to storage; AddCard raises the count. Energy cards swap art as the variation cycles, and the
 * last removal collapses and destroys the row. Highlight and Unhighlight grow or shrink the
 * description box and the row height, and share layoutChage so each new height tween can cancel
 * the one still running.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
using UnityEngine.EventSystems;

/// <summary>
/// Keyboard or gamepad selection and mouse hover both run the same Highlight/Unhighlight pair.
/// </summary>
public class UI_Deck_Custom_DeckCard : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
{
    [Header("UI Elements")]
    public Image cardImage;
    public TextMeshProUGUI elementSymbolText;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI amountText;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI tooltipText;
    public CanvasGroup descriptionParent;
    public CanvasGroup descriptionBackground;
    public LayoutElement boxHeight;
    /// <summary>
    /// Border overlay: Highlight sets its alpha to 1 with the highlight colour, Unhighlight sets it
    /// to 0.25 and white.
    /// </summary>
    public CanvasGroup selection;

    //Private
    private UI_Deck_Custom parent;
    /// <summary>
    /// Handed back to parent.DeckToStorage so the owning list knows which card to move.
    /// </summary>
    private CardData data;
    private Resource_Master.EnergyElement element;
    private Resource_Master.CardType cardType;
    /// <summary>
    /// For spells it picks the text keys and the card ID; for energy it cycles 1..5 so each count
    /// change shows different art.
    /// </summary>
    private int variation;
    private int count;
    /// <summary>
    /// Set once the last copy is removed, so hover and select events no longer restart highlight
    /// tweens on a row that is collapsing.
    /// </summary>
    private bool closing;
    /// <summary>
    /// True while UpdateImage has a fade in progress; a second swap waits until it clears.
    /// </summary>
    private bool swappingImage;

    private void Start()
    {

    }

    /// <summary>
    /// Must run before the row is used, because every other method reads the fields set here; it
    /// needs Text_Resrouces, Button, LayoutElement and CanvasGroup components on the same object.
    /// </summary>
    public void Init(Resource_Master.EnergyElement element, Resource_Master.CardType cardType, int variation, int count, bool animateIn, CardData data, UI_Deck_Custom parent)
    {
        this.element = element;
        this.cardType = cardType;
        this.variation = variation;
        this.parent = parent;
        this.count = count;
        this.data = data;

        //Find card Image
        UpdateImage(MakeCardID());

        //Element Symbol
        if (cardType == Resource_Master.CardType.energy)
        {
            // Each of the four known elements has its own description key; any other element
            // leaves descriptionText as it was.
            switch (element)
            {
                case Resource_Master.EnergyElement.red:
                    GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "ELEMENT_TEXT_RED", descriptionText);
                    break;
                case Resource_Master.EnergyElement.green:
                    GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "ELEMENT_TEXT_GREEN", descriptionText);
                    break;
                case Resource_Master.EnergyElement.yellow:
                    GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "ELEMENT_TEXT_YELLOW", descriptionText);
                    break;
                case Resource_Master.EnergyElement.blue:
                    GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "ELEMENT_TEXT_BLUE", descriptionText);
                    break;
                default:
                    break;
            }

            GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "ELEMENT_TITLE_0", nameText);
        }
        else if (cardType == Resource_Master.CardType.spell)
        {
            // Spell keys are built from the variation, e.g. variation 3 looks up SPELL_TEXT_3 and
            // SPELL_TITLE_3.
            GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "SPELL_TEXT_" + variation.ToString(), descriptionText);
            GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "SPELL_TITLE_" + variation.ToString(), nameText);
        }

        amountText.text = "x" + count.ToString();
        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "DECK_CUSTOM_TOOLTIP_INDECK", tooltipText);

        //Listeners
        gameObject.GetComponent<Button>().onClick.AddListener(RemoveCard);

        // Zeroing the height here lets the Unhighlight call below grow the row from 0 to 96 (66 +
        // 30), which is the entrance animation.
        if (animateIn)
        {
            //Animate In
            gameObject.GetComponent<LayoutElement>().preferredHeight = 0;
        }

        Unhighlight();
    }

    /// <summary>
    /// Runs on button click; the count and art change only after the parent accepts the move.
    /// </summary>
    public void RemoveCard()
    {
        //Move to inventory
        bool succsess = parent.DeckToStorage(data);

        // A refused move plays the error sound and leaves count, text and art untouched.
        if (!succsess)
        {
            //Play Wrong Sound
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_CardCannotbeUsed3", 0);
            return;
        }
        else
        {
            //Play Equip Sound
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_TrialCardElement_ShuffleEnd", 0);
        }

        // Before the last copy goes, all tweens on this object stop, so a leftover scale or height
        // tween cannot fight the closing animation.
        if (count <= 1)
        {
            LeanTween.cancel(gameObject);
        }

        //Juice
        LeanTween.scale(gameObject, new Vector3(0.98f, 0.98f, 1f), 0.05f).setEaseOutExpo().setOnComplete(() =>
        {
            LeanTween.scale(gameObject, Vector3.one, 0.05f).setEaseOutExpo();
        });

        //Update Amount
        if (count > 1)
        {
            // With more copies left only the label changes, e.g. x3 becomes x2.
            count -= 1;
            amountText.text = "x" + count.ToString();
        }
        else
        {
            //Final Card: Play Close
            closing = true;
            // Count drops to 0 so the row reads x0 while it fades; interaction is switched off so
            // no further clicks reach RemoveCard.
            count -= 1;
            amountText.text = "x" + count.ToString();

            //Disable
            gameObject.GetComponent<CanvasGroup>().interactable = false;
            // Unhighlight below starts its own height tween toward 96, and the cancel right after
            // it stops that tween so the collapse to 0 is the only height change.
            gameObject.GetComponent<CanvasGroup>().blocksRaycasts = false;

            //Unhighlight
            Unhighlight();

            //Cancel
            if (layoutChage != -1) { LeanTween.cancel(layoutChage); }

            //Animate Out
            float startHeight = GetComponent<LayoutElement>().preferredHeight;
            // The collapse starts from whatever height the row has reached and tweens to 0 over
            // 0.4 s while alpha fades over 0.25 s.
            float endHeight = 0f;

            //Alpha
            LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), 0f, 0.25f).setEaseOutExpo();

            //Height
            layoutChage = LeanTween.value(startHeight, endHeight, 0.4f).setEaseOutExpo().setOnUpdate((float value) =>
            {
                GetComponent<LayoutElement>().preferredHeight = value;
            }).setOnComplete(() =>
            {
                // Destroy only after the height tween completes, so the surrounding layout closes
                // the gap smoothly.
                if (layoutChage != -1) { LeanTween.cancel(layoutChage); }

                if (gameObject != null)
                {
                    //Destroy
                    Destroy(gameObject);
                }
            }).id;

            //Return
            return;
        }

        //Rerender if mana
        if (cardType == Resource_Master.CardType.energy)
        {
            //update variation -1
            if (variation == 1)
            {
                // Removing steps the energy art backwards with wrap-around: 1 goes to 5, otherwise
                // variation minus 1.
                variation = 5;
            }
            else
            {
                variation -= 1;
            }

            UpdateImage(MakeCardID());
        }
    }

    /// <summary>
    /// Called by the owner when a copy returns to the deck; unlike RemoveCard it does no check and
    /// never destroys the row.
    /// </summary>
    public void AddCard()
    {
        count = count + 1;
        amountText.text = "x" + count.ToString();

        //Rerender if mana
        if (cardType == Resource_Master.CardType.energy)
        {
            //update variation +1
            if (variation == 5)
            {
                // Mirror of RemoveCard's step: 5 wraps to 1, otherwise variation plus 1, so adding
                // then removing returns the same art.
                variation = 1;
            }
            else
            {
                variation += 1;
            }

            UpdateImage(MakeCardID());
        }

        //Juice
        LeanTween.scale(gameObject, new Vector3(1.02f, 1.02f, 1f), 0.05f).setEaseOutExpo().setOnComplete(() =>
        {
            LeanTween.scale(gameObject, Vector3.one, 0.05f).setEaseOutExpo();
        });
    }

    /// <summary>
    /// Fades new art in over the old one, so the current image stays visible while the sprite
    /// loads.
    /// </summary>
    private async void UpdateImage(int cardID)
    {
        // If a swap is still fading, this request retries every 0.1 s with the same ID until the
        // flag clears.
        if (swappingImage)
        {
            //Busy: retry shortly
            LeanTween.delayedCall(gameObject, 0.1f, delegate ()
            {
                UpdateImage(cardID);
            });

            return;
        }
        else
        {
            swappingImage = true;
        }

        //Make Copy
        GameObject tempImageCopy = Instantiate(cardImage.gameObject);
        // The copy keeps cardImage's parent and local layout, so it lines up over the existing
        // image.
        tempImageCopy.transform.SetParent(cardImage.transform.parent, false);
        // Sibling index 1 draws the copy above whatever sits at index 0.
        tempImageCopy.transform.SetSiblingIndex(1);
        // Starts invisible; the copy needs its own CanvasGroup because the fade and the hand-over
        // below read it.
        tempImageCopy.GetComponent<CanvasGroup>().alpha = 0f;

        //Solid
        Color endCol; ColorUtility.TryParseHtmlString("#A0A0A0", out endCol);
        // With no sprite yet, the image shows black instead of a blank white rectangle while
        // loading.
        if (cardImage.sprite == null)
        {
            cardImage.color = Color.black;
        }

        //New Image
        Task<Sprite> task;

        // IDs from MakeCardID split at 50: energy IDs start at 51 and spell IDs stay below 50,
        // e.g. 83 loads energy art and 22 loads spell art.
        if (cardID >= 50)
        {
            task = Resource_Master.Get_Energy_Graphic(cardID);
        }
        else
        {
            task = Resource_Master.Get_Spell_Graphic(cardID);
        }
            
        //Update
        tempImageCopy.GetComponent<Image>().sprite = await task;

        //Fade in new image
        LeanTween.alphaCanvas(tempImageCopy.GetComponent<CanvasGroup>(), 1f, 0.25f).setEaseOutExpo().setOnComplete(() =>
        {
            // After the fade, the sprite moves to the real image with the grey tint, and the copy
            // is destroyed, so only one image remains.
            cardImage.color = endCol;
            cardImage.sprite = tempImageCopy.GetComponent<Image>().sprite;
            Destroy(tempImageCopy);
            // Cleared last, so a waiting retry cannot start while the copy still exists.
            swappingImage = false;
        });
    }

    /// <summary>
    /// Adds a per-element base to the variation: energy uses 50/60/70/80 for blue/red/yellow/green,
    /// spells use 10/20/30/40. For example, green energy with variation 3 gives 80 + 3 = 83, and
    /// red spell with variation 2 gives 22.
    /// </summary>
    private int MakeCardID()
    {
        int tempCardID = 0;

        if (cardType == Resource_Master.CardType.energy)
        {
            switch (element)
            {
                case Resource_Master.EnergyElement.blue:
                    tempCardID += 50;
                    break;
                case Resource_Master.EnergyElement.red:
                    tempCardID += 60;
                    break;
                case Resource_Master.EnergyElement.yellow:
                    tempCardID += 70;
                    break;
                case Resource_Master.EnergyElement.green:
                    tempCardID += 80;
                    break;
                default:
                    // Unknown elements fall back to the blue base of 50.
                    tempCardID += 50;
                    break;
            }
        }
        else if (cardType == Resource_Master.CardType.spell)
        {
            switch (element)
            {
                case Resource_Master.EnergyElement.blue:
                    tempCardID += 10;
                    break;
                case Resource_Master.EnergyElement.red:
                    tempCardID += 20;
                    break;
                case Resource_Master.EnergyElement.yellow:
                    tempCardID += 30;
                    break;
                case Resource_Master.EnergyElement.green:
                    tempCardID += 40;
                    break;
                default:
                    // Unknown elements fall back to the blue base of 10.
                    tempCardID += 10;
                    break;
            }
        }

        //Add Variation
        tempCardID += variation;

        return tempCardID;
    }

    #region Mouse Events
    public void OnSelect(BaseEventData eventData)
    {
        // Once closing starts, every pointer and select handler returns early.
        if (closing) { return; }
        // Only keyboard/gamepad selection plays the pass-by sound; hover does not.
        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_PassbyCard_Play");
        Highlight();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (closing) { return; }
        Unhighlight();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (closing) { return; }
        Highlight();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (closing) { return; }
        Unhighlight();
    }
    #endregion

    #region Fade 
    /// <summary>
    /// Expands the description: the background grows to the description's height and fades in, the
    /// text fades in 0.25 s later, and the row grows to that height plus 30.
    /// </summary>
    private void Highlight()
    {
        Color textYellow; ColorUtility.TryParseHtmlString("#E9C668", out textYellow);

        // Switches the element glyph to its highlighted variant.
        SetElement(true);

        //Border
        selection.alpha = 1f;
        selection.GetComponent<Image>().color = textYellow;

        //Text
        nameText.color = textYellow;
        amountText.color = textYellow;

        //Cancel
        if (layoutChage != -1) { LeanTween.cancel(layoutChage); }
        // Cancelling by object also drops a pending delayed call from Unhighlight, which would
        // otherwise fade the background out after this fade-in.
        LeanTween.cancel(descriptionParent.gameObject);
        LeanTween.cancel(descriptionBackground.gameObject);

        //Animate In
        float startHeight = descriptionBackground.GetComponent<RectTransform>().sizeDelta.y;
        // Target height is the description content's own height, so the box fits the text it
        // shows.
        float endHeight = descriptionParent.GetComponent<RectTransform>().sizeDelta.y;

        //Background
        LeanTween.value(descriptionBackground.gameObject, startHeight, endHeight, 0.5f).setEaseOutExpo().setOnUpdate((float value) =>
        {
            Vector2 tempRect = descriptionBackground.GetComponent<RectTransform>().sizeDelta;
            tempRect.y = value;
            descriptionBackground.GetComponent<RectTransform>().sizeDelta = tempRect;
        });
        LeanTween.alphaCanvas(descriptionBackground, 1f, 0.5f).setEaseOutExpo();

        //Foreground
        LeanTween.delayedCall(descriptionParent.gameObject, 0.25f, delegate ()
        {
            // The delay lets the background open before the text appears.
            LeanTween.alphaCanvas(descriptionParent, 1f, 0.25f).setEaseOutExpo();
        });

        //Parent
        float parentTargetHeight = endHeight + 30f;
        float parentTargetCurrent = GetComponent<LayoutElement>().preferredHeight;
        // The row's height tween id is kept in layoutChage so the next Highlight, Unhighlight or
        // close can cancel it.
        layoutChage = LeanTween.value(parentTargetCurrent, parentTargetHeight, 0.5f).setEaseOutExpo().setOnUpdate((float value) =>
        {
            GetComponent<LayoutElement>().preferredHeight = value;
        }).id;
    }

    /// <summary>
    /// Reverse of Highlight: the background shrinks to 66 while the text fades over 0.25 s, then
    /// the background fades; the row settles at 66 + 30 = 96.
    /// </summary>
    private void Unhighlight()
    {
        SetElement(false);

        //Border
        selection.alpha = 0.25f;
        selection.GetComponent<Image>().color = Color.white;

        //Text
        nameText.color = Color.white;
        amountText.color = Color.white;

        //Cancel
        if (layoutChage != -1) { LeanTween.cancel(layoutChage); }
        LeanTween.cancel( descriptionParent.gameObject);
        LeanTween.cancel( descriptionBackground.gameObject);

        //Animate Out
        float startHeight = descriptionParent.GetComponent<RectTransform>().sizeDelta.y;
        // Fixed collapsed height of the description box; the row height below is derived from it.
        float endHeight = 66f;
        //Background
        LeanTween.value(descriptionBackground.gameObject, startHeight, endHeight, 0.5f).setEaseOutExpo().setOnUpdate((float value) =>
        {
            Vector2 tempRect = descriptionBackground.GetComponent<RectTransform>().sizeDelta;
            tempRect.y = value;
            descriptionBackground.GetComponent<RectTransform>().sizeDelta = tempRect;
        });
        //Foreground
        LeanTween.alphaCanvas(descriptionParent, 0f, 0.25f).setEaseOutExpo();

        //Background
        LeanTween.delayedCall(descriptionParent.gameObject, 0.25f, delegate ()
        {
            // Waits until the text is gone before hiding the background behind it.
            LeanTween.alphaCanvas(descriptionBackground, 0f, 0.5f).setEaseOutExpo();
        });

        //Parent
        float parentTargetHeight = endHeight + 30;
        float parentTargetCurrent = GetComponent<LayoutElement>().preferredHeight;
        // Tied to this object as well as stored in layoutChage, so cancelling by object also stops
        // it.
        layoutChage = LeanTween.value(gameObject, parentTargetCurrent, parentTargetHeight, 0.5f).setEaseOutExpo().setOnUpdate((float value) =>
        {
            GetComponent<LayoutElement>().preferredHeight = value;
        }).id;
    }

    /// <summary>
    /// Id of the running row-height tween, or -1 before any has started.
    /// </summary>
    private int layoutChage = -1;

    /// <summary>
    /// Picks the element glyph: one sprite index for highlighted and another for normal, per
    /// element; other elements keep the current text.
    /// </summary>
    private void SetElement(bool yellow)
    {
        switch (element)
        {
            case Resource_Master.EnergyElement.red:
                if (yellow)
                {
                    elementSymbolText.text = "<sprite=36>";

                }
                else
                {
                    elementSymbolText.text = "<sprite=40>";
                }
                break;
            case Resource_Master.EnergyElement.green:
                if (yellow)
                {
                    elementSymbolText.text = "<sprite=37>";
                }
                else
                {
                    elementSymbolText.text = "<sprite=41>";
                }
                break;
            case Resource_Master.EnergyElement.yellow:
                if (yellow)
                {
                    elementSymbolText.text = "<sprite=38>";
                }
                else
                {
                    elementSymbolText.text = "<sprite=42>";
                }
                break;
            case Resource_Master.EnergyElement.blue:
                if (yellow)
                {
                    elementSymbolText.text = "<sprite=39>";
                }
                else
                {
                    elementSymbolText.text = "<sprite=43>";
                }
                break;
        }
    }

    /// <summary>
    /// Alternative loader that swaps the sprite in place and eases the tint from black to white
    /// over 0.1 s, without a fading copy.
    /// </summary>
    private async void UpdateImageAsync(Task<Sprite> task, Image img)
    {
        if (img.sprite == null)
        {
            img.color = Color.black;
        }

        img.sprite = await task;

        LeanTween.value(img.gameObject, 0f, 1f, 0.1f).setOnUpdate((float val) =>
        {
            img.color = Color.Lerp(Color.black, Color.white, val);
        }).setEaseOutExpo();
    }
    #endregion
}
