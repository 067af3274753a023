/*
 * Shows a two-bar tug-of-war in which two sides' influence values are coupled, so one side's gain
 * is the other's loss. Each bar holds a row of dash markers and two opposing fill images. Init
 * stores the seal counts and the viewer's side, builds the dashes, seeds both values through
 * UpdateHealth with amount -1, and plays the opening tween. Each later UpdateHealth call changes
 * the values, chooses which bar animates first, staggers the dash reveals, and tweens the fill
 * insets through the four Set callbacks using GetBarPosition. It then fires healthAdjustDone one
 * second later.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using UnityEngine;

public class UI_Trial_Takeover_Bar : MonoBehaviour
{
    /// <summary>
    /// Must carry a CanvasGroup, because Open_Anim fades its alpha and scales this transform.
    /// </summary>
    [SerializeField] private RectTransform AnimationParent;
    /// <summary>
    /// Child layout the code indexes: GodFillParent has the god fill at 0 (right inset), the devil
    /// fill at 1 (left inset) and a flash overlay at 2. DevilFillParent has the devil fill at 0,
    /// the god fill at 1 and a flash overlay at 2. Each child 1 holds its own flash image at child
    /// 0.
    /// </summary>
    [SerializeField] private RectTransform GodFillParent;
    [SerializeField] private RectTransform DevilFillParent;
    [SerializeField] private GameObject GodDashParent;
    [SerializeField] private GameObject DevilDashParent;
    /// <summary>
    /// Template cloned once per dash; each clone needs a UI_Trial_Takeover_Bar_Dash component and
    /// an icon RectTransform at child 0.
    /// </summary>
    [SerializeField] private GameObject DashRef;

    [SerializeField] private TextMeshProUGUI GodBarTitle;
    [SerializeField] private TextMeshProUGUI DevilBarTitle;

    /// <summary>
    /// Dash count on each bar, and also how many units a side's value covers before it spills into
    /// the opposite bar.
    /// </summary>
    private int numOfSealsGod;
    private int numOfSealsDevil;

    private bool side; //true = student (makari), false = devil (mukaki)
    /// <summary>
    /// Both values start at their seal counts. A value above its own seal count means that side has
    /// reached into the opposite bar. The values are clamped to 1 when a side wins.
    /// </summary>
    private int godHealth;
    private int devilHealth;

    /// <summary>
    /// Latches on a win; once set, every UpdateHealth call returns at once, and nothing here clears
    /// it.
    /// </summary>
    private bool gameWon = false;

    //Pixel size for each bar. Offset number is just pixel gap for the first dash from the beginning of bar
    private const float barWidth = 485f;
    /// <summary>
    /// barWidth plus barOffset at both ends gives 545, the full-width inset used in GetBarPosition
    /// and the win animation.
    /// </summary>
    private const float barOffset = 30f;
    
    /// <summary>
    /// Seconds from the start of an update until healthAdjustDone fires.
    /// </summary>
    private const float animationSpeed = 1f;

    //This UnityEvent gets activated when the healthbar animation finishes and the healthbar has been adjusted
    public UnityEvent healthAdjustDone = new UnityEvent();

    public bool inAnimation = false;

    void Start(){

    }

    void Update(){

    }

    #region Public API

    /// <summary>
    /// Call once after the fields are assigned: BuildDashes adds a new set of dashes on every call,
    /// and it must run before UpdateHealth because UpdateHealth indexes those dash children.
    /// </summary>
    public void Init(int godSeals, int devilSeals, bool yourSide)
    {
        side = yourSide;
        numOfSealsGod = godSeals;
        numOfSealsDevil = devilSeals;
        BuildDashes();
        // The -1 amount returns before healthAdjustDone is scheduled, so seeding does not raise
        // the event.
        UpdateHealth(side, true, -1);
        Open_Anim();

        // Requires a Text_Resrouces component on this same GameObject, which fills each title
        // label from the TrialText table.
        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "TAKEOVER_TITLE_MAKARI", GodBarTitle);
        gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "TAKEOVER_TITLE_MUKAKI", DevilBarTitle);
        Color activeColor;
        // The parse result is not checked; only the viewer's own title is recoloured and the other
        // keeps its existing colour.
        ColorUtility.TryParseHtmlString("#E9C668", out activeColor);
        if (side)
        {
            GodBarTitle.color = activeColor;
        }
        else
        {
            DevilBarTitle.color = activeColor;
        }
    }
    /// <summary>
    /// Cancels earlier tweens so that reopening restarts from 0.9 scale and zero alpha. Scale eases
    /// over 2 seconds and alpha over 0.5 seconds.
    /// </summary>
    private void Open_Anim(){
        LeanTween.cancel(AnimationParent.gameObject);
        AnimationParent.localScale = new Vector3(0.9f, 0.9f, 1f);
        AnimationParent.GetComponent<CanvasGroup>().alpha = 0f;
        LeanTween.scale(AnimationParent, Vector3.one, 2f).setEaseOutExpo();
        LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
    }

    //updating health bar
    public void UpdateHealth(bool changingSide, bool add, int amount)
    {
        // changingSide true adds amount to the god value and false adds it to the devil value; a
        // negative amount shrinks that side. Amount -1 reseeds both values and -2 only plays a
        // clash flash. The method ends by scheduling healthAdjustDone.
        if(gameWon){
            return;
        }
        
        // Subtraction is rerouted as adding the same amount to the other side, not as a negated
        // amount; for example UpdateHealth(true, false, 2) runs as UpdateHealth(false, true, 2)
        // and the devil value gains 2.
        if (!add) //for subtracting
        {
            UpdateHealth(!changingSide, true, amount);
            return;
        }

        //Start animations/////////////////////////////////////////////////////////
        Debug.LogError("Takeover Influence Update " + amount.ToString() + " changing side: " + changingSide.ToString()+" god health: "+godHealth.ToString()+" devil health: "+devilHealth.ToString());

        float prevGodHealth = godHealth; //float allows Mathf.Abs to work properly later on
        float prevDevilHealth = devilHealth;
        // This local, not the public field of the same name, decides below whether the viewer's
        // dash count is displayed one lower than stored.
        bool inAnimation;
        // Records whether the god value was the one changed; it later picks which bar's fills move
        // first. It stays false in the devil branch.
        bool temp = false;

        // Clash: this path only flashes and plays a sound, changing no values, and it returns
        // before healthAdjustDone is scheduled. Cancelling the fill tweens first stops any fill
        // motion where it currently is.
        if (amount == -2) //animation between 
        {
            //Animation
            LeanTween.cancel(GodFillParent.gameObject);
            LeanTween.cancel(DevilFillParent.gameObject);

            // Flash pattern used throughout: clone an overlay, fade it to alpha 1 in 0.3 seconds,
            // then to 0 over 2 seconds, then destroy the clone. The source object needs a
            // CanvasGroup.
            GameObject flash = Instantiate(GodFillParent.transform.GetChild(2).gameObject);
            flash.transform.SetParent(GodFillParent, false);
            LeanTween.alphaCanvas(flash.GetComponent<CanvasGroup>(), 1f, .3f).setEaseOutQuad().
                setOnComplete(() => {
                LeanTween.alphaCanvas(flash.GetComponent<CanvasGroup>(), 0f, 2f).setEaseOutExpo().
                    setOnComplete(() => {
                    Destroy(flash);
                });
            });

            //Config flash additional------------
            
                if (devilHealth < numOfSealsDevil){
                    // Flashes the god fill inside the devil bar only while devilHealth is below
                    // its seal count, that is, while god's value reaches into the devil bar.
                    GameObject barFlashA = Instantiate(DevilFillParent.transform.GetChild(1).GetChild(0).gameObject);
                    barFlashA.transform.SetParent(DevilFillParent.transform.GetChild(1), false);
                    LeanTween.alphaCanvas(barFlashA.GetComponent<CanvasGroup>(), 1f, .3f).setEaseOutQuad().
                        setOnComplete(() => {
                        LeanTween.alphaCanvas(barFlashA.GetComponent<CanvasGroup>(), 0f, 2f).setEaseOutExpo().
                            setOnComplete(() => {
                            Destroy(barFlashA);
                        });
                    });
                }

                GameObject barFlashB = Instantiate(DevilFillParent.transform.GetChild(2).gameObject);
                barFlashB.transform.SetParent(DevilFillParent, false);
                LeanTween.alphaCanvas(barFlashB.GetComponent<CanvasGroup>(), 1f, .3f).setEaseOutQuad().
                    setOnComplete(() => {
                    LeanTween.alphaCanvas(barFlashB.GetComponent<CanvasGroup>(), 0f, 2f).setEaseOutExpo().
                        setOnComplete(() => {
                        Destroy(barFlashB);
                    });
                });
          
            
                // Flashes the devil fill inside the god bar only while devilHealth is above its
                // seal count.
                if(devilHealth > numOfSealsDevil)
                {
                    GameObject barFlashA = Instantiate(GodFillParent.transform.GetChild(1).GetChild(0).gameObject);
                    barFlashA.transform.SetParent(GodFillParent.transform.GetChild(1), false);
                    LeanTween.alphaCanvas(barFlashA.GetComponent<CanvasGroup>(), 1f, .3f).setEaseOutQuad().
                        setOnComplete(() => {
                        LeanTween.alphaCanvas(barFlashA.GetComponent<CanvasGroup>(), 0f, 2f).setEaseOutExpo().
                            setOnComplete(() => {
                            Destroy(barFlashA);
                        });
                    });
                }

            //--------------------------
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_TakeOverBarClash");
            return;

        } else if (amount == -1) //initial set on awake
        {
            // Seeds sum to numOfSealsGod + numOfSealsDevil, while the coupling below gives one
            // more; with 5 and 5 seals, a first god gain of 1 gives 6 and 5.
            godHealth = numOfSealsGod;
            devilHealth = numOfSealsDevil;
        }
        else if (changingSide) //for adding
        {
            // add is always true here, because false calls were redirected at the top.
            if (add)
            {   //e.g. from 3 - 2 = 1
                godHealth += amount;
                temp = true;
            }

            //set devilHealth to numOfDevilSeals - negative of God Health - true bar
            if (godHealth <= numOfSealsGod)
            {
                // Both branches reduce to devilHealth = numOfSealsDevil + numOfSealsGod + 1 -
                // godHealth. With 5 and 5 seals, godHealth 4 gives 7 and godHealth 7 gives 4.
                devilHealth = numOfSealsDevil + (numOfSealsGod - godHealth) + 1;
            }
            else
            {
                devilHealth = numOfSealsDevil - (godHealth - numOfSealsGod) + 1;
            }

            //Play the new popup for changing influence
            if (side)
            {
                AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_TakeOverBarMakari");
            }
            else
            {
                AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_Losing_Influence");
            }

            // isGod ends up equal to side, so the second argument is true exactly when the viewer
            // is the side that was changed.
            bool isGod = true;
            if (!side)
            {
                isGod = false;
            }
            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Turn_Title).GetComponent<UI_Trial_Turn_Title>().DisplayChangeInfulence(side, isGod);
        }
        else
        {//e.g. from 1 - 2 = -1
            if (add)
            {
                devilHealth += amount;
                temp = false;
            }

            //set godHealth to numODevilSeals - negative of Devil Health - true bar
            if (devilHealth <= numOfSealsDevil)
            {
                // Mirror of the god branch: godHealth = numOfSealsGod + numOfSealsDevil + 1 -
                // devilHealth.
                godHealth = numOfSealsGod + (numOfSealsDevil - devilHealth) + 1;
            }
            else
            {
                godHealth = numOfSealsGod - (devilHealth - numOfSealsDevil) + 1;
            }
            //Play the new popup for changing influence
            if (!side)
            {
                AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_TakeoverBarMukaki");
            }
            else
            {
                AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_Losing_Influence");
            }

            // Here isGod ends up equal to !side, so the argument again tells whether the viewer's
            // side was the one changed.
            bool isGod = false;
            if (!side)
            {
                isGod = true;
            }
            UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Turn_Title).GetComponent<UI_Trial_Turn_Title>().DisplayChangeInfulence(side, isGod);
        }

        //Check if any of them has won
        if (godHealth <= 1)
        {
            Debug.Log("Takeover_Bar: Devil Win");
            // The clamp keeps the value at 1, which the win block below tests for. The rest of
            // this call still runs, and the win block then overrides the fills.
            godHealth = 1;
            gameWon = true;
        }

        if (devilHealth <= 1)
        {
            Debug.Log("Takeover_Bar: God Win");
            devilHealth = 1;
            gameWon = true;
        }

        // Determine whether the health changes in one bar or two bars
        if (side) //if this side is set to student
        {
            //using prevHealth = float allows for Mathf.Abs to work properly
            if (godHealth >= prevGodHealth)
            {
                // This ends false whenever the viewer's value fell or the opposing value rose. For
                // example, with seeds 5 and 5 a devil gain of 1 gives devil 6 and god 5, so a
                // student viewer gets false.
                if (devilHealth > prevDevilHealth) { inAnimation = false; }
                else { inAnimation = true; }
            }
            else
            {
                inAnimation = false;
            }
        }
        else //if this side is set to devil
        {
            //using prevHealth = float allows for Mathf.Abs to work properly
            if (devilHealth >= prevDevilHealth)
            {
                if (godHealth > prevGodHealth) { inAnimation = false; }
                else { inAnimation = true; }
            }
            else
            {
                inAnimation = false;
            }
        }
        // Seeding always shows the full stored count.
        if(amount == -1) { inAnimation = true; }
        // Animation where it only moves one bar, either full to empty or vice versa
        // Dashes will light up to make sure the new animation "wipes" in the correct direction
        float newGodHealth = godHealth;
        float newDevilHealth = devilHealth;
        // When false, the viewer's displayed count is one below the stored value. The edge dash
        // (first god dash or last devil dash) blinks when that display reaches 1, and the sound
        // plays on every such update. Otherwise both edge blinks are cleared.
        if (!inAnimation)
        {
            if (side)
            {
                newGodHealth -= 1;
                if(newGodHealth == 1)
                {
                    GodDashParent.transform.GetChild(0).GetComponent<UI_Trial_Takeover_Bar_Dash>().Blink(true);
                }
            }
            else
            {
                newDevilHealth -= 1;
                if(newDevilHealth == 1)
                {
                    DevilDashParent.transform.GetChild(numOfSealsDevil - 1).GetComponent<UI_Trial_Takeover_Bar_Dash>().Blink(true);
                }
            }
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_LastInfluencePoint");
        }
        else
        {
            GodDashParent.transform.GetChild(0).GetComponent<UI_Trial_Takeover_Bar_Dash>().Blink(false);
            DevilDashParent.transform.GetChild(numOfSealsDevil - 1).GetComponent<UI_Trial_Takeover_Bar_Dash>().Blink(false);
        }

        // Removes pending fill tweens and delayed fill calls from any earlier update before new
        // ones are scheduled. Dash reveals are registered on the dash parents and are not
        // cancelled here.
        LeanTween.cancel(GodFillParent.gameObject);
        LeanTween.cancel(DevilFillParent.gameObject);

        float changeAmount = 0;

        if (side)
        {
            // Measured on the viewer's side against the displayed value; for example, a previous
            // value of 5 and a displayed value of 7 give 2.
            changeAmount = Mathf.Abs(prevGodHealth - newGodHealth);
        }
        else
        {
            changeAmount = Mathf.Abs(prevDevilHealth - newDevilHealth);
        }

        // Starts one step below zero so the first newly shown dash fires at 0. Each further dash
        // adds 1/changeAmount/2 seconds, so changeAmount 2 gives delays of 0 and 0.25. The same
        // delay carries across both loops, so the wipe continues from one bar into the other.
        float delay = 0 - (1 / changeAmount / 2f);

        //Animate the dashes
        for (int i = 0; i < numOfSealsGod; i++)
        {
            if (side)
            {
                // Student view: god-bar dashes light from index 0 up to newGodHealth. Dashes
                // already shown are skipped without consuming delay, and dashes beyond the count
                // are hidden immediately.
                if (newGodHealth >= (i + 1))
                {
                    if (!GodDashParent.transform.GetChild(i).GetComponent<UI_Trial_Takeover_Bar_Dash>().isShown)
                    {
                        // Copies the loop index and delay per iteration so each closure keeps its
                        // own values.
                        int j = i;
                        delay += (1 / changeAmount / 2f);

                        float _delay = delay;

                        LeanTween.delayedCall(GodDashParent.gameObject, _delay, () =>
                        {
                            GodDashParent.transform.GetChild(j).GetComponent<UI_Trial_Takeover_Bar_Dash>().Show_Star();
                        });
                    }
                }
                else
                {
                    GodDashParent.transform.GetChild(i).GetComponent<UI_Trial_Takeover_Bar_Dash>().Hide_Star();
                }
            }
            else
            {
                // Devil view: only devil units beyond numOfSealsDevil light god-bar dashes,
                // counting from the far end at index numOfSealsGod - 1 - i; with 5 god seals, i 0
                // maps to child 4.
                if ((newDevilHealth - numOfSealsDevil) >= (i + 1))
                {
                    if (!GodDashParent.transform.GetChild(Mathf.Abs(i - numOfSealsGod) - 1).GetComponent<UI_Trial_Takeover_Bar_Dash>().isShown)
                    {
                        int j = i;
                        delay += (1 / changeAmount / 2f);

                        float _delay = delay;

                        LeanTween.delayedCall(GodDashParent.gameObject, _delay, () =>
                        {
                            GodDashParent.transform.GetChild(Mathf.Abs(j - numOfSealsGod) - 1).GetComponent<UI_Trial_Takeover_Bar_Dash>().Show_Star();
                        });
                    }
                }
                else
                {
                    GodDashParent.transform.GetChild((Mathf.Abs(i - numOfSealsGod) - 1)).GetComponent<UI_Trial_Takeover_Bar_Dash>().Hide_Star();
                }
            }
        }


        for (int i = 0; i < numOfSealsDevil; i++)
        {
            if (side)
            {
                // Student view: god units beyond numOfSealsGod light devil-bar dashes from index
                // 0.
                if ((newGodHealth - numOfSealsGod) >= (i + 1))
                {
                    if (!DevilDashParent.transform.GetChild(i).GetComponent<UI_Trial_Takeover_Bar_Dash>().isShown)
                    {
                        int j = i;
                        delay += (1 / changeAmount / 2f);

                        float _delay = delay;

                        LeanTween.delayedCall(DevilDashParent.gameObject, _delay, () =>
                        {
                            DevilDashParent.transform.GetChild(j).GetComponent<UI_Trial_Takeover_Bar_Dash>().Show_Star();
                        });
                    }
                }
                else
                {
                    DevilDashParent.transform.GetChild(i).GetComponent<UI_Trial_Takeover_Bar_Dash>().Hide_Star();
                }
            }
            else
            {
                // Devil view: the devil's own dashes light from the last index backwards.
                if ((newDevilHealth) >= (i + 1))
                {
                    if (!DevilDashParent.transform.GetChild(Mathf.Abs(i - numOfSealsDevil) - 1).GetComponent<UI_Trial_Takeover_Bar_Dash>().isShown)
                    {
                        int j = i;
                        delay += (1 / changeAmount / 2f);

                        float _delay = delay;

                        LeanTween.delayedCall(DevilDashParent.gameObject, _delay, () =>
                        {
                            DevilDashParent.transform.GetChild(Mathf.Abs(j - numOfSealsDevil) - 1).GetComponent<UI_Trial_Takeover_Bar_Dash>().Show_Star();
                        });
                    }
                }
                else
                {
                    DevilDashParent.transform.GetChild((Mathf.Abs(i - numOfSealsDevil) - 1)).GetComponent<UI_Trial_Takeover_Bar_Dash>().Hide_Star();
                }
            }
        }

        //To animate the gold bar
        float initialDelay = 0.5f;
        if (amount == -1)
        {
            // Seeding moves each bar's own fill from its current inset to the computed position
            // over 1 second, then returns, with no flash.
            LeanTween.value(GodFillParent.gameObject, SetGodBarGod, GodFillParent.transform.GetChild(0).GetComponent<RectTransform>().GetRight(), GetBarPosition(true, true), 1f).setEaseOutExpo();
            LeanTween.value(DevilFillParent.gameObject, SetDevilBarDevil, DevilFillParent.transform.GetChild(0).GetComponent<RectTransform>().GetLeft(), GetBarPosition(false, false), 1f).setEaseOutExpo();
            return;
        }
        else if (temp)
        {
            // God changed: the god bar's fills move immediately and the devil bar's move after
            // initialDelay.
            LeanTween.value(GodFillParent.gameObject, SetGodBarGod, GodFillParent.transform.GetChild(0).GetComponent<RectTransform>().GetRight(), GetBarPosition(true, true), 1f).setEaseOutExpo();
            LeanTween.value(GodFillParent.gameObject, SetGodBarDevil, GodFillParent.transform.GetChild(1).GetComponent<RectTransform>().GetLeft(), GetBarPosition(false, true), 1f).setEaseOutExpo();

            // The delay drops to 0 when god was already past its seal count, because
            // GetBarPosition had already left the god fill at 0, full.
            if (prevGodHealth > numOfSealsGod)
            {
                initialDelay = 0f;
            }


            if (devilHealth < numOfSealsDevil)
            {
                GameObject barFlash = Instantiate(DevilFillParent.transform.GetChild(1).GetChild(0).gameObject);
                barFlash.transform.SetParent(DevilFillParent.transform.GetChild(1), false);
                LeanTween.alphaCanvas(barFlash.GetComponent<CanvasGroup>(), 1f, .3f).setEaseOutQuad().
                    setOnComplete(() => {
                    LeanTween.alphaCanvas(barFlash.GetComponent<CanvasGroup>(), 0f, 2f).setEaseOutExpo().
                        setOnComplete(() => {
                        Destroy(barFlash);
                    });
                });
            }

            // Registered on DevilFillParent so the next update's cancel also drops these calls;
            // the start inset is read when the call fires, not now.
            LeanTween.delayedCall(DevilFillParent.gameObject, initialDelay, () => { LeanTween.value(DevilFillParent.gameObject, SetDevilBarGod, DevilFillParent.transform.GetChild(1).GetComponent<RectTransform>().GetRight(), GetBarPosition(true, false), 1f).setEaseOutExpo(); });
            LeanTween.delayedCall(DevilFillParent.gameObject, initialDelay, () => { LeanTween.value(DevilFillParent.gameObject, SetDevilBarDevil, DevilFillParent.transform.GetChild(0).GetComponent<RectTransform>().GetLeft(), GetBarPosition(false, false), 1f).setEaseOutExpo(); });

            GameObject flash = Instantiate(GodFillParent.transform.GetChild(2).gameObject);
            flash.transform.SetParent(GodFillParent, false);
            LeanTween.alphaCanvas(flash.GetComponent<CanvasGroup>(), 1f, .3f).setEaseOutQuad().
                setOnComplete(() => {
                LeanTween.alphaCanvas(flash.GetComponent<CanvasGroup>(), 0f, 2f).setEaseOutExpo().
                    setOnComplete(() => {
                    Destroy(flash);
                });
            });
        }
        else
        {
            // Devil changed: mirror of the branch above, with the devil bar moving first and the
            // god bar after initialDelay.
            LeanTween.value(DevilFillParent.gameObject, SetDevilBarGod, DevilFillParent.transform.GetChild(1).GetComponent<RectTransform>().GetRight(), GetBarPosition(true, false), 1f).setEaseOutExpo();
            LeanTween.value(DevilFillParent.gameObject, SetDevilBarDevil, DevilFillParent.transform.GetChild(0).GetComponent<RectTransform>().GetLeft(), GetBarPosition(false, false), 1f).setEaseOutExpo();

            if (prevDevilHealth > numOfSealsDevil)
            {
                initialDelay = 0f;
            }

            // Flashes the devil fill inside the god bar only while the devil value reaches past
            // its seal count.
            if (devilHealth > numOfSealsDevil)
            {
                GameObject barFlash = Instantiate(GodFillParent.transform.GetChild(1).GetChild(0).gameObject);
                barFlash.transform.SetParent(GodFillParent.transform.GetChild(1), false);
                LeanTween.alphaCanvas(barFlash.GetComponent<CanvasGroup>(), 1f, .3f).setEaseOutQuad().
                    setOnComplete(() => {
                    LeanTween.alphaCanvas(barFlash.GetComponent<CanvasGroup>(), 0f, 2f).setEaseOutExpo().
                        setOnComplete(() => {
                        Destroy(barFlash);
                    });
                });
            }

            LeanTween.delayedCall(GodFillParent.gameObject, initialDelay, () => { LeanTween.value(GodFillParent.gameObject, SetGodBarGod, GodFillParent.transform.GetChild(0).GetComponent<RectTransform>().GetRight(), GetBarPosition(true, true), 1f).setEaseOutExpo(); });
            LeanTween.delayedCall(GodFillParent.gameObject, initialDelay, () => { LeanTween.value(GodFillParent.gameObject, SetGodBarDevil, GodFillParent.transform.GetChild(1).GetComponent<RectTransform>().GetLeft(), GetBarPosition(false, true), 1f).setEaseOutExpo(); });

            GameObject flash = Instantiate(DevilFillParent.transform.GetChild(2).gameObject);
            flash.transform.SetParent(DevilFillParent, false);
            LeanTween.alphaCanvas(flash.GetComponent<CanvasGroup>(), 1f, .3f).setEaseOutQuad().
                setOnComplete(() => {
                LeanTween.alphaCanvas(flash.GetComponent<CanvasGroup>(), 0f, 2f).setEaseOutExpo().
                    setOnComplete(() => {
                    Destroy(flash);
                });
            });
        }

        //Animation when the game is won
        if (gameWon)
        {
            // Cancels the fill tweens and delayed calls just scheduled, then drives all four
            // insets to 0 or 545, so both bars show only the winner's fill.
            LeanTween.cancel(GodFillParent.gameObject);
            LeanTween.cancel(DevilFillParent.gameObject);

            // Tested before godHealth, so the student branch takes precedence if both values are
            // 1.
            if (devilHealth == 1) //student won
            {
                LeanTween.value(GodFillParent.gameObject, SetGodBarGod, GodFillParent.transform.GetChild(0).GetComponent<RectTransform>().GetRight(), 0, 1f).setEaseOutExpo();
                LeanTween.value(GodFillParent.gameObject, SetGodBarDevil, GodFillParent.transform.GetChild(1).GetComponent<RectTransform>().GetLeft(), 545, 1f).setEaseOutExpo();

                LeanTween.value(DevilFillParent.gameObject, SetDevilBarGod, DevilFillParent.transform.GetChild(1).GetComponent<RectTransform>().GetRight(), 0, 1f).setEaseOutExpo();
                LeanTween.value(DevilFillParent.gameObject, SetDevilBarDevil, DevilFillParent.transform.GetChild(0).GetComponent<RectTransform>().GetLeft(), 545, 1f).setEaseOutExpo();

                // Hides the edge dash that the losing viewer's display may have left blinking.
                if (side == false)
                {
                    DevilDashParent.transform.GetChild(numOfSealsDevil - 1).GetComponent<UI_Trial_Takeover_Bar_Dash>().Hide_Star();
                }
            }
            else if (godHealth == 1) //devil won
            {
                LeanTween.value(GodFillParent.gameObject, SetGodBarGod, GodFillParent.transform.GetChild(0).GetComponent<RectTransform>().GetRight(), 545, 1f).setEaseOutExpo();
                LeanTween.value(GodFillParent.gameObject, SetGodBarDevil, GodFillParent.transform.GetChild(1).GetComponent<RectTransform>().GetLeft(), 0, 1f).setEaseOutExpo();

                LeanTween.value(DevilFillParent.gameObject, SetDevilBarGod, DevilFillParent.transform.GetChild(1).GetComponent<RectTransform>().GetRight(), 545, 1f).setEaseOutExpo();
                LeanTween.value(DevilFillParent.gameObject, SetDevilBarDevil, DevilFillParent.transform.GetChild(0).GetComponent<RectTransform>().GetLeft(), 0, 1f).setEaseOutExpo();

                if (side == true)
                {
                    GodDashParent.transform.GetChild(0).GetComponent<UI_Trial_Takeover_Bar_Dash>().Hide_Star();
                }
            }
        }

        // Registered on this GameObject rather than the fill parents, so the cancels above do not
        // remove it; it fires after every update that reaches this point, including a win.
        LeanTween.delayedCall(gameObject, animationSpeed, () => { healthAdjustDone.Invoke(); } );
    }

    #endregion Public API

    #region Private Methods

    //Get bar position based on which bar this happen to be, God (true) or Devil (false), and which size (God (true) or Devil (false) ) the win is for
    private float GetBarPosition(bool side, bool barSide)
    {
        // barSide picks the bar (true for GodFillParent); side picks the fill inside it (true for
        // the god fill, set as a right inset; false for the devil fill, set as a left inset). The
        // result is an inset between 0 and 545, where 0 shows the fill across the full width.
        float dashSize = 0f;

        if (barSide)
        {
            // Spacing between dashes on the chosen bar; with 5 seals, 485/4 gives 121.25.
            dashSize = (barWidth / (numOfSealsGod- 1));
        }
        else
        {
            dashSize = (barWidth / (numOfSealsDevil - 1));
        }

        if (barSide)
        {
            // Once god's value passes its own seal count, the god bar is entirely god-filled: the
            // god fill's inset is 0 and the devil fill's is 545.
            if (godHealth > numOfSealsGod)
            {
                if (side)
                {
                    return 0;
                }
                else
                {
                    return 545;
                }
            }
            else
            {
                if (side)
                {
                    // With 5 seals, godHealth 3 gives 545 - (242.5 + 30) = 272.5, godHealth 5
                    // gives 30 and godHealth 1 gives 515.
                    return 545 - ((godHealth - 1) * dashSize + barOffset);
                }
                else
                {
                    if (devilHealth <= numOfSealsDevil)
                    {
                        return 545;
                    }
                    else
                    {
                        // Devil overflow into the god bar is measured from the far end, so
                        // devilHealth one above its seal count gives 515.
                        return 545 - ((devilHealth - numOfSealsDevil - 1) * dashSize + barOffset);
                    }
                }
            }
        }
        else
        {
            if (devilHealth > numOfSealsDevil)
            {
                if (side)
                {
                    return 545;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                if (side)
                {
                    if (godHealth <= numOfSealsGod)
                    {
                        return 545;
                    }
                    else
                    {
                        // 515 is 545 minus barOffset, the same offset the other formulas add
                        // inside the brackets.
                        return 515 - ((godHealth - numOfSealsGod - 1) * dashSize);
                    }
                }
                else
                {
                    // Same form as the god fill above, applied to the devil value on its own bar.
                    return 545 - ((devilHealth - 1) * dashSize + barOffset);
                }
            }
        }
    }

    //Build/instantiate the dashes for the UI
    private void BuildDashes()
    {
        // Per-bar spacing places the first dash at barOffset (30) and the last at 515 whatever the
        // count; with 5 seals the dashes sit at 30, 151.25, 272.5, 393.75 and 515.
        float godDashSize = (barWidth / (numOfSealsGod- 1));
        float devilDashSize = (barWidth / (numOfSealsDevil - 1));
        // The smaller spacing sizes every icon, so both rows' icons match.
        float dashSize = Mathf.Min(new float[] { godDashSize, devilDashSize });

        for (int i = 0; i < numOfSealsGod; i++)
        {
            GameObject dash = GameObject.Instantiate(DashRef);
            dash.SetActive(true);
            dash.transform.SetParent(GodDashParent.transform, false);
            dash.GetComponent<RectTransform>().anchoredPosition = new Vector2((godDashSize * i) + barOffset, 5);

            // Icons shrink only when the spacing is under 80. With 8 seals the spacing is 485/7 ≈
            // 69.29, so the icon is 69.29 square and is placed at y ≈ -34.64 - 22.5 = -57.14.
            if (dashSize < 80f)
            {
                dash.transform.GetChild(0).GetComponent<RectTransform>().sizeDelta = new Vector2(dashSize, dashSize);
                dash.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(0, (-dashSize / 2) - 17.5f + (-5));
            }
        }

        for (int i = 0; i < numOfSealsDevil; i++)
        {
            GameObject dash = GameObject.Instantiate(DashRef);
            dash.SetActive(true);
            dash.transform.SetParent(DevilDashParent.transform, false);
            dash.GetComponent<RectTransform>().anchoredPosition = new Vector2((devilDashSize * i) + barOffset, 5);

            if (dashSize < 80f)
            {
                dash.transform.GetChild(0).GetComponent<RectTransform>().sizeDelta = new Vector2(dashSize, dashSize);
                dash.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(0, (-dashSize / 2) - 17.5f + (-5));
            }
        }
    }

    //Change the gold bar from God side
    private void SetGodBarGod(float value)
    {
        // LeanTween.value callback: each tween step passes the current value to SetRight on the
        // god fill of the god bar.
        GodFillParent.transform.GetChild(0).GetComponent<RectTransform>().SetRight(value);
    }

    //Change the gold bar to Devil side
    private void SetGodBarDevil(float value)
    {
        // Tween callback writing the value to SetLeft on the devil fill of the god bar.
        GodFillParent.transform.GetChild(1).GetComponent<RectTransform>().SetLeft(value);
    }

    //Change the gold bar from God side
    private void SetDevilBarGod(float value)
    {
        // Tween callback writing the value to SetRight on the god fill of the devil bar.
        DevilFillParent.transform.GetChild(1).GetComponent<RectTransform>().SetRight(value);
    }

    //Change the gold bar to Devil side
    private void SetDevilBarDevil(float value)
    {
        // Tween callback writing the value to SetLeft on the devil fill of the devil bar.
        DevilFillParent.transform.GetChild(0).GetComponent<RectTransform>().SetLeft(value);
    }

    #endregion Private Methods
}
