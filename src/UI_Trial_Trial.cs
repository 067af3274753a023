/*
 * Shows a row of one to four trial cards and a fanned hand of player cards, with LeanTween driving
 * the fades, moves and flips. Show_Menu or Show_Menu_Invisible resets the shared lists and
 * counters, then calls Calculate_Trial_Spaces, which lays out one slot per card and schedules
 * Show_Trial_Card for each slot. Reset_Trial later swaps in a new card list and re-runs the
 * layout, and Close_Menu fades the panel and removes it through UI_Trial_Manager.
 * Display_Player_Card adds hand cards into eight numbered slots and evicts the oldest card once
 * the count has wrapped. The trialLock flag keeps layouts from overlapping, and the invisible flag
 * mutes sounds while the panel is hidden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Globalization;
using UnityEngine.Events;

public class UI_Trial_Trial : MonoBehaviour {

    /// <summary>
    /// Root of the panel. It needs a CanvasGroup and a RectTransform, whose alpha, scale and input
    /// flags the show and close methods animate and toggle.
    /// </summary>
    [SerializeField] GameObject AnimationParent;
    /// <summary>
    /// Animated back to zero position and zero X rotation on show. Its parent holds the hand slots
    /// used by Display_Player_Card, and evicted hand cards are reparented under it while they fade.
    /// </summary>
    [SerializeField] GameObject Background;
    /// <summary>
    /// Template slot for trial cards, which is also used as the first live slot. For that reason
    /// Calculate_Trial_Spaces replaces it with a fresh clone before the old slots are destroyed.
    /// </summary>
    [SerializeField] GameObject TrialSpace;
    /// <summary>
    /// Card prefab. The code expects child 3 to hold the art image at child 0, the frame image at
    /// child 1 and a CanvasGroup overlay at child 2.
    /// </summary>
    [SerializeField] GameObject cardRef;
    [SerializeField] TextMeshProUGUI title;
    /// <summary>
    /// Live slots in layout order; index i holds the card for trialCardList[i].
    /// </summary>
    List<GameObject> trialSpaces;
    int[] trialCardList;
    /// <summary>
    /// Hand cards placed since the last wrap. It is incremented before use, so the hand slots used
    /// are children 1 to 8 of Background's parent.
    /// </summary>
    int playerCardNum;
    /// <summary>
    /// Hand cards, oldest first; index 0 is the card evicted while clearLastCard is set.
    /// </summary>
    List<GameObject> Player_Cards;

    /// <summary>
    /// True for 2.3 s after a layout starts. Calculate_Trial_Spaces polls until it clears, so a new
    /// layout never starts over one that is still animating.
    /// </summary>
    public bool trialLock;

    /// <summary>
    /// Invoked 2 s after a layout starts, about when the trial cards turn face up.
    /// </summary>
    public UnityEvent OnNewTrial;
    /// <summary>
    /// Set once the hand wraps past eight cards. From then on each new hand card evicts the oldest
    /// one, until Remove_Player_Cards clears the flag.
    /// </summary>
    bool clearLastCard;
    private void Start() {
        
    }

    private void Update() {
        
    }
    /// <summary>
    /// True from Show_Menu or Show_Menu_Invisible until Close_Menu.
    /// </summary>
    public bool hasShown;
    /// <summary>
    /// While set, PlayTrialSound, both Display_Player_Card overloads, TrialCardSound and Close_Menu
    /// play no sound.
    /// </summary>
    public bool invisible;
    /// <summary>
    /// Starts a visible session: the lists and hand counter are reset, then the panel fades in from
    /// alpha 0 and scale 1.1. Because trialSpaces starts empty, Calculate_Trial_Spaces goes
    /// straight to its layout path instead of its clear pass.
    /// </summary>
    public void Show_Menu(int[] TrialCardID) {
        hasShown = true;
        invisible = false;
        playerCardNum = 0;
        trialSpaces = new List<GameObject>();
        Player_Cards = new List<GameObject>();

        trialCardList = TrialCardID;
        if(UI_Trial_Manager.me != null) UI_Trial_Manager.me.Trial_Side_Check();


        // Cancelling first keeps a close animation that is still running from fighting the new
        // fade-in.
        LeanTween.cancel(AnimationParent);
        LeanTween.cancel(Background);
        AnimationParent.GetComponent<CanvasGroup>().alpha = 0;

        AnimationParent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1);
        LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        LeanTween.scale(AnimationParent.GetComponent<RectTransform>(), Vector3.one, 2).setEaseOutExpo();
        // Background returns to the origin and to upright from wherever it was left.
        LeanTween.move(Background.GetComponent<RectTransform>(), Vector3.zero, 2).setEaseOutExpo();
        LeanTween.rotateX(Background, 0, 1).setEaseOutExpo();

        AnimationParent.GetComponent<CanvasGroup>().interactable = true;
        AnimationParent.GetComponent<CanvasGroup>().blocksRaycasts = true;

        GetComponent<Text_Resrouces>().Get_String("TrialText", "MENU_TRIAL_TITLE", title);
        

        Calculate_Trial_Spaces();
        AudioControlSystem.SFXSwitchBoard("TrialCardElementAppear", "Trial");
    }

    /// <summary>
    /// Runs the same reset and layout as Show_Menu, but the panel stays transparent and ignores
    /// input.
    /// </summary>
    public void Show_Menu_Invisible(int[] TrialCardID) {
        hasShown = true;
        invisible = true;
        playerCardNum = 0;
        trialSpaces = new List<GameObject>();
        Player_Cards = new List<GameObject>();

        trialCardList = TrialCardID;
        if (UI_Trial_Manager.me != null) UI_Trial_Manager.me.Trial_Side_Check();
        AnimationParent.GetComponent<CanvasGroup>().alpha = 0;
        AnimationParent.GetComponent<CanvasGroup>().interactable = false;
        AnimationParent.GetComponent<CanvasGroup>().blocksRaycasts = false;
        Calculate_Trial_Spaces();
    }

    /// <summary>
    /// When slots already exist, this works in two passes: the first fades and destroys the old
    /// slots and calls itself again after 0.4 s, and the second lays out fresh slots. Example:
    /// Reset_Trial with three old slots fades them over 0.3 s, then 0.4 s later places new slots
    /// for the new list.
    /// </summary>
    void Calculate_Trial_Spaces() {
        // While another layout holds the lock, retry every 0.1 s instead of overlapping it.
        if (trialLock) {
            LeanTween.delayedCall(gameObject, 0.1f, () => Calculate_Trial_Spaces());
            return;
        }
        // Drops any other pending retry or delayed call tied to this object, including
        // Show_Trial_Card and OnNewTrial calls from an earlier layout.
        LeanTween.cancel(gameObject);

        if (trialSpaces.Count != 0) //Something already exsiting in there room?
        {

            // TrialSpace is itself trialSpaces[0] and is about to be destroyed, so a hidden clone
            // becomes the new template first.
            GameObject TrialSpaceTemp = Instantiate(TrialSpace);
            TrialSpaceTemp.transform.SetParent(TrialSpace.transform.parent, false);
            TrialSpaceTemp.GetComponent<CanvasGroup>().alpha = 0;
            // Child 1 is the card Show_Trial_Card placed under the old slot; it is destroyed on
            // the copy so the template carries no card.
            if (TrialSpaceTemp.transform.childCount > 1)
                Destroy(TrialSpaceTemp.transform.GetChild(1).gameObject);//destory card. it gets moved when we spawn another card
            TrialSpace = TrialSpaceTemp;

            for (int i = 0; i < trialSpaces.Count; i++) {
                LeanTween.alphaCanvas(trialSpaces[i].GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo().setDestroyOnComplete(true);
            }
            trialSpaces.Clear();
            // 0.4 s gives the 0.3 s fades time to finish before the second pass starts.
            LeanTween.delayedCall(gameObject, 0.4f, () => Calculate_Trial_Spaces());
            return;
        }
        // The 2.3 s lock outlasts the 2 s OnNewTrial call and the card flips scheduled below.
        trialLock = true;
        LeanTween.cancel(gameObject);
        LeanTween.delayedCall(gameObject, 2.3f, () => { trialLock = false; });

        // Duplicate base cards are removed before the count picks a layout, so the number of slots
        // matches the cleaned list.
        trialCardList = CleanTrialList(trialCardList);

        // Slot x positions: one card at 0; two at -200 and 200; three at -350, 350 and 0; four at
        // -175, 175, -525 and 525. Show_Trial_Card matches these exact values to pick a turn
        // angle, so a change here needs the same change there.
        if (trialCardList.Length == 1) {
            trialSpaces.Add(TrialSpace);
            TrialSpace.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 10, 0);
        }
        else if (trialCardList.Length == 2) {
            GameObject trial1 = Instantiate(TrialSpace);
            trial1.transform.SetParent(TrialSpace.transform.parent.transform, false);
            TrialSpace.GetComponent<RectTransform>().anchoredPosition = new Vector3(-200, 10, 0);
            trial1.GetComponent<RectTransform>().anchoredPosition = new Vector3(200, 10, 0);
            trialSpaces.Add(TrialSpace);
            trialSpaces.Add(trial1);
        }
        else if (trialCardList.Length == 3) {
            GameObject trial1 = Instantiate(TrialSpace);
            GameObject trial2 = Instantiate(TrialSpace);
            trial1.transform.SetParent(TrialSpace.transform.parent.transform, false);
            trial2.transform.SetParent(TrialSpace.transform.parent.transform, false);

            TrialSpace.GetComponent<RectTransform>().anchoredPosition = new Vector3(-350, 10, 0);
            trial1.GetComponent<RectTransform>().anchoredPosition = new Vector3(350, 10, 0);
            trial2.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 10, 0);

            trialSpaces.Add(TrialSpace);
            trialSpaces.Add(trial1);
            trialSpaces.Add(trial2);
        }
        else if (trialCardList.Length == 4) {
            GameObject trial1 = Instantiate(TrialSpace);
            GameObject trial2 = Instantiate(TrialSpace);
            GameObject trial3 = Instantiate(TrialSpace);
            trial1.transform.SetParent(TrialSpace.transform.parent.transform, false);
            trial2.transform.SetParent(TrialSpace.transform.parent.transform, false);
            trial3.transform.SetParent(TrialSpace.transform.parent.transform, false);
            TrialSpace.GetComponent<RectTransform>().anchoredPosition = new Vector3(-175, 10, 0);
            trial1.GetComponent<RectTransform>().anchoredPosition = new Vector3(175, 10, 0);
            trial2.GetComponent<RectTransform>().anchoredPosition = new Vector3(-525, 10, 0);
            trial3.GetComponent<RectTransform>().anchoredPosition = new Vector3(525, 10, 0);
            trialSpaces.Add(TrialSpace);
            trialSpaces.Add(trial1);
            trialSpaces.Add(trial2);
            trialSpaces.Add(trial3);
        }

        // Each slot pops in from scale 1.2 and alpha 0.
        for (int i = 0; i < trialCardList.Length; i++) {
            trialSpaces[i].GetComponent<CanvasGroup>().alpha = 0;
            trialSpaces[i].GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1);
            LeanTween.scale(trialSpaces[i].GetComponent<RectTransform>(), Vector3.one, 1.0f).setEaseOutExpo();
            LeanTween.alphaCanvas(trialSpaces[i].GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();
        }

        // cardID and space are copied into locals, so each delayed lambda keeps its own values
        // rather than the shared loop counter.
        for (int i = 0; i < trialCardList.Length; i++) {
            int cardID = trialCardList[i];
            GameObject space = trialSpaces[i];
            LeanTween.delayedCall(gameObject, 1, () => { Show_Trial_Card(cardID, space); });
        }
        // This delayed call is not tied to gameObject, so the cancels on gameObject at the start
        // of a later pass do not stop it.
        LeanTween.delayedCall(1f, () => { PlayTrialSound(); });
        
        LeanTween.delayedCall(gameObject, 2f, () => { OnNewTrial.Invoke(); Debug.Log("new Trial Reset done"); });
    }

    void PlayTrialSound() {
            if(!invisible)
        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_Trial_Card_Place");
    }

    /// <summary>
    /// Builds one trial card under a slot and runs its reveal on timers tied to the card. The card
    /// appears showing its back, turns from 0.7 s, swaps to its front images at 1 s and turns back
    /// to Y 0. Cancelling tweens on the card stops the whole sequence.
    /// </summary>
    public void Show_Trial_Card(int cardID, GameObject space) {
        GameObject card = Instantiate(cardRef);
        card.SetActive(true);
        card.transform.SetParent(space.transform, false);
        card.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
        // The back image goes into the frame image, while the art image stays hidden until the
        // swap.
        UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.backside), card.transform.GetChild(3).GetChild(1).GetComponent<Image>());
        card.transform.GetChild(3).GetChild(0).GetComponent<Image>().enabled = false;
        card.GetComponent<CanvasGroup>().alpha = 0;
        card.GetComponent<RectTransform>().localScale = new Vector3(1.3f, 1.3f, 1);
        LeanTween.scale(card.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(card.GetComponent<CanvasGroup>(), 1, 0.3f).setEaseOutExpo();

        float spaceX;
        spaceX = space.GetComponent<RectTransform>().anchoredPosition.x;
        // Exact float compares work because Calculate_Trial_Spaces sets these x values literally.
        // Each slot gets its own turn angle, and any other x turns to 90 like the centre slot.
        if (spaceX == 0)
            LeanTween.delayedCall(card, 0.7f, () => {
                LeanTween.rotateY(card, 90, 0.3f).setEaseOutExpo();
            });
        else if (spaceX == 200)
            LeanTween.delayedCall(card, 0.7f, () => {
                LeanTween.rotateY(card, 101.92f, 0.3f).setEaseOutExpo();
            });
        else if (spaceX == -200)
            LeanTween.delayedCall(card, 0.7f, () => {
                LeanTween.rotateY(card, 77.9f, 0.3f).setEaseOutExpo();
            });
        else if (spaceX == 350)
            LeanTween.delayedCall(card, 0.7f, () => {
                LeanTween.rotateAround(card, Vector3.down, -110.4f, 0.3f).setEaseOutExpo();
            });
        else if (spaceX == -350)
            LeanTween.delayedCall(card, 0.7f, () => {
                LeanTween.rotateAround(card, Vector3.up, 69.4f, 0.3f).setEaseOutExpo();
            });
        else if (spaceX == -175)
            LeanTween.delayedCall(card, 0.7f, () => {
                LeanTween.rotateY(card, 79.43f, 0.3f).setEaseOutExpo();
            });
        else if (spaceX == 175)
            LeanTween.delayedCall(card, 0.7f, () => {
                LeanTween.rotateY(card, 100.53f, 0.3f).setEaseOutExpo();
            });
        else if (spaceX == -525)
            LeanTween.delayedCall(card, 0.7f, () => {
                LeanTween.rotateY(card, 60.73f, 0.3f).setEaseOutExpo();
            });
        else if (spaceX == 525)
            LeanTween.delayedCall(card, 0.7f, () => {
                LeanTween.rotateY(card, 119.3f, 0.3f).setEaseOutExpo();
            });
        else
            LeanTween.delayedCall(card, 0.7f, () => {
                LeanTween.rotateY(card, 90, 0.3f).setEaseOutExpo();
            });

        // Every step below fires at 1 s, as the 0.3 s turn started at 0.7 s ends, so the image
        // swap happens at the end of that turn.
        LeanTween.delayedCall(card, 1, () => {
            card.transform.GetChild(3).GetChild(0).GetComponent<Image>().enabled = true;
        });
        // IDs above 49 use the energy frame and Get_Energy_File, and the rest use the spell frame
        // and Get_Spell_File. For example, 57 loads energy art and 23 loads spell art.
        if (cardID > 49) {
            LeanTween.delayedCall(card, 1, () => {
                UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.energy), card.transform.GetChild(3).GetChild(1).GetComponent<Image>());
            });
            LeanTween.delayedCall(card, 1, () => {
                UpdateImageAsync(Resource_Master.Get_Energy_File(cardID), card.transform.GetChild(3).GetChild(0).GetComponent<Image>());
            });
        }
        else {
            LeanTween.delayedCall(card, 1, () => {
                UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.spell), card.transform.GetChild(3).GetChild(1).GetComponent<Image>());
            });
            LeanTween.delayedCall(card, 1, () => {
                UpdateImageAsync(Resource_Master.Get_Spell_File(cardID), card.transform.GetChild(3).GetChild(0).GetComponent<Image>());
            });
        }
        // The overlay at child 2 jumps to full alpha, then fades out over 2 s.
        LeanTween.delayedCall(card, 1, () => {
            card.transform.GetChild(3).GetChild(2).GetComponent<CanvasGroup>().alpha = 1;
        });
        LeanTween.delayedCall(card, 1f, () => {
            LeanTween.alphaCanvas(card.transform.GetChild(3).GetChild(2).GetComponent<CanvasGroup>(), 0, 2).setEaseOutExpo();
        });
        // flip front side
        LeanTween.delayedCall(card, 1f, () => {
            LeanTween.rotateY(card, 0, 0.3f).setEaseOutQuad();

        });

    }

    /// <summary>
    /// Keeps one card per base ID, lets the last one in the list win, and preserves the order of
    /// the kept cards. The base is the ID minus every digit after its first, with a further 40
    /// taken off at 50 and above, so 57 and 12 share base 10. Example: [12, 23, 15] gives bases 10,
    /// 20 and 10; scanning from the end keeps 15 and 23 and skips 12, and reversing yields [23,
    /// 15].
    /// </summary>
    public int[] CleanTrialList(int[] TiralCardID) {
        List<int> tiralList = new List<int>();

        List<int> cardVariationList = new List<int>(); //List of all base cards. 
        for (int i = TiralCardID.Length - 1; i >= 0; i--) {
            var cardIDAsString = TiralCardID[i].ToString();
            // A fixed culture keeps the parse independent of the device locale.
            int variation = int.Parse(cardIDAsString.Substring(1, cardIDAsString.Length - 1), new CultureInfo("en-US"));
            int cardID = TiralCardID[i] - variation;

            //fix for when we have variant cards
            if (cardID >= 50) cardID -= 40;

            if (!cardVariationList.Contains(cardID)) {
                tiralList.Add(TiralCardID[i]);
                cardVariationList.Add(cardID);
            }
        }
        // With an empty result, the input array is returned unchanged.
        if (tiralList.Count > 0) {
            tiralList.Reverse();
            TiralCardID = tiralList.ToArray();
        }


        if (TiralCardID.Length > 4) {
            Debug.LogError("We've somehow ended up with more than 4 cards in the Trial Stage, dropping the first element from display.");
            tiralList.Reverse();
            tiralList.RemoveAt(0);
            TiralCardID = tiralList.ToArray();
        }
        return TiralCardID;
    }

    /// <summary>
    /// Requires Show_Menu or Show_Menu_Invisible first, since trialCardList is null until then.
    /// Player cards are faded out, and the layout runs its clear pass because slots already exist.
    /// </summary>
    public void Reset_Trial(int[] TrialCardID) {
        if(trialCardList == null) {
            Debug.LogError("menu not open");
            return;
        }
        trialCardList = TrialCardID;
        Remove_Player_Cards();
        Calculate_Trial_Spaces();
    }

    /// <summary>
    /// Places one hand card in the next of eight slots under Background's parent. It flies in from
    /// 500 below for odd counts and from 500 above for even ones, rotating to the slot's angle.
    /// Example: the ninth call wraps the count to 0, sets clearLastCard, evicts Player_Cards[0] and
    /// reuses slot 1.
    /// </summary>
    public void Display_Player_Card(int cardID) {

        // Refuses when the manager exists but no longer lists this menu.
        if(UI_Trial_Manager.me != null && UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Trial) == null) {
            Debug.LogError("menu not open");
            return;
        }

        GameObject HanedParent = Background.transform.parent.gameObject;

        if (playerCardNum >= 8) { playerCardNum = 0; clearLastCard = true; } // Clear through all the avaible cards (8 seams plenti)

        // The evicted card keeps its world position when reparented, and its own tweens are
        // cancelled before a fade that destroys it.
        if (clearLastCard) {
            GameObject tempRef;
            tempRef = Player_Cards[0];
            Player_Cards.RemoveAt(0);
            if (tempRef != null) {
                tempRef.transform.SetParent(Background.transform, true);
                LeanTween.cancel(tempRef);
                LeanTween.alphaCanvas(tempRef.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo().setOnComplete(() => {Destroy(tempRef);});
            }

        }
        playerCardNum++;
        GameObject GroupSpace = Instantiate(cardRef);
        GroupSpace.GetComponent<CanvasGroup>().alpha = 1.0f;
        GroupSpace.transform.SetParent(HanedParent.transform, false);

        if (playerCardNum % 2 > 0) {
            GroupSpace.GetComponent<RectTransform>().anchoredPosition = new Vector3(0.0f, -500, 0.0f);
            LeanTween.move(GroupSpace.GetComponent<RectTransform>(), HanedParent.transform.GetChild(playerCardNum).GetComponent<RectTransform>().anchoredPosition, 0.5f).setEaseOutExpo();
            LeanTween.rotateLocal(GroupSpace, HanedParent.transform.GetChild(playerCardNum).localEulerAngles, 0.5f).setEaseOutExpo();
        }
        else {
            GroupSpace.GetComponent<RectTransform>().anchoredPosition = new Vector3(0.0f, 500, 0.0f);
            LeanTween.move(GroupSpace.GetComponent<RectTransform>(), HanedParent.transform.GetChild(playerCardNum).GetComponent<RectTransform>().anchoredPosition, 0.5f).setEaseOutExpo();
            LeanTween.rotateLocal(GroupSpace, HanedParent.transform.GetChild(playerCardNum).localEulerAngles, 0.5f).setEaseOutExpo();
        }
        // Uses the same energy-or-spell split on cardID as Show_Trial_Card.
        if (cardID > 49) {
            UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.energy), GroupSpace.transform.GetChild(3).GetChild(1).GetComponent<Image>());
            UpdateImageAsync(Resource_Master.Get_Energy_File(cardID), GroupSpace.transform.GetChild(3).GetChild(0).GetComponent<Image>());
        }
        else {
            UpdateImageAsync(Resource_Master.Get_Card_File(Resource_Master.CardType.spell), GroupSpace.transform.GetChild(3).GetChild(1).GetComponent<Image>());
            UpdateImageAsync(Resource_Master.Get_Spell_File(cardID), GroupSpace.transform.GetChild(3).GetChild(0).GetComponent<Image>());
        }
        Player_Cards.Add(GroupSpace);
        if (!invisible) {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_TrialCardElement_ShuffleEnd");
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_IdentityCards_Appear");
        }
    }

    /// <summary>
    /// Takes the frame type and energy element directly, skips the open-menu check, and adds a
    /// random Z tilt. The int form of Random.Range returns -7 to 6, so a slot at 10 degrees ends
    /// between 3 and 16.
    /// </summary>
    public void Display_Player_Card(int variation, Resource_Master.CardType type, Resource_Master.EnergyElement element) {
        GameObject HanedParent = Background.transform.parent.gameObject;

        if (playerCardNum >= 8) { playerCardNum = 0; clearLastCard = true; } // Clear through all the avaible cards (8 seams plenti)

        if (clearLastCard) {
            GameObject tempRef;
            tempRef = Player_Cards[0];
            Player_Cards.RemoveAt(0);
            if (tempRef != null) {
                tempRef.transform.SetParent(Background.transform, true);
                LeanTween.cancel(tempRef);
                LeanTween.alphaCanvas(tempRef.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo().setOnComplete(() => { Destroy(tempRef); });
            }

        }
        playerCardNum++;
        GameObject GroupSpace = Instantiate(cardRef);
        GroupSpace.GetComponent<CanvasGroup>().alpha = 1;
        GroupSpace.transform.SetParent(HanedParent.transform, false);
        Vector3 rot = HanedParent.transform.GetChild(playerCardNum).localEulerAngles;
        rot.z += Random.Range(-7, 7);
        if (playerCardNum % 2 > 0) {
            GroupSpace.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, -500, 0);
            LeanTween.move(GroupSpace.GetComponent<RectTransform>(), HanedParent.transform.GetChild(playerCardNum).GetComponent<RectTransform>().anchoredPosition, 0.5f).setEaseOutExpo();
            LeanTween.rotateLocal(GroupSpace, rot, 0.5f).setEaseOutExpo();
        }
        else {
            GroupSpace.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 500, 0);
            LeanTween.move(GroupSpace.GetComponent<RectTransform>(), HanedParent.transform.GetChild(playerCardNum).GetComponent<RectTransform>().anchoredPosition, 0.5f).setEaseOutExpo();
            LeanTween.rotateLocal(GroupSpace, rot, 0.5f).setEaseOutExpo();
        }
        UpdateImageAsync(Resource_Master.Get_Card_File(type), GroupSpace.transform.GetChild(3).GetChild(1).GetComponent<Image>());
        UpdateImageAsync(Resource_Master.Get_Energy_File(element, variation), GroupSpace.transform.GetChild(3).GetChild(0).GetComponent<Image>());
        Player_Cards.Add(GroupSpace);
        if (!invisible) {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_TrialCardElement_ShuffleEnd");
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_IdentityCards_Appear");
        }
    }

    /// <summary>
    /// Fades and destroys every tracked hand card over 0.3 s, then resets the counter and the
    /// eviction flag, so the next card lands in slot 1 without evicting.
    /// </summary>
    void Remove_Player_Cards() {
        for(int i = 0; i < Player_Cards.Count; i++) {
            var playerCard = Player_Cards[i];
            if(playerCard != null) {
                LeanTween.cancel(playerCard);
                LeanTween.alphaCanvas(playerCard.GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo().setDestroyOnComplete(true);
            }
        }
        Player_Cards = new List<GameObject>();
        clearLastCard = false;
        playerCardNum = 0;
    }

    /// <summary>
    /// Waits 0.7 s, the delay before trial cards start turning, then plays the flip sound.
    /// </summary>
    IEnumerator TrialCardSound() {
        yield return new WaitForSeconds(0.7f);
        if(!invisible)
        AudioControlSystem.SFXSwitchBoard("IdentityCardsFlip", "Trial");
    }

    /// <summary>
    /// Clears hasShown at once and blocks input during the 0.5 s fade and scale-up.
    /// UI_Trial_Manager is asked to remove the menu only when the scale tween completes.
    /// </summary>
    public void Close_Menu() {
        hasShown = false;
        LeanTween.cancel(AnimationParent);
        LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
        LeanTween.scale(AnimationParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), 0.5f).setEaseOutExpo().setOnComplete(()=> {
            UI_Trial_Manager.me.Remove_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Trial);
        });
        AnimationParent.GetComponent<CanvasGroup>().interactable = false;
        AnimationParent.GetComponent<CanvasGroup>().blocksRaycasts = false;
        if (!invisible) {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_IdentityCards_Flip_1");
        }
    }

    /// <summary>
    /// Same as Close_Menu, and runs action after the menu is removed.
    /// </summary>
    public void Close_Menu(UnityAction action) {
        hasShown = false;
        LeanTween.cancel(AnimationParent);
        LeanTween.alphaCanvas(AnimationParent.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
        LeanTween.scale(AnimationParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), 0.5f).setEaseOutExpo().setOnComplete(() => {
            UI_Trial_Manager.me.Remove_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Trial);
            action.Invoke();
        });
        AnimationParent.GetComponent<CanvasGroup>().interactable = false;
        AnimationParent.GetComponent<CanvasGroup>().blocksRaycasts = false;
        if (!invisible) {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_IdentityCards_Flip_1");
        }
    }
    /// <summary>
    /// Loads sprite by name and assigns it to img. When trialCaching is on, a cache hit is assigned
    /// at once with no fade; otherwise the load is awaited and the colour tweens from black to
    /// white over 0.1 s. Being async void, it lets callers continue before the sprite arrives.
    /// </summary>
    private async void UpdateImageAsync(string sprite, Image img) {
  

        if (Resource_Master.trialCaching && Resource_Master.imageCache.ContainsKey(sprite)) {
            img.sprite = Resource_Master.imageCache[sprite];
            return;
        }

        var spriteLoad = Resource_Master.Get_Graphic(sprite);

        // An image with no sprite yet is blacked out, so nothing shows before the sprite arrives.
        if (img.sprite == null)
            img.color = Color.black;
        img.sprite = await spriteLoad;

        LeanTween.value(img.gameObject, 0.0f, 1.0f, 0.1f).setOnUpdate((float val) => {
            img.color = Color.Lerp(Color.black, Color.white, val);
        }).setEaseOutExpo();

    }

}
