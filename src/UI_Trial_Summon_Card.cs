/*
 * Displays one summon card in a trial UI, along with a stack of entries showing which players have
 * submitted to it. Init rebuilds that stack from the parent's Get_Player_List. For non-deck cards
 * it also shows a cooldown label taken from Trial_Cooldown_Manager. MakeSelected and Deselect are
 * called from outside and animate the stack in or out. Clicking an unselected card asks the parent
 * to jump to it. Clicking a selected non-deck card writes cardID into the shared SummonID value
 * and raises SummonEvent. Child i+1 of SubmissionParent belongs to players[i], so child 0 is never
 * an entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_Trial_Summon_Card : MonoBehaviour
{
    public int cardID;

    UI_Trial_Summon parent;

    [SerializeField] GameObject SubmissionParent;
    [SerializeField] GameObject SubmissionObjectRef;

    [SerializeField] CanvasGroup energyLeftParent;
    [SerializeField] TextMeshProUGUI energyLeft;

    [SerializeField] CanvasGroup cooldownParent;
    [SerializeField] TextMeshProUGUI cooldownLeft;

    [SerializeField] PlayerList_Reference PlayersInGame;

    List<int> players;
    bool isSelected;
    bool isDeck;

    bool clickLock;
    /// <summary>
    /// Id of the delayed call that releases clickLock, kept so a newer selection can cancel it.
    /// </summary>
    int clickTween;

    public EventInstance clickEvent;
    public Int_Reference clickedSummonID;

    private void Start()
    {
        PlayersInGame = System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame");
        clickEvent = System_Scriptable_Data_Library.instance.Get_Event_Data("SummonEvent");
        clickedSummonID = System_Scriptable_Data_Library.instance.Get_Int("SummonID");

        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void Init(int cardID, UI_Trial_Summon parent, bool isDeck)
    {
        this.isDeck = isDeck;

        this.cardID = cardID;
        this.parent = parent;
        isSelected = false;
        players = new List<int>();

        // A null result means the card starts with no submissions.
        int[] startingPlayers = parent.Get_Player_List(cardID);

        if (startingPlayers != null)
            foreach (int i in startingPlayers)
                Add_Player(i);

        if (!isDeck)
        {
            int OffCooldown = Trial_Cooldown_Manager.instance.GetOffCooldown(cardID);


            // -1 hides the cooldown label. A positive value such as 2 shows "2 <sprite=33>", and 0
            // shows the sprite alone.
            if (OffCooldown != -1)
            {
                cooldownParent.alpha = 1;

                if (OffCooldown > 0)
                    cooldownLeft.text = OffCooldown.ToString() + " <sprite=33>";
                else
                    cooldownLeft.text = "<sprite=33>";
            }
        }
    }

    public void MakeSelected()
    {
        isSelected = true;
        Show_Submissions();
        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_ProfileIcon_Select_Play");

        // Blocks the summon click for 0.5 seconds after selection, so a quick second click does
        // not summon at once.
        clickLock = true;

        if (clickTween != -1)
            LeanTween.cancel(clickTween);

        clickTween = LeanTween.delayedCall(0.5f, () =>
        {
            clickLock = false;
        }).id;
    }

    public void Deselect()
    {
        isSelected = false;
        Hide_Submissions();
    }

    public void OnClick()
    {
        if (!isSelected)
        {
            parent.Jump_To_Hero(cardID);
            return;
        }

        // Deck cards never raise the summon event.
        if (isDeck || clickLock)
            return;

        // Child 1 of the card fades in and dips to y -260, then settles back at -250 when the
        // first move ends.
        LeanTween.cancel(transform.GetChild(1).gameObject);

        LeanTween.alphaCanvas(transform.GetChild(1).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        LeanTween.moveY(transform.GetChild(1).GetComponent<RectTransform>(), -260, 0.2f).setEaseOutExpo().setOnComplete(() =>
        {
            LeanTween.moveY(transform.GetChild(1).GetComponent<RectTransform>(), -250, 0.2f).setEaseOutExpo();
        });

        // The ID is written before the event fires so listeners read this card's ID.
        clickedSummonID.value = cardID;
        clickEvent.value.Invoke();
    }

    public void Show_Submissions()
    {
        LeanTween.cancel(SubmissionParent);

        LeanTween.move(SubmissionParent.GetComponent<RectTransform>(), new Vector3(90, 90, 0), 0.5f).setEaseOutExpo();
        LeanTween.scale(SubmissionParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), 0.5f).setEaseOutExpo();

        // Only the name label (child 1) of each entry fades, while the whole stack moves and grows
        // to 1.1 scale.
        for (int i = 0; i < players.Count; i++)
        {
            LeanTween.cancel(SubmissionParent.transform.GetChild(i + 1).gameObject);

            LeanTween.alphaCanvas(SubmissionParent.transform.GetChild(i + 1).GetChild(1).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        }
    }

    public void Hide_Submissions()
    {
        LeanTween.cancel(SubmissionParent);

        LeanTween.move(SubmissionParent.GetComponent<RectTransform>(), new Vector3(95, 105, 0), 0.5f).setEaseOutExpo();
        LeanTween.scale(SubmissionParent.GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();

        for (int i = 0; i < players.Count; i++)
        {
            LeanTween.cancel(SubmissionParent.transform.GetChild(i + 1).gameObject);

            LeanTween.alphaCanvas(SubmissionParent.transform.GetChild(i + 1).GetChild(1).GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
        }
    }

    public void Add_Player(int playerID)
    {
        // Fetched again on each call, so the lookup does not depend on Start having already run.
        PlayersInGame = System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame");

        // Rejects duplicates and allows at most five entries: at a count of 4 a fifth is still
        // added, and at 5 the call returns.
        if (!(!players.Contains(playerID) && players.Count <= 4))
            return;

        PlayerInfo info = null;
        // Matching compares the ID's string form with info.id, and the last match wins. With no
        // match, info stays null and the raw ID is shown as the name.
        foreach (PlayerInfo infoBuffer in PlayersInGame.value)
            if (playerID.ToString() == infoBuffer.id)
                info = infoBuffer;

        SubmissionParent.GetComponent<CanvasGroup>().alpha = 1;
        // Turning off raycast blocking keeps the stack from catching clicks meant for the card.
        SubmissionParent.GetComponent<CanvasGroup>().blocksRaycasts = false;

        GameObject ss = GameObject.Instantiate(SubmissionObjectRef);
        ss.transform.SetParent(SubmissionParent.transform, false);

        ss.SetActive(true);

        players.Add(playerID);

        if (info != null)
        {
            if (info._Dark_DO_NOT_USE == false)
            {
                UpdateImageAsync(Resource_Master.Get_Graphic(info.Icon), ss.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>());
            }
            else
            {
                // Builds the alternate icon by adding one to the middle part, so "icon_3_x"
                // becomes "icon_4_x". The name needs at least three underscore parts and a numeric
                // second part, or Split, Parse or indexing throws.
                string[] buffer = info.Icon.Split('_');
                buffer[1] = (int.Parse(buffer[1], new CultureInfo("en-US")) + 1).ToString();

                UpdateImageAsync(Resource_Master.Get_Graphic(buffer[0] + "_" + buffer[1] + "_" + buffer[2]), ss.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>());
            }

            ss.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = info.name;
        }
        else
        {
            ss.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = playerID.ToString();
        }

        // After the add, players.Count equals the new entry's child index, because child 0 is not
        // an entry.
        LeanTween.alphaCanvas(SubmissionParent.transform.GetChild(players.Count).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();

        if (isSelected)
            Show_Submissions();
    }

    public void Remove_Player(int playerID)
    {
        // Entries are faded and destroyed here; the ID leaves players and the entry is detached
        // while it fades, so later indexes no longer count it.
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] == playerID)
            {
                // Stops any running fade-in before the 0.3 second fade-out that destroys the
                // entry.
                LeanTween.cancel(SubmissionParent.transform.GetChild(i + 1).gameObject);
                LeanTween.alphaCanvas(SubmissionParent.transform.GetChild(i + 1).GetComponent<CanvasGroup>(), 0, 0.3f).setEaseOutExpo().setDestroyOnComplete(true);
                SubmissionParent.transform.GetChild(i + 1).SetParent(SubmissionParent.transform.parent, true);
                players.RemoveAt(i);
                break;
            }
        }
    }

    void Debug_Add_Energy()
    {
        GameObject ss = GameObject.Instantiate(SubmissionObjectRef);
        ss.transform.SetParent(SubmissionParent.transform, false);
        ss.SetActive(true);

        players.Add(1);
        // Uses the same count-equals-child-index mapping as Add_Player, with a fixed ID of 1.
        LeanTween.alphaCanvas(SubmissionParent.transform.GetChild(players.Count).GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
    }

    public void UpdateEnergyLeft(int value, bool highlighted)
    {
        // The label becomes visible on the first update and stays visible afterwards.
        if (energyLeftParent.alpha < 1)
        {
            energyLeftParent.alpha = 1;
        }
        energyLeft.text = value.ToString();

    }


    /// <summary>
    /// Runs as async void, so callers do not wait for it and get no exceptions back from the sprite
    /// task.
    /// </summary>
    async void UpdateImageAsync(Task<Sprite> task, Image img)
    {
        if (img.sprite == null)
        {
            // An empty image turns black while loading, so the fade below starts from black.
            img.color = new Color(0, 0, 0);
        }
        img.sprite = await task;
        // Fades the tint from black to white over 0.1 seconds once the sprite arrives.
        LeanTween.value(img.gameObject, 0, 1, 0.1f).setOnUpdate((float val) =>
        {
            img.color = Color.Lerp(new Color(0, 0, 0), new Color(1, 1, 1), val);
        }).setEaseOutExpo();
    }
}
