/*
 * Shows story text full-screen as instantiated prefab panels in centre, left, right or trial
 * layouts, first fading the whole canvas in and then animating each panel with LeanTween.
 * DisplayLine is the entry point. While an earlier animation has set waiting, it re-queues itself
 * every 0.1 s. Often it animates old panels out and calls itself again from the completion
 * callback before it adds the new panel. Display and Sides are parallel lists with the oldest
 * panel at index 0, and FadeIns holds the text-fade coroutines in the order they were started.
 * HideLines clears everything at once and can redisplay a line afterwards, and AnimateVertexColors
 * is the per-character fade-in coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class UI_Story_FullscreenText : MonoBehaviour {
    /// <summary>
    /// Layout a line asks for. A trial line is stored in Sides as centre, and the switch in
    /// DisplayLine has no case for close, so close adds no panel.
    /// </summary>
    public enum position
    {
        centre, left, right, close,trial
    }
    
    /// <summary>
    /// Templates that are instantiated once per line, reparented under this object and activated.
    /// Child 0 takes the name and child 1 the description; the trial template also has a child 2
    /// for a localized tooltip.
    /// </summary>
    public GameObject centreParent;
    public GameObject leftParent;
    public GameObject rightParent;
    public GameObject trialParent;
    /// <summary>
    /// One shared icon that is faded in with each trial panel and deactivated again by HideLines.
    /// </summary>
    public GameObject trialIcon;
    /// <summary>
    /// Panels on screen, oldest first. Sides holds the matching layout for each index, so removals
    /// must happen in both lists together.
    /// </summary>
    List<GameObject> Display = new List<GameObject>();
    /// <summary>
    /// Coroutines running AnimateVertexColors. Entries are appended only when fading is on, and a
    /// trial line adds two, so these are stopped from the front as panels leave.
    /// </summary>
    List<Coroutine> FadeIns = new List<Coroutine>();
    List<position> Sides = new List<position>();
    /// <summary>
    /// Layout of the most recent DisplayLine call that got past the transitions.
    /// </summary>
    position lastShown;

    /// <summary>
    /// menuShown means the root CanvasGroup has finished fading in. middleShown, dialogueShown and
    /// trialShown record whether a centre, a left/right or a trial panel is on screen.
    /// </summary>
    bool menuShown;
    bool middleShown;
    bool dialogueShown;
    bool trialShown;

    /// <summary>
    /// Set while an out or in tween is running. DisplayLine polls it, and completion callbacks and
    /// HideMenu clear it.
    /// </summary>
    bool waiting = false;

    /// <summary>
    /// FadeSpeed sets how many characters the fade front advances per tick and shortens the tick
    /// delay. RolloverCharacterSpread sets how many ticks a character needs to reach full alpha and
    /// must be non-zero. ColorTint multiplies the vertex colours on every tick.
    /// </summary>
    public float FadeSpeed = 1;
    public int RolloverCharacterSpread = 10;
    public Color ColorTint = Color.white;

    private void Start()
    {
    }
    /// <summary>
    /// Runs whatever transition the current state needs before it adds the new panel. Those
    /// transitions end by calling DisplayLine again with the same arguments, so a single request
    /// can pass through here several times before anything is added.
    /// </summary>
    public void DisplayLine(position pos, string name, string description)
    {
        // A transition is still running. Retry in 0.1 s instead of touching lists that the pending
        // callback will still change.
        if (waiting)
        {
            LeanTween.delayedCall(gameObject, 0.1f, () =>
            {
                DisplayLine(pos, name, description);
            });
            return;
        }

        float speed = 0.5f;
        
        bool fade = true;

        // While skipping, unless the skip is locked, transitions take 0.2 s instead of 0.5 s and
        // the per-character fade is not started.
        if (story.storyMaster.skip && !story.storyMaster.skipLock)
        {
            speed = 0.2f;
            fade = false;
        }


        // A centre or trial line cannot share the screen with left/right dialogue. Everything is
        // hidden, and HideLines shows this line after its 1.1 s delay.
        if((pos == position.centre && dialogueShown) || (pos == position.trial && dialogueShown))
        {
            HideLines(pos, name, description);
            return;
        }

        // The background must be visible first: fade the root canvas in, then re-enter. Cancelling
        // this object's tweens also drops any delayed calls registered on it.
        if (!menuShown)
        {
        
            LeanTween.cancel(gameObject);
            waiting = true;
            LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1, speed).setEaseOutExpo().setOnComplete(() =>
            {
            //Do after animation

            menuShown = true;
                waiting = false;
                DisplayLine(pos, name, description);
            });

            return;
        }
        else
        {
            // A centre panel holds the screen alone. Grow it and fade it out, remove it from the
            // front of the lists in the callback, then re-enter to show the new line.
            if (middleShown)
            {
        
                LeanTween.cancel(Display[0].gameObject);
                LeanTween.scale(Display[0].GetComponent<RectTransform>(), new Vector3(1.2f, 1.2f, 1), speed * 2).setEaseOutExpo();
                LeanTween.alphaCanvas(Display[0].GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo().setOnComplete(() =>
                {
                    //Do after animation
                    
                    Destroy(Display[0]);
                    Display.RemoveAt(0);
                    Sides.RemoveAt(0);
                    waiting = false;
                    middleShown = false;
                    // FadeIns can be empty when the panel was shown while skipping, hence the
                    // count check.
                    if (FadeIns.Count > 0 && FadeIns[0] != null)
                    {
                        StopCoroutine(FadeIns[0]);
                        FadeIns.RemoveAt(0);
                    }
                    DisplayLine(pos, name, description);
                });
                
                waiting = true;
                return;
            }
            else if(dialogueShown)
            {
                // With two or more panels up and the oldest being dialogue, the oldest is retired.
                // It fades, slides and rises to y 200, while the next panel is restored to full
                // alpha and scale at y 150.
                if (Display.Count > 1)
                {
                    if (Sides[0] == position.left || Sides[0] == position.right)
                    {
                        LeanTween.cancel(Display[0].gameObject);
                        LeanTween.alphaCanvas(Display[0].GetComponent<CanvasGroup>(), 0, speed).setEaseOutExpo();

                        if (Sides[0] == position.left)
                        {
                            LeanTween.moveX(Display[0].GetComponent<RectTransform>(), 300, speed).setEaseOutExpo();
                        }
                        else
                        {
                            LeanTween.moveX(Display[0].GetComponent<RectTransform>(), -300, speed).setEaseOutExpo();
                        }
                        LeanTween.scale(Display[0].GetComponent<RectTransform>(), new Vector3(1.2f, 1.2f, 1), speed * 2).setEaseOutExpo();


                        // Captured into locals because the lists shift below, before the tween
                        // completes. The callback must destroy and stop this panel's own objects,
                        // not whatever sits at index 0 by then.
                        GameObject deathObject = Display[0];
                        Coroutine fadeRoutine = null;
                        if (FadeIns.Count > 0)
                        {
                            fadeRoutine = FadeIns[0];
                        }
                        LeanTween.moveY(Display[0].GetComponent<RectTransform>(), 200, speed).setEaseOutExpo().setOnComplete(() =>
                        {
                            //Do after animation

                            Destroy(deathObject);
                            waiting = false;
                            if (fadeRoutine != null)
                            {
                                StopCoroutine(fadeRoutine);
                            }
                            // dialogueShown stays true while any left or right panel remains in
                            // Sides.
                            if (!Sides.Contains(position.left) && !Sides.Contains(position.right))
                            {
                                dialogueShown = false;
                            }
                            DisplayLine(pos, name, description);
                        });


                        // Removed now, not in the callback, so the restore step below addresses
                        // the next panel.
                        Display.RemoveAt(0);
                        Sides.RemoveAt(0);
                        if (FadeIns.Count > 0)
                        {
                            FadeIns.RemoveAt(0);
                        }
                        
                        // Sides[0] is now the next panel. Display.Count > 1 guarantees one remains
                        // after the removal.
                        if (Sides[0] != position.centre)
                        {
                        
                            LeanTween.cancel(Display[0]);
                            LeanTween.alphaCanvas(Display[0].GetComponent<CanvasGroup>(), 1, speed).setEaseOutExpo();
                            LeanTween.scale(Display[0].GetComponent<RectTransform>(), Vector3.one, speed * 2).setEaseOutExpo();
                            if (Sides[0] == position.left)
                            {
                                // The restored panel keeps its side's horizontal offset (left 300,
                                // right -300) and sits at y 150, above the y -50 where new
                                // dialogue lands.
                                LeanTween.moveX(Display[0].GetComponent<RectTransform>(), 300, speed).setEaseOutExpo();
                            }
                            else
                            {
                                LeanTween.moveX(Display[0].GetComponent<RectTransform>(), -300, speed).setEaseOutExpo();
                            }
                            LeanTween.moveY(Display[0].GetComponent<RectTransform>(), 150, speed).setEaseOutExpo();

                        }
                        waiting = true;


                        return;
                    }
                }
                else
                {
                    // With a single panel that is dialogue, push it up to y 150 and keep it, so
                    // the new panel appears below without waiting for any callback.
                    if (Sides[0] != position.centre)
                    {
                        if (Sides[0] == position.left)
                        {
                            LeanTween.moveX(Display[0].GetComponent<RectTransform>(), 300, speed).setEaseOutExpo();
                        }
                        else
                        {
                            LeanTween.moveX(Display[0].GetComponent<RectTransform>(), -300, speed).setEaseOutExpo();
                        }
                        LeanTween.moveY(Display[0].GetComponent<RectTransform>(), 150, speed).setEaseOutExpo();

                    }
                }
            }
        }

       
        // Build the new panel from the matching template. An empty name hides the name child;
        // otherwise the name fades in. The panel fades to alpha 1 and tweens to scale one over
        // four times the transition time, for example 2 s at speed 0.5.
        switch (pos)
        {
            case position.centre:
                Display.Add(Instantiate(centreParent));
                Display[Display.Count - 1].gameObject.SetActive(true);
                Display[Display.Count - 1].transform.SetParent(gameObject.transform, false);
          
                if (name != "")
                {

                    Display[Display.Count - 1].transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = name;
                    LeanTween.alphaCanvas(Display[Display.Count - 1].transform.GetChild(0).GetComponent<CanvasGroup>(), 1, speed).setEaseOutExpo();

                }
                else
                {
                    Display[Display.Count - 1].transform.GetChild(0).gameObject.SetActive(false);
                }
              
                Display[Display.Count - 1].transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = description;
            
                LeanTween.cancel(Display[Display.Count - 1].gameObject);
                LeanTween.alphaCanvas(Display[Display.Count - 1].GetComponent<CanvasGroup>(), 1, speed).setEaseOutExpo();
                LeanTween.scale(Display[Display.Count - 1].GetComponent<RectTransform>(), Vector3.one, speed * 4).setEaseOutExpo();


            // Only the description text gets the per-character fade.
            if (fade)
            {
                FadeIns.Add(StartCoroutine(AnimateVertexColors(Display[Display.Count - 1].transform.GetChild(1).GetComponent<TextMeshProUGUI>())));
            }

                Sides.Add(position.centre);
                middleShown = true;
                break;

            case position.left:
                Display.Add(Instantiate(leftParent));
                Display[Display.Count - 1].gameObject.SetActive(true);
                Display[Display.Count - 1].transform.SetParent(gameObject.transform, false);

                if (name != "")
                {

                    Display[Display.Count - 1].transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = name;
                    LeanTween.alphaCanvas(Display[Display.Count - 1].transform.GetChild(0).GetComponent<CanvasGroup>(), 1, speed).setEaseOutExpo();

                }
                else
                {
                    Display[Display.Count - 1].transform.GetChild(0).gameObject.SetActive(false);
                }
          

                Display[Display.Count - 1].transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = description;

                LeanTween.cancel(Display[Display.Count - 1].gameObject);
                LeanTween.alphaCanvas(Display[Display.Count - 1].GetComponent<CanvasGroup>(), 1, speed).setEaseOutExpo();
                LeanTween.scale(Display[Display.Count - 1].GetComponent<RectTransform>(), Vector3.one, speed * 4).setEaseOutExpo();
                // Dialogue panels slide to y -50, below the y 150 an older panel is pushed to.
                LeanTween.moveY(Display[Display.Count - 1].GetComponent<RectTransform>(), -50, speed * 2).setEaseOutExpo();

                if (fade)
                {
                    FadeIns.Add(StartCoroutine(AnimateVertexColors(Display[Display.Count - 1].transform.GetChild(1).GetComponent<TextMeshProUGUI>())));
                }
                Sides.Add(position.left);
                dialogueShown = true;
                break;

            case position.right:
                Display.Add(Instantiate(rightParent));
                Display[Display.Count - 1].gameObject.SetActive(true);
                Display[Display.Count - 1].transform.SetParent(gameObject.transform, false);

                if (name != "")
                {

                    Display[Display.Count - 1].transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = name;
                    LeanTween.alphaCanvas(Display[Display.Count - 1].transform.GetChild(0).GetComponent<CanvasGroup>(), 1, speed).setEaseOutExpo();

                }
                else
                {
                    Display[Display.Count - 1].transform.GetChild(0).gameObject.SetActive(false);
                }
                

                Display[Display.Count - 1].transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = description;


                LeanTween.cancel(Display[Display.Count - 1].gameObject);
                LeanTween.alphaCanvas(Display[Display.Count - 1].GetComponent<CanvasGroup>(), 1, speed).setEaseOutExpo();
                LeanTween.scale(Display[Display.Count - 1].GetComponent<RectTransform>(), Vector3.one, speed * 4).setEaseOutExpo();
                LeanTween.moveY(Display[Display.Count - 1].GetComponent<RectTransform>(), -50, speed * 2).setEaseOutExpo();

                if (fade)
                {
                    FadeIns.Add(StartCoroutine(AnimateVertexColors(Display[Display.Count - 1].transform.GetChild(1).GetComponent<TextMeshProUGUI>())));
                }
                Sides.Add(position.right);
                dialogueShown = true;
                break;

            case position.trial:
                Display.Add(Instantiate(trialParent));
                Display[Display.Count - 1].gameObject.SetActive(true);
                Display[Display.Count - 1].transform.SetParent(gameObject.transform, false);

                // The title and tooltip are looked up in MenuTextTable by key and written into the
                // given TMP components. The description is set directly.
                GetComponent<Text_Resrouces>().Get_String("MenuTextTable", "STORY_TRIAL_TOOLTIP_TITLE", Display[Display.Count - 1].transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                Display[Display.Count - 1].transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = description;

                GetComponent<Text_Resrouces>().Get_String("MenuTextTable", "STORY_EA_TOOLTIP", Display[Display.Count - 1].transform.GetChild(2).GetComponent<TextMeshProUGUI>());

                LeanTween.cancel(Display[Display.Count - 1].gameObject);
                LeanTween.alphaCanvas(Display[Display.Count - 1].GetComponent<CanvasGroup>(), 1, speed).setEaseOutExpo();
                LeanTween.scale(Display[Display.Count - 1].GetComponent<RectTransform>(), Vector3.one, speed * 4).setEaseOutExpo();

                if (fade)
                {
                    // Two coroutines are added, so when a trial is hidden HideLines stops
                    // FadeIns[0] with the panel and FadeIns[1] with the icon.
                    FadeIns.Add(StartCoroutine(AnimateVertexColors(Display[Display.Count - 1].transform.GetChild(1).GetComponent<TextMeshProUGUI>())));
                    FadeIns.Add(StartCoroutine(AnimateVertexColors(Display[Display.Count - 1].transform.GetChild(2).GetComponent<TextMeshProUGUI>())));
                }
                // Recorded as centre, and middleShown is left false; trialShown is what makes
                // HideLines remove this panel and its icon.
                Sides.Add(position.centre);

                //Set up icon
                trialIcon.SetActive(true);
                // The icon starts transparent at scale 1.2 and settles to alpha 1 and scale 1.
                trialIcon.GetComponent<CanvasGroup>().alpha = 0;


                LeanTween.alphaCanvas(trialIcon.GetComponent<CanvasGroup>(), 1, speed).setEaseOutExpo();
                trialIcon.GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1);
                LeanTween.scale(trialIcon.GetComponent<RectTransform>(), Vector3.one, speed * 2).setEaseOutExpo();

                trialShown = true;

                break;

        }

        lastShown = pos;
    }

    /// <summary>
    /// Retires every panel at once and resets the lists and flags immediately. The out-tweens hold
    /// their own references, so destruction happens later in their callbacks. If description is
    /// non-empty, the line is shown after 1.1 s, by which time the 0.2 or 0.5 s fades have ended
    /// and cleared waiting.
    /// </summary>
    public void HideLines(position pos, string name, string description)
    {
        float speed = 0.5f;
        if (story.storyMaster.skip && !story.storyMaster.skipLock)
        {
            speed = 0.2f;
        }

        // A centre or trial panel is alone at index 0.
        if (middleShown || trialShown)
        {
            GameObject deathObject = Display[0];
            
            Coroutine co = null;
            if(FadeIns.Count >0)
            {
                co = FadeIns[0];
            }

            LeanTween.cancel(deathObject.gameObject);

            LeanTween.scale(deathObject.GetComponent<RectTransform>(), new Vector3(1.2f, 1.2f, 1), speed * 2).setEaseOutExpo();
            LeanTween.alphaCanvas(deathObject.GetComponent<CanvasGroup>(), 0, speed).setEaseOutExpo().setOnComplete(() =>
            {
                //Do after animation
          
                Destroy(deathObject);
                waiting = false;
                if (co != null)
                {
                    StopCoroutine(co);

                }
            });
            waiting = true;
        }

        // Every dialogue panel fades and grows out. Its fade coroutine is taken only when
        // FadeIns.Count exceeds i + 1.
        if(dialogueShown)
        {
            for(int i = 0,k= Display.Count; i < k; i++)
            {
                GameObject deathObject = Display[i];

                Coroutine co = null;
                if (FadeIns.Count > i + 1)
                {
                    co = FadeIns[i];

                }
                LeanTween.cancel(deathObject);

                LeanTween.scale(deathObject.GetComponent<RectTransform>(), new Vector3(1.2f, 1.2f, 1), speed * 2).setEaseOutExpo();
                LeanTween.alphaCanvas(deathObject.GetComponent<CanvasGroup>(), 0, speed).setEaseOutExpo().setOnComplete(() =>
                {
                    //Do after animation

                    Destroy(deathObject);
                    waiting = false;
                    if (co != null)
                    {
                        StopCoroutine(co);

                    }
                });
                waiting = true;
            }
        }
        
        // The trial icon is hidden separately. Its alpha tween stops the tooltip fade in
        // FadeIns[1], and its scale tween deactivates the icon when it ends.
        if(trialShown)
        {
            LeanTween.cancel(trialIcon);
            Coroutine co = null;
            if (FadeIns.Count > 1)
            {
                co = FadeIns[1];

            }
            LeanTween.alphaCanvas(trialIcon.GetComponent<CanvasGroup>(), 0, speed).setEaseOutExpo().setOnComplete(() =>
            {
                if (co != null)
                {
                    StopCoroutine(co);

                }

            });
            
            LeanTween.scale(trialIcon.GetComponent<RectTransform>(), new Vector3(1.2f,1.2f,1), speed * 2).setEaseOutExpo().setOnComplete(() =>
            {
                trialIcon.SetActive(false);
                
            });

            

        }
        // Cleared before the tweens finish. A DisplayLine arriving in the meantime sees an empty
        // screen but still waits while waiting is set.
        Display.Clear();
        FadeIns.Clear();
        Sides.Clear();
        dialogueShown = false;
        middleShown = false;
        trialShown = false;
        // HideMenu and HideText pass an empty description, so they never redisplay a line.
        LeanTween.delayedCall(gameObject, 1.1f, () =>
        {
            if (description != "")
            {
                DisplayLine(pos, name, description);
            }

        });

    }
    
    /// <summary>
    /// Hides all panels, then fades the root canvas out over 0.5 s and marks the menu hidden, so
    /// the next DisplayLine fades it back in first. The cancel also drops delayed calls on this
    /// object, including DisplayLine retries.
    /// </summary>
    public void HideMenu()
    {
        
        HideLines(position.centre, "", "");
        if (menuShown)
        {
            LeanTween.cancel(gameObject);
            LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo().setOnComplete(() =>
            {
            //Do after animation
     
            menuShown = false;
                waiting = false;

        });
        }
    }

    /// <summary>
    /// Fades the root canvas in without showing a line. menuShown becomes true only when the fade
    /// ends, and waiting is left as it is.
    /// </summary>
    public void ShowBackground ()
    {
        LeanTween.cancel(gameObject);
        LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo().setOnComplete(() =>
        {
        //Do after animation
 
        menuShown = true;

    });
    }

    /// <summary>
    /// Removes all panels but leaves the background visible.
    /// </summary>
    public void HideText()
    {
        HideLines(position.centre, "", "");
    }
    /// <summary>
    /// Fades a text in character by character. Later characters start later, so the fade rolls
    /// across the text.
    /// </summary>
    public IEnumerator AnimateVertexColors(TMP_Text m_TextComponent)
    {

        // Wait one frame so the text set just before is laid out when ForceMeshUpdate fills
        // textInfo.
        yield return null;

        m_TextComponent.ForceMeshUpdate();

        TMP_TextInfo textInfo = m_TextComponent.textInfo;

        int currentCharacter = 0;

        Color32[] newVertexColors; 

        Color32 c0 = m_TextComponent.color; ;

        int characterCount = textInfo.characterCount;

        // First hide every visible character by writing its own colour with alpha 0 into all four
        // vertices of its quad.
        for (int i = 0; i < textInfo.characterCount; i++)
        {
            int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
            newVertexColors = textInfo.meshInfo[materialIndex].colors32;
            int vertexIndex = textInfo.characterInfo[i].vertexIndex;


            
            if (textInfo.characterInfo[i].isVisible)
            {
                c0 = textInfo.characterInfo[i].color;
         
                c0.a = 0;


                newVertexColors[vertexIndex + 0] = c0;
                newVertexColors[vertexIndex + 1] = c0; 
                newVertexColors[vertexIndex + 2] = c0; 
                newVertexColors[vertexIndex + 3] = c0; 

                m_TextComponent.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
            }

            
        }

        
        


        currentCharacter = 0;
        int startingCharacterRange = currentCharacter;
        bool isRangeMax = false;

        while (!isRangeMax)
        {
            int characterCount2 = textInfo.characterCount;
            // Alpha added per tick is 255 / RolloverCharacterSpread in integer division, with a
            // minimum of 1. With the default 10 that is 25, so a character goes 0, 25 and on to
            // 250, then clamps to 255 on its 11th tick.
            byte fadeSteps = (byte)Mathf.Max(1, 255 / RolloverCharacterSpread);

            // Each tick raises every character from startingCharacterRange through
            // currentCharacter. Earlier characters have been raised more times, which gives the
            // staggered fade.
            for (int i = startingCharacterRange; i < currentCharacter + 1; i++)
            {
           
                // Invisible characters such as spaces have no quad to colour.
                if (!textInfo.characterInfo[i].isVisible)
                    continue;

                int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;

                newVertexColors = textInfo.meshInfo[materialIndex].colors32;

                int vertexIndex = textInfo.characterInfo[i].vertexIndex;

                

                byte alpha = (byte)Mathf.Clamp(newVertexColors[vertexIndex + 0].a + fadeSteps, 0, 255);
                newVertexColors[vertexIndex + 0].a = alpha;
                newVertexColors[vertexIndex + 1].a = alpha;
                newVertexColors[vertexIndex + 2].a = alpha;
                newVertexColors[vertexIndex + 3].a = alpha;

                // The tint is multiplied in again on every tick; the default white leaves the
                // colours unchanged.
                newVertexColors[vertexIndex + 0] *= ColorTint;
                newVertexColors[vertexIndex + 1] *= ColorTint;
                newVertexColors[vertexIndex + 2] *= ColorTint;
                newVertexColors[vertexIndex + 3] *= ColorTint;


                // startingCharacterRange grows by one each time a processed character reads 255 on
                // a pass. The coroutine ends when it equals the character count.
                if (alpha == 255)
                {
                    startingCharacterRange += 1;

                    if (startingCharacterRange == characterCount2)
                    {
                        m_TextComponent.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

                        m_TextComponent.ForceMeshUpdate();

                        currentCharacter = 0;
                        startingCharacterRange = 0;
                        isRangeMax = true;
                    }
                }
            }

       
            m_TextComponent.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

            // The front advances by (int)(FadeSpeed * deltaTime) characters. With FadeSpeed 1 and
            // a 60 fps frame that is 0, so the else branch adds one character per tick and stops
            // at the last index.
            if (currentCharacter + (int)(FadeSpeed * Time.deltaTime) < characterCount2)
            {
                currentCharacter += (int)(FadeSpeed * Time.deltaTime);
            }
            else
            {
                if (currentCharacter + 1 < characterCount2)
                {
                    currentCharacter++;
                }
            }
            // Real-time wait, so the fade keeps running when timeScale is 0. The wait is 0.25 -
            // 0.01 * FadeSpeed, for example 0.24 s at FadeSpeed 1.
            yield return new WaitForSecondsRealtime(0.25f - FadeSpeed*0.01f);
        }
    }
}
