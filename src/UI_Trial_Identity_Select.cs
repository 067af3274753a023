/*
 * Drives the identity-card screen shown before a trial. Show_Menu spawns one face-down card per
 * player and uses LeanTween to bring in the two identity backdrops, the tooltip and the cards.
 * FlipCard later reveals a card; when that card is the local player's, it also swaps the tooltip
 * text and slides the matching backdrop forward. Hide_Menu, called directly or through Skip_Menu,
 * plays the transition video and overlay, after which Finished_Closing fires endAnimation and
 * destroys this object. DeactivateCards and FlipCard both read the Cards list that Show_Menu
 * builds, so Show_Menu must run first.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Video;

public class UI_Trial_Identity_Select : MonoBehaviour
{
    [SerializeField] GameObject GodIdentityImage;
    [SerializeField] GameObject DevilIdentityImage;

    [SerializeField] CanvasGroup DarkenLayer;
    [SerializeField] GameObject TooltipText;

    [SerializeField] GameObject CardGroup;
    [SerializeField] GameObject IdentityCard;

    //transition
    [SerializeField] GameObject TransitionBackground;
    [SerializeField] GameObject TransitionImage;
    [SerializeField] GameObject TransitionText;
    [SerializeField] CanvasGroup TransitionVideo;

    /// <summary>
    /// Rebuilt on each Show_Menu call. A card's index here is the position FlipCard receives, and
    /// it matches the child order under CardGroup because cards are parented in the same loop that
    /// adds them.
    /// </summary>
    public List<GameObject> Cards;

    [SerializeField]
    Int_Reference DataBaseId;

    /// <summary>
    /// Invoked by Finished_Closing just before this object is destroyed.
    /// </summary>
    public UnityEvent endAnimation;

    /// <summary>
    /// Set by Show_Menu or Skip_Menu. Hide_Menu reads it to pick the transition background colour.
    /// </summary>
    public bool isGod;
    // Start is called before the first frame update
    void Start()
    {
        DataBaseId = System_Scriptable_Data_Library.instance.Get_Int("DataBaseId");

       // Fills the tooltip and transition labels once from the "TrialText" table. FlipCard later
       // overwrites the tooltip with IDENTITY_TOOLTIP_2 for the local player.
       gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "IDENTITY_TOOLTIP", TooltipText.GetComponent<TextMeshProUGUI>());
       gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "TRIAL_BEGINS_TEXT", TransitionText.GetComponent<TextMeshProUGUI>());
    }

    // Update is called once per frame
    void Update()
    {
        
    }


    //Animation for opening menu
    public void Show_Menu(int playerCount, bool isGod)
    {
        AudioControlSystem.PlayClip($"event:/SFX_Trial/Astatos_Sfx_Menu_IdentityCards_Appear");
        // The camera stays orthographic while the cards are shown, and Hide_Menu switches it back
        // to perspective.
        Camera.main.orthographic = true;

        Cards = new List<GameObject>();
        this.isGod = isGod;
        // The PlayerSide parameter is 0 for the god side and 1 for the other side. Skip_Menu sets
        // the same values through SetMusicParameter instead.
        if (isGod)
        {
            AudioControlSystem.ParameterTrigger("PlayerSide", 0);
        }
        else
        {
            AudioControlSystem.ParameterTrigger("PlayerSide", 1);
        }
        // Both backdrops start at height 1500 and shrink to 1300 over 3 s while fading in over 0.5
        // s.
        GodIdentityImage.GetComponent<RectTransform>().sizeDelta = new Vector2(3000, 1500);
        DevilIdentityImage.GetComponent<RectTransform>().sizeDelta = new Vector2(3000, 1500);

        LeanTween.alphaCanvas(GodIdentityImage.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(DevilIdentityImage.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();

        LeanTween.size(GodIdentityImage.GetComponent<RectTransform>(), new Vector2(3000, 1300), 3).setEaseOutExpo();
        LeanTween.size(DevilIdentityImage.GetComponent<RectTransform>(), new Vector2(3000, 1300), 3).setEaseOutExpo();

        LeanTween.delayedCall(gameObject, 0.5f, () =>
        {
            LeanTween.alphaCanvas(DarkenLayer, 1, 0.5f).setEaseOutExpo();
        });

        //Animate Text
        TooltipText.transform.localScale = new Vector3(1.1f, 1.1f, 1);
        LeanTween.delayedCall(gameObject, 0.5f, () =>
        {
            LeanTween.alphaCanvas(TooltipText.GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
        });
        LeanTween.delayedCall(gameObject, 0.5f, () =>
        {
            LeanTween.scale(TooltipText.GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();
        });

        //Cards
        GameObject tempCard;

        // Each card's fade and scale start 0.05 s after the previous card's, beginning at 0.5 s.
        // For four players the cards start at 0.5, 0.55, 0.60 and 0.65 s.
        float timeDelay = 0.5f;
        // Up to five players use a 1.2 to 1.0 scale. Six or more overlap the cards with negative
        // spacing and scale from 0.9 to 0.7 so the row fits.
        if (playerCount < 6)
        {
           //Standard
            for (int i = 0; i < playerCount; i++) {

                tempCard = Instantiate(IdentityCard);
                tempCard.SetActive(true);
                tempCard.transform.SetParent(CardGroup.transform, false);
                tempCard.transform.localScale = new Vector3(1.2f, 1.2f, 1);

                // The card-back image sits at child 2, child 0 of the card prefab. Its sprite
                // loads asynchronously and may arrive after the card's tweens have started.
                UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.backside), tempCard.transform.GetChild(2).GetChild(0).GetComponent<Image>());

                tempCard.GetComponent<UI_Trial_Identity_Card>().isGod = isGod;

                Cards.Add(tempCard);

                // Copying i gives each closure its own index. The for-loop variable is shared
                // across iterations, so capturing it directly would make every delayed callback
                // read playerCount and index past the end of Cards.
                var capture = i;
                LeanTween.delayedCall(Cards[capture], timeDelay, () =>
                {
                    LeanTween.alphaCanvas(Cards[capture].GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
                });
                LeanTween.delayedCall(Cards[capture], timeDelay, () =>
                {
                    LeanTween.scale(Cards[capture].GetComponent<RectTransform>(), new Vector3(1, 1, 1), 0.5f).setEaseOutExpo();
                });
                timeDelay += 0.05f;
            }
        }
        else
        {
            //Large
            CardGroup.GetComponent<HorizontalLayoutGroup>().spacing = -30;

            for (int i = 0; i < playerCount; i++) {


                tempCard = Instantiate(IdentityCard);
                tempCard.SetActive(true);
                tempCard.transform.localScale = new Vector3(0.9f, 0.9f, 1);

                tempCard.transform.SetParent(CardGroup.transform, false);
                UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.backside), tempCard.transform.GetChild(2).GetChild(0).GetComponent<Image>());

                tempCard.GetComponent<UI_Trial_Identity_Card>().isGod = isGod;

                Cards.Add(tempCard);

                var capture = i;
                LeanTween.delayedCall(Cards[capture], timeDelay, () =>
                {
                    LeanTween.alphaCanvas(Cards[capture].GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
                });
                LeanTween.delayedCall(Cards[capture], timeDelay, () =>
                {
                    LeanTween.scale(Cards[capture].GetComponent<RectTransform>(), new Vector3(0.7f, 0.7f, 1), 0.5f).setEaseOutExpo();
                });
                timeDelay += 0.05f;
            }
        }

        // This line indexes Cards[0], so playerCount must be at least 1. After 0.5 s the first
        // card takes UI selection, so navigation starts there.
        LeanTween.delayedCall(Cards[0], 0.5f, () =>
        {
            Cards[0].GetComponent<Button>().Select();
        });
    }

    public void DeactivateCards()
    {
        // Unsubscribes itself first so that a repeated "playerSelectedCard" event does not run it
        // again. It then turns off each card's own active flag and its Button, so no further card
        // can be picked.
        EventManager.StopListening("playerSelectedCard", DeactivateCards);
        foreach (var card in Cards)
        {
            card.GetComponent<UI_Trial_Identity_Card>().SetActive(false);
            card.GetComponent<Button>().interactable = false;
            card.GetComponent<Button>().enabled = false;
        }
    }

    public void FlipCard(int pos, bool isGod, int playerID)
    {

        // An index past the last card logs an error and returns without flipping anything.
        if (pos > Cards.Count -1)
        {
            Debug.LogError("Can't flip a card that doesn't exist. At index: " + pos);
            return;
        }

        // If the card being flipped holds selection, selection moves away first. The left
        // neighbour is tried, then the right, and a neighbour is used only if it is still active.
        // For example, flipping pos 2 of 5 tries 1 then 3, while flipping pos 0 only tries 1.
        if (Cards[pos].GetComponent<UI_Trial_Identity_Card>().isSelected)
        {  
            //Search for next active card
            if (pos - 1 >= 0)
            {
                if (Cards[pos - 1].GetComponent<UI_Trial_Identity_Card>().GetActive()) { Cards[pos - 1].GetComponent<Button>().Select(); }
                else if (pos + 1 < Cards.Count && Cards[pos + 1].GetComponent<UI_Trial_Identity_Card>().GetActive()) { Cards[pos + 1].GetComponent<Button>().Select(); }
            }
            else if (pos + 1 < Cards.Count) 
            { 
                if (Cards[pos + 1].GetComponent<UI_Trial_Identity_Card>().GetActive()) { Cards[pos + 1].GetComponent<Button>().Select(); } 
            }
            else //Trigger Deselect Code BUT KEEP card selected
            {
                // Reached only when pos 0 is also the last card. It sends a synthetic right-move
                // to the currently selected object so its move handler runs, while the selection
                // itself stays on that card.
                AxisEventData newData = new AxisEventData(EventSystem.current);
                newData.moveDir = MoveDirection.Right;
                ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject, newData, ExecuteEvents.moveHandler);
            }
        }
        Cards[pos].GetComponent<UI_Trial_Identity_Card>().FlipCard(isGod, playerID);
        // Only the local player's own card changes the tooltip and the backdrop; other players'
        // flips just reveal their cards.
        if (playerID == DataBaseId.value)
        {
            gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "IDENTITY_TOOLTIP_2", TooltipText.GetComponent<TextMeshProUGUI>());
            FlipBackground(isGod);
        }
    }

    private void FlipBackground(bool isGod)
    {
        // Cancels any Show_Menu tweens still running on both backdrops, such as the 3 s size
        // tween, so they don't fight the new ones.
        LeanTween.cancel(GodIdentityImage);
        LeanTween.cancel(DevilIdentityImage);

        // The chosen side fades in over 0.2 s while the other fades out over 0.5 s. The chosen
        // image grows to 3000×1700, and both parent containers slide horizontally: to positive X
        // for god and to negative X otherwise.
        if (isGod)
        {
            LeanTween.alphaCanvas(GodIdentityImage.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
            LeanTween.alphaCanvas(DevilIdentityImage.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
            LeanTween.move(GodIdentityImage.GetComponent<RectTransform>(), new Vector2(1100, -260), 1).setEaseOutExpo();
            LeanTween.size(GodIdentityImage.GetComponent<RectTransform>(), new Vector2(3000, 1700), 1).setEaseOutExpo();
            LeanTween.moveX(GodIdentityImage.transform.parent.GetComponent<RectTransform>(), 1180, 1).setEaseOutExpo();
            LeanTween.moveX(DevilIdentityImage.transform.parent.GetComponent<RectTransform>(), 1030, 1).setEaseOutExpo();
            // The god side moves child 0 of its image's parent, and the other side moves child 1,
            // toward the chosen image's new position.
            LeanTween.move(GodIdentityImage.transform.parent.GetChild(0).GetComponent<RectTransform>(), new Vector3(1100, -250, 0), 1).setEaseOutExpo();
        }
        else
        {
            LeanTween.alphaCanvas(DevilIdentityImage.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
            LeanTween.alphaCanvas(GodIdentityImage.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
            LeanTween.move(DevilIdentityImage.GetComponent<RectTransform>(), new Vector2(-1090, 140), 1).setEaseOutExpo();
            LeanTween.size(DevilIdentityImage.GetComponent<RectTransform>(), new Vector2(3000, 1700), 1).setEaseOutExpo();
            LeanTween.moveX(GodIdentityImage.transform.parent.GetComponent<RectTransform>(), -1000, 1.5f).setEaseOutExpo();
            LeanTween.moveX(DevilIdentityImage.transform.parent.GetComponent<RectTransform>(), -1170, 1).setEaseOutExpo();
            LeanTween.move(DevilIdentityImage.transform.parent.GetChild(1).GetComponent<RectTransform>(), new Vector3(-1090, 160, 0), 1).setEaseOutExpo();
        }
    }

    /// <summary>
    /// Jumps straight to the closing transition. It sets the menu pieces to zero alpha at once
    /// instead of animating them, then calls Hide_Menu with fast set to true.
    /// </summary>
    public void Skip_Menu(bool isGod)
    {
        this.isGod = isGod;
        if (isGod)
        {
            AudioControlSystem.SetMusicParameter("PlayerSide", 0);
        }
        else
        {
            AudioControlSystem.SetMusicParameter("PlayerSide", 1);
        }
        GodIdentityImage.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
        DevilIdentityImage.transform.parent.transform.parent.GetComponent<CanvasGroup>().alpha = 0;

        TooltipText.GetComponent<CanvasGroup>().alpha = 0;
        CardGroup.GetComponent<CanvasGroup>().alpha = 0;
        DarkenLayer.GetComponent<CanvasGroup>().alpha = 0;

        Hide_Menu(true);
    }

    //Animation for closing menu
    public void Hide_Menu(bool fast)
    {
        AudioControlSystem.PlayClip($"event:/SFX_Trial/Astatos_Sfx_Menu_IdentityCards_TrialBegins");

        // Restores the perspective camera that Show_Menu switched to orthographic.
        Camera.main.orthographic = false;
        ControlBarRemaster.instance.DisplayTitle("TRIAL STAGE");

        Color backgroundColor = Color.black;
        // Black is only the initial value; each branch overwrites it with a side-specific colour
        // parsed from an HTML hex string.
        if (isGod) { ColorUtility.TryParseHtmlString("#230000", out backgroundColor); }
        else{ ColorUtility.TryParseHtmlString("#301D36", out backgroundColor); }

        TransitionBackground.GetComponent<Image>().color = backgroundColor;
        // With fast set, the background and video appear at full opacity at once. Otherwise both
        // fade in over 0.5 s while the video plays.
        if (fast)
        {
            TransitionBackground.GetComponent<CanvasGroup>().alpha = 1;
            TransitionVideo.alpha = 1;
            GetComponent<VideoPlayer>().Play();
        }
        else
        {
            GetComponent<VideoPlayer>().Play();
            LeanTween.alphaCanvas(TransitionBackground.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
            LeanTween.alphaCanvas(TransitionVideo.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        }

        LeanTween.alphaCanvas(TransitionImage.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(TransitionText.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();


        TransitionText.transform.localScale = new Vector3(1.3f, 1.3f, 1);
        TransitionImage.transform.localScale = new Vector3(1.3f, 1.3f, 1);
        LeanTween.scale(TransitionText.GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();
        LeanTween.scale(TransitionImage.GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();

        //Scale Text
        LeanTween.value(TransitionText, UpdateTextSpacing, -5, 15, 20).setEaseOutExpo();

        // At 0.5 s, once the overlay has faded in, the identity menu pieces are hidden behind it
        // in five separate callbacks.
        LeanTween.delayedCall(gameObject, 0.5f, () =>
        {
            // Remove everything
            GodIdentityImage.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
        });

        LeanTween.delayedCall(gameObject, 0.5f, () =>
        {
            // Remove everything
            DevilIdentityImage.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
        });

        LeanTween.delayedCall(gameObject, 0.5f, () =>
        {
            // Remove everything
            TooltipText.GetComponent<CanvasGroup>().alpha = 0;
        });

        LeanTween.delayedCall(gameObject, 0.5f, () =>
        {
            // Remove everything
            CardGroup.GetComponent<CanvasGroup>().alpha = 0;
        });

        LeanTween.delayedCall(gameObject, 0.5f, () =>
        {
            // Remove everything
            DarkenLayer.GetComponent<CanvasGroup>().alpha = 0;
        });

        // Timeline: the overlay and video fade out from 2 s to 3 s, the image and text fade out
        // from 4 s to 4.5 s, and Finished_Closing runs at 4.5 s.
        LeanTween.delayedCall(TransitionBackground, 2, () =>
        {
            LeanTween.alphaCanvas(TransitionBackground.GetComponent<CanvasGroup>(), 0, 1);
        }).setEaseOutExpo();

        LeanTween.delayedCall(TransitionVideo.gameObject, 2, () =>
        {
            LeanTween.alphaCanvas(TransitionVideo, 0, 1);
        }).setEaseOutExpo();

        LeanTween.delayedCall(TransitionImage, 4, () =>
        {
            LeanTween.alphaCanvas(TransitionImage.GetComponent<CanvasGroup>(), 0, 0.5f);
        }).setEaseOutExpo();

        LeanTween.delayedCall(TransitionText, 4, () =>
        {
            LeanTween.alphaCanvas(TransitionText.GetComponent<CanvasGroup>(), 0, 0.5f);
        }).setEaseOutExpo();


        LeanTween.delayedCall(gameObject, 4.5f, Finished_Closing);
    }

    private void UpdateTextSpacing(float value)
    {
        TransitionText.GetComponent<TextMeshProUGUI>().characterSpacing = value;
    }

    /// <summary>
    /// Last step of the close: the video stops, then the endAnimation listeners run, and then the
    /// object is destroyed.
    /// </summary>
    private void Finished_Closing()
    {
        //Stop Video
        GetComponent<VideoPlayer>().Stop();
        //Trigger events
        this.endAnimation.Invoke();
        //Destroy object
        Destroy(gameObject);
    }

    /// <summary>
    /// Declared async void, so callers can't await it and the image may change after Show_Menu has
    /// returned.
    /// </summary>
    private async void UpdateImageAsync(string sprite, Image img)
    {

        // With trial caching on and the sprite already cached, the sprite is assigned
        // synchronously and no fade runs.
        if (Resource_Master.trialCaching)
        {
            if (Resource_Master.imageCache.ContainsKey(sprite))
            {
                img.sprite = Resource_Master.imageCache[sprite];
                return;
            }
        }

        Task<Sprite> task = Resource_Master.Get_Graphic(sprite);
        // Only an image with no sprite yet is turned black while loading. The fade afterwards
        // lerps the colour from black to white over 0.1 s, so the loaded sprite appears from black
        // either way.
        if (img.sprite == null)
        {
            //Sets image to black
            img.color = Color.black;
        }
        img.sprite = await task;
        LeanTween.value(img.gameObject, 0, 1, 0.1f).setOnUpdate((float val) =>
        {
            img.color = Color.Lerp(Color.black, Color.white, val);
        }).setEaseOutExpo();
    }
}
