/*
 * Shows timed passive-ability popups for two sides, with at most one popup per side at a time.
 * Show_Popup reuses a live popup for the same hero by adding a star and resetting its hide timer.
 * For a different hero it retries every 0.1 s until Hide_Popup frees that side's slot. Hide timers
 * are attached to child 2 (true side) or child 3 (false side) of this object, so they can be
 * cancelled without touching other tweens. Each popup fires popupDone and is destroyed after it
 * fades out.
 */
using UnityEngine;

using TMPro;

public class UI_Trial_Passive_Notice : MonoBehaviour
{
    /// <summary>
    /// Invoked once for each popup, after its fade-out finishes and just before it is destroyed.
    /// </summary>
    public UnityEngine.Events.UnityEvent popupDone = new UnityEngine.Events.UnityEvent();
    /// <summary>
    /// Seconds a new popup stays up; a repeat for the same hero resets the timer to one second
    /// less.
    /// </summary>
    private int displayTime = 3;

    [SerializeField]
    private GameObject popupGod;
    [SerializeField]
    private GameObject popupDevil;

    private GameObject currentGod;
    private GameObject currentDevil;

    private MainMenuHeroScoll.Heroes godHero;
    private MainMenuHeroScoll.Heroes devilHero;

    [SerializeField]
    private String_Reference heroString;

    // Start is called before the first frame update
    void Start()
    {
        // Show_Popup reads heroString as a text table name, so this must have run first.
        heroString = System_Scriptable_Data_Library.instance.Get_String("HeroModeText");
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// A true side uses the god template, slot and child 2 timer; a false side uses the devil
    /// template, slot and child 3 timer.
    /// </summary>
    public void Show_Popup(bool side, MainMenuHeroScoll.Heroes hero, int variation)
    {
        if (side)
        {
            if (currentGod != null)
            {
                // Same hero again: a star is added and the pending hide is replaced by a new one
                // displayTime - 1 = 2 s away.
                if (godHero == hero)
                {
                    Add_Repat_Star(side);
                    LeanTween.cancel(transform.GetChild(2).gameObject);
                    LeanTween.delayedCall(transform.GetChild(2).gameObject, displayTime - 1, delegate () {

                        Hide_Popup(side);


                    });
                }
                else
                {
                    // Different hero: the request is re-sent every 0.1 s until Hide_Popup clears
                    // currentGod.
                    LeanTween.delayedCall(gameObject, 0.1f, delegate () {


                        Show_Popup(side, hero, variation);

                    });
                }
                return;
            }
        }
        else
        {
            if (currentDevil != null)
            {
                if (devilHero == hero)
                {
                    Add_Repat_Star(side);
                    LeanTween.cancel(transform.GetChild(3).gameObject);
                    LeanTween.delayedCall(transform.GetChild(3).gameObject, displayTime - 1, delegate () {

                        Hide_Popup(side);


                    });
                }
                else
                {
                    LeanTween.delayedCall(gameObject, 0.1f, delegate () {


                        Show_Popup(side, hero, variation);

                    });
                }
                return;
            }
        }


        GameObject newPopup = null;

        if (side)
        {
            // The slot and hero are recorded before setup, so calls made during this popup's life
            // see it as occupied.
            newPopup = Instantiate(popupGod);
            currentGod = newPopup;
            godHero = hero;
        }
        else
        {
            newPopup = Instantiate(popupDevil);
            currentDevil = newPopup;
            devilHero = hero;
        }

        newPopup.transform.SetParent(gameObject.transform, false);
        newPopup.gameObject.SetActive(true);


        LeanTween.cancel(newPopup);

        newPopup.GetComponent<CanvasGroup>().alpha = 0f;

        LeanTween.alphaCanvas(newPopup.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();


        // Starts 30 units toward its own side (left for true, right for false) and slides to 0
        // over 1 s while fading in over 0.5 s.
        if (side)
        {
            newPopup.GetComponent<RectTransform>().anchoredPosition = new Vector3(-30f, 60f);
        }
        else
        {
            newPopup.GetComponent<RectTransform>().anchoredPosition = new Vector3(30f, 60f);
        }

        LeanTween.moveX(newPopup.GetComponent<RectTransform>(), 0f, 1f).setEaseOutExpo();



        ExpansionPackObject data = Resource_Master.Get_Hero_Data(hero);

        UpdateImageAsync(Resource_Master.Get_Hero_File(hero, variation), newPopup.transform.GetChild(1).GetChild(0).GetComponent<UnityEngine.UI.Image>());

        // Maps each pair of variations to one position index: 1 or 2 gives 0, 3 or 4 gives 1, and
        // 5 or 6 gives 2.
        int var = variation;
        if (variation % 2 != 0)
        {
            var++;
            var = var / 2;
            var--;
        }
        else
        {
            var= var / 2;
            var--;
        }

        // Uses the hero data entry for that index to set the image's left inset and its anchored
        // y.
        newPopup.transform.GetChild(1).GetChild(0).GetComponent<RectTransform>().SetLeft(data.abilityPopupPos[var].x);

        Vector2 HeroPos = newPopup.transform.GetChild(1).GetChild(0).GetComponent<RectTransform>().anchoredPosition;
        HeroPos.y = data.abilityPopupPos[var].y;
        newPopup.transform.GetChild(1).GetChild(0).GetComponent<RectTransform>().anchoredPosition = HeroPos;

        // Child 4's first child gets the heading text, child 2 gets the hero name, and child 3
        // gets the passive description.
        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "POPUP_PASSIVE", newPopup.transform.GetChild(4).GetChild(0).GetComponent<TextMeshProUGUI>());
        
        gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", data.heroNameKey, newPopup.transform.GetChild(2).GetComponent<TextMeshProUGUI>());

        if (side)
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_Ability1_Popup", 0);
            // The description key is the side's description key from the hero data with _PASSIVE
            // added, read from the table named by heroString.
            gameObject.GetComponent<Text_Resrouces>().Get_String(heroString.value, data.heroGodDescriptionKey + "_PASSIVE", newPopup.transform.GetChild(3).GetComponent<TextMeshProUGUI>());

            LeanTween.delayedCall(transform.GetChild(2).gameObject, displayTime, delegate () {

                Hide_Popup(side);


            });
        }
        else
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_Ability2_Popup", 0);
            gameObject.GetComponent<Text_Resrouces>().Get_String(heroString.value, data.heroDevilDescriptionKey + "_PASSIVE", newPopup.transform.GetChild(3).GetComponent<TextMeshProUGUI>());

            LeanTween.delayedCall(transform.GetChild(3).gameObject, displayTime, delegate () {

                Hide_Popup(side);


            });
        }

    }

    /// <summary>
    /// Does nothing if that side has no popup. The slot is cleared before the 0.5 s fade, so a
    /// waiting Show_Popup retry can create the next popup while this one is still leaving.
    /// </summary>
    public void Hide_Popup(bool side)
    {
        GameObject thePopup;
        if (side)
        {
            if (currentGod != null)
            {
                thePopup = currentGod;
                currentGod = null;
                LeanTween.cancel(thePopup);
                LeanTween.alphaCanvas(thePopup.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();

                LeanTween.moveX(thePopup.GetComponent<RectTransform>(), -30f, 0.5f).setEaseOutExpo().setOnComplete(delegate () {

                    popupDone.Invoke();
                    Destroy(thePopup);
                });
                
            }
        }
        else
        {
            if (currentDevil != null)
            {
                thePopup = currentDevil;
                currentDevil = null;
                LeanTween.cancel(thePopup);
                LeanTween.alphaCanvas(thePopup.GetComponent<CanvasGroup>(), 0f, 0.5f).setEaseOutExpo();

                LeanTween.moveX(thePopup.GetComponent<RectTransform>(), 30f, 0.5f).setEaseOutExpo().setOnComplete(delegate () {

                    popupDone.Invoke();
                    Destroy(thePopup);
                });

            }
        }
        
    }

    /// <summary>
    /// Clones the popup's child 5 into the same popup, then fades it in and shrinks it from 2x to
    /// normal size over 0.5 s. It reads currentGod or currentDevil, so it is only called when that
    /// slot is filled.
    /// </summary>
    void Add_Repat_Star(bool side)
    {
        GameObject start = null;

        if (side)
        {
            start = Instantiate(currentGod.transform.GetChild(5).gameObject);
            start.transform.SetParent(currentGod.transform, false);
        }
        else
        {
            start = Instantiate(currentDevil.transform.GetChild(5).gameObject);
            start.transform.SetParent(currentDevil.transform, false);
        }

        start.SetActive(true);

        start.GetComponent<CanvasGroup>().alpha = 0f;
        start.transform.localScale = new Vector3(2f, 2f, 1f);

        LeanTween.alphaCanvas(start.GetComponent<CanvasGroup>(), 1f, 0.5f).setEaseOutExpo();
        LeanTween.scale(start.GetComponent<RectTransform>(), Vector2.one, 0.5f).setEaseOutExpo();
    }


    /// <summary>
    /// Same loading path as the mulligan panel: a cache hit assigns the sprite at once, and a miss
    /// blackens an empty image, then awaits the load and fades it from black to white over 0.1 s.
    /// </summary>
    private async void UpdateImageAsync(string sprite, UnityEngine.UI.Image img)
    {

        if (Resource_Master.trialCaching)
        {
            if (Resource_Master.imageCache.ContainsKey(sprite))
            {
                img.sprite = Resource_Master.imageCache[sprite];
                return;
            }
        }

        System.Threading.Tasks.Task<Sprite> someTask = Resource_Master.Get_Graphic(sprite);
        if (img.sprite == null)
        {
            img.color = Color.black;
        }
        img.sprite = await someTask;
        LeanTween.value(img.gameObject, 0, 1, 0.1f).setOnUpdate((float val) => {

            img.color = Color.Lerp(Color.black, Color.white, val);

        }).setEaseOutExpo();
    }


}
