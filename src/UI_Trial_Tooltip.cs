/*
 * Shows a tooltip panel for a hero and an action, fading and scaling it with LeanTween and filling
 * it with localized text. Show_Panel runs the opening animation only when the panel is not already
 * displayed. If a hide is still running, Show_Panel instead retries itself every 0.05 s. The
 * positioned overload first moves the panel beside a given rect, then hands off to the plain
 * overload. Every show and every UpdateText call ends in SetText, which picks the title,
 * description and prompt, then toggles and fills the cost and name groups. The three tween ids and
 * the isDisplayed and isHiding flags are shared by show and hide, so each new call can cancel the
 * tweens an earlier call left running.
 */
using System;
using UnityEngine;
using TMPro;

public class UI_Trial_Tooltip : MonoBehaviour
{
    /// <summary>
    /// SetText's switch reads this value to decide which of CostGroup and NameGroup are visible,
    /// which prompt key is loaded, and which pair of cost labels is filled.
    /// </summary>
    public enum Action
    {
        noAction,
        summonAddEnergy,
        summonReady,
        summonNoEnergy,
        heroAddEnergy,
        heroAddAbility,
        heroAddPasive,
        heroNoEnergy,
        heroNoPassive,
        heroNoAbility,
        heroCancelAbility,
        heroCancelNoEnergy,
        heroAddDiminish,
        heroTurnDiminish,
        heroNoDiminish,
        godAddLocked,
        godNoLocked,
        godAddFlipped,
        godNoFlipped,
        heroMatDisabled,
        heroOnCoolNoEnergy,
        heroOnCool
    }

    /// <summary>
    /// LeanTween ids of the last retry, fade and scale tweens; -1 means no id has been stored yet,
    /// so there is nothing to cancel.
    /// </summary>
    int delayTween = -1;
    int alphaTween = -1;
    int scaleTween = -1;

    /// <summary>
    /// Title and description labels are filled from the hero's data; tooltipText receives the
    /// action prompt.
    /// </summary>
    [SerializeField] TextMeshProUGUI title;
    [SerializeField] TextMeshProUGUI description;
    [SerializeField] TextMeshProUGUI tooltipText;
    /// <summary>
    /// CostGroup's child 0 and child 2 are labels, and child 1's nested grandchild shows the
    /// number; NameGroup's child 0 is the player name label, and the group carries its own Image
    /// background. Both groups are shown or hidden through their CanvasGroup alpha.
    /// </summary>
    [SerializeField] GameObject CostGroup;
    [SerializeField] GameObject NameGroup;

    /// <summary>
    /// These references are replaced in Start by lookups from the shared data library, so inspector
    /// values only matter before Start runs.
    /// </summary>
    [SerializeField] Int_Reference DataBaseId;
    [SerializeField] PlayerList_Reference PlayersInGame;
    /// <summary>
    /// Filled lazily in SetText by matching DataBaseId against PlayersInGame, the first time a name
    /// group is shown while this player's name is empty.
    /// </summary>
    [SerializeField] PlayerInfo currentPlayer;
    [SerializeField] String_Reference heroString;

    /// <summary>
    /// Hero most recently passed to SetText; Hide_Panel(hero) compares against it.
    /// </summary>
    MainMenuHeroScoll.Heroes currentHero;
    /// <summary>
    /// True from the start of the opening animation until Hide_Panel; while it is true, Show_Panel
    /// skips the animation and only refreshes text.
    /// </summary>
    bool isDisplayed;
    /// <summary>
    /// True for 0.3 s after Hide_Panel starts the fade-out; during that window Show_Panel defers
    /// itself instead of opening.
    /// </summary>
    bool isHiding;

    /// <summary>
    /// Binds the shared database id, player list and hero text table by their library keys, so
    /// every tooltip reads the same values as the rest of the game.
    /// </summary>
    void Start()
    {
        DataBaseId = System_Scriptable_Data_Library.instance.Get_Int("DataBaseId");
        PlayersInGame = System_Scriptable_Data_Library.instance.Get_Player_List("PlayersInGame");
        heroString = System_Scriptable_Data_Library.instance.Get_String("HeroModeText");
    }

    /// <summary>
    /// Opens the panel if needed, then always rewrites its content, so calling it again while shown
    /// acts as a text update.
    /// </summary>
    public void Show_Panel(MainMenuHeroScoll.Heroes hero, Action action, int energyCost, string name, bool side, bool active)
    {
        if (!isDisplayed)
        {
            // Drops any retry already queued by an earlier call, so only the newest request's
            // arguments are used.
            if (delayTween != -1)
            {
                LeanTween.cancel(delayTween);
            }

            // While the fade-out timer runs, this re-queues the same call 0.05 s later and returns
            // without touching the text. For example, a show arriving 0.1 s after a hide retries
            // at about 0.15, 0.2 and 0.25 s, and goes through once the 0.3 s timer clears
            // isHiding. The retry is attached to child 0, not to this object.
            if (isHiding)
            {
                delayTween = LeanTween.delayedCall(gameObject.transform.GetChild(0).gameObject, 0.05f, () => { Show_Panel(hero, action, energyCost, name, side, active); }).id;
                return;
            }

            // Set before the tweens start, so a second call during the fade-in lands in the
            // already-displayed path and only changes text.
            isDisplayed = true;

            // Cancels whatever fade or scale is still running, such as a fade-out, so the new
            // tweens do not fight over the same CanvasGroup or transform.
            if (alphaTween != -1)
            {
                LeanTween.cancel(alphaTween);
            }
            if (scaleTween != -1)
            {
                LeanTween.cancel(scaleTween);
            }

            // The panel starts 5% oversized and settles to scale 1 over 0.3 s while the alpha
            // rises to 1 over 0.2 s, both with exponential ease-out.
            transform.GetChild(0).GetComponent<RectTransform>().localScale = new Vector3(1.05f, 1.05f, 1);

            alphaTween = LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo().id;
            scaleTween = LeanTween.scale(transform.GetChild(0).GetComponent<RectTransform>(), Vector3.one, 0.3f).setEaseOutExpo().id;
        }
        // Runs whether or not the panel was already displayed.
        SetText(hero, action, energyCost, name, side, active);
    }

    /// <summary>
    /// Content-only refresh: no animation and no repositioning; the position argument is accepted
    /// but not read.
    /// </summary>
    public void UpdateText(MainMenuHeroScoll.Heroes hero, Action action, int energyCost, string name, bool side, RectTransform position, bool active)
    {
        SetText(hero, action, energyCost, name, side, active);
    }

    /// <summary>
    /// Positioned variant. It repeats the opening logic, moves the panel next to the given rect,
    /// then calls the plain overload for the text. When a hide is running, it returns early before
    /// moving, and the queued retry carries the position along.
    /// </summary>
    public void Show_Panel(MainMenuHeroScoll.Heroes hero, Action action, int energyCost, string name, bool side, RectTransform position, bool active)
    {
        if (!isDisplayed)
        {
            if (delayTween != -1)
            {
                LeanTween.cancel(delayTween);
            }

            if (isHiding)
            {
                delayTween = LeanTween.delayedCall(gameObject.transform.GetChild(0).gameObject, 0.05f, () => { Show_Panel(hero, action, energyCost, name, side, position, active); }).id;
                return;
            }

            isDisplayed = true;

            if (alphaTween != -1)
            {
                LeanTween.cancel(alphaTween);
            }
            if (scaleTween != -1)
            {
                LeanTween.cancel(scaleTween);
            }

            transform.GetChild(0).GetComponent<RectTransform>().localScale = new Vector3(1.05f, 1.05f, 1);

            alphaTween = LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo().id;
            scaleTween = LeanTween.scale(transform.GetChild(0).GetComponent<RectTransform>(), Vector3.one, 0.3f).setEaseOutExpo().id;
        }
            // A rect left of its anchor (negative x) gets the panel 440 units to its right;
            // otherwise the panel goes 440 units to its left. Both cases sit 21 units higher. For
            // example, a rect at (-300, 50) puts the panel at (140, 71), and one at (200, 50) puts
            // it at (-240, 71). The anchored values are copied directly between the two rects.
            if (position.anchoredPosition.x < 0)
            {
                transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(position.anchoredPosition.x + 440, position.anchoredPosition.y + 21);
            }
            else
            {
                transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(position.anchoredPosition.x - 440, position.anchoredPosition.y + 21);
            }


            // By this point isDisplayed is already true, so this nested call skips the animation
            // and only runs SetText.
            Show_Panel(hero, action, energyCost, name, side, active);
    }

    /// <summary>
    /// Builds the visible content. It loads the title and side-specific description, then lets the
    /// action choose which groups are visible and which prompt and labels load. It then writes the
    /// cost number, the player name and the name colours into whichever groups ended up visible.
    /// </summary>
    void SetText(MainMenuHeroScoll.Heroes hero, Action action, int costLeft, string playerName, bool side, bool active)
    {
        Resource_Master.Get_Hero_Name(hero);
        // The hero data supplies the localization keys for the name and both descriptions.
        ExpansionPackObject heroData = Resource_Master.Get_Hero_Data(hero);

        // All lookups go through the Text_Resrouces component on this object, passing a table
        // name, a key and the label to fill.
        Text_Resrouces text = gameObject.GetComponent<Text_Resrouces>();
        // Recorded so that Hide_Panel(hero) closes the tooltip only for the hero it currently
        // shows.
        currentHero = hero;

        text.Get_String("HeroTextStrings", heroData.heroNameKey, title, true);
        // The side flag picks the god description key when true and the devil description key when
        // false, both from the table named by heroString.
        if (side)
        {
            text.Get_String(heroString.value, heroData.heroGodDescriptionKey, description, true);
        }
        else
        {
            text.Get_String(heroString.value, heroData.heroDevilDescriptionKey, description, true);
        }

        // Sort out UI
        switch (action)
        {
            // Hides both groups and the prompt's parent, leaving only the title and description.
            case Action.noAction:
                CostGroup.GetComponent<CanvasGroup>().alpha = 0;
                NameGroup.GetComponent<CanvasGroup>().alpha = 0;
                tooltipText.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
                break;

            // Summon prompts load the PC key first, then overwrite it with the touch key when the
            // input type is Touch. The cost labels use the summon-cost and player-energy keys.
            case Action.summonAddEnergy:
                CostGroup.GetComponent<CanvasGroup>().alpha = 1;
                NameGroup.GetComponent<CanvasGroup>().alpha = 0;
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_ADDENERGY_SUMMON_PC", tooltipText);
                if (Input_Master.instance.inputType == Input_Master.ControlType.Touch)
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_ADDENERGY_SUMMON_TOUCH", tooltipText);
                }
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_SUMMONCOST", CostGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_PLAYERENERGY", CostGroup.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
                break;

            case Action.summonReady:
                CostGroup.GetComponent<CanvasGroup>().alpha = 1;
                NameGroup.GetComponent<CanvasGroup>().alpha = 0;
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_SUMMON_PC", tooltipText);
                if (Input_Master.instance.inputType == Input_Master.ControlType.Touch)
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_SUMMON_TOUCH", tooltipText);
                }
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_SUMMONCOST", CostGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_PLAYERENERGY", CostGroup.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
                break;

            // The no-energy summon prompt has one key, so it skips the input-type check.
            case Action.summonNoEnergy:
                CostGroup.GetComponent<CanvasGroup>().alpha = 1;
                NameGroup.GetComponent<CanvasGroup>().alpha = 0;
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_SUMMON_NO_ENERGY", tooltipText);
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_SUMMONCOST", CostGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_PLAYERENERGY", CostGroup.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
                break;

            // Hero ability cases show both groups and label the cost row with the ability-cost and
            // hero-energy keys.
            case Action.heroAddEnergy:
                CostGroup.GetComponent<CanvasGroup>().alpha = 1;
                NameGroup.GetComponent<CanvasGroup>().alpha = 1;
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_ABILITYLOCK_PC", tooltipText);
                if (Input_Master.instance.inputType == Input_Master.ControlType.Touch)
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_ABILITYLOCK_TOUCH", tooltipText);
                }
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_ABILITYCOST", CostGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HEROENERGY", CostGroup.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
                break;

            case Action.heroAddAbility:
                CostGroup.GetComponent<CanvasGroup>().alpha = 1;
                NameGroup.GetComponent<CanvasGroup>().alpha = 1;
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_ABILITYAVAIL_PC", tooltipText);
                if (Input_Master.instance.inputType == Input_Master.ControlType.Touch)
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_ABILITYAVAIL_TOUCH", tooltipText);
                }
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_ABILITYCOST", CostGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HEROENERGY", CostGroup.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
                break;

            // Passive and god cases hide CostGroup, so costLeft is not written for them, but the
            // player name is still shown.
            case Action.heroAddPasive:
                CostGroup.GetComponent<CanvasGroup>().alpha = 0;
                NameGroup.GetComponent<CanvasGroup>().alpha = 1;
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_PASSIVE_PC", tooltipText);
                if (Input_Master.instance.inputType == Input_Master.ControlType.Touch)
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_PASSIVE_TOUCH", tooltipText);
                }
                break;

            // The hero no-energy prompt loads a single key, with no PC or touch variant.
            case Action.heroNoEnergy:
                CostGroup.GetComponent<CanvasGroup>().alpha = 1;
                NameGroup.GetComponent<CanvasGroup>().alpha = 1;
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_ABILITYLOCK_NO", tooltipText);
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_ABILITYCOST", CostGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HEROENERGY", CostGroup.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
                break;

            case Action.heroNoPassive:
                CostGroup.GetComponent<CanvasGroup>().alpha = 0;
                NameGroup.GetComponent<CanvasGroup>().alpha = 1;
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_PASSIVE_NO", tooltipText);
                break;

            case Action.heroCancelAbility:
                CostGroup.GetComponent<CanvasGroup>().alpha = 1;
                NameGroup.GetComponent<CanvasGroup>().alpha = 1;
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_ABILITYACTIVE_PC", tooltipText);
                if (Input_Master.instance.inputType == Input_Master.ControlType.Touch)
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_ABILITYACTIVE_TOUCH", tooltipText);
                }
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_ABILITYCOST", CostGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HEROENERGY", CostGroup.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
                break;

            case Action.heroCancelNoEnergy:
                CostGroup.GetComponent<CanvasGroup>().alpha = 1;
                NameGroup.GetComponent<CanvasGroup>().alpha = 1;
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_ABILITYACTIVE_NO_PC", tooltipText);
                if (Input_Master.instance.inputType == Input_Master.ControlType.Touch)
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_ABILITYACTIVE_NO_TOUCH", tooltipText);
                }
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_ABILITYCOST", CostGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HEROENERGY", CostGroup.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
                break;

            case Action.heroNoAbility:
                CostGroup.GetComponent<CanvasGroup>().alpha = 1;
                NameGroup.GetComponent<CanvasGroup>().alpha = 1;
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_NO_CAST_PC", tooltipText);
                if (Input_Master.instance.inputType == Input_Master.ControlType.Touch)
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_NO_CAST_TOUCH", tooltipText);
                }
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_ABILITYCOST", CostGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HEROENERGY", CostGroup.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
                break;

            // The diminish cases label the cost row with the turn-cost and player-energy keys
            // instead of the ability keys.
            case Action.heroAddDiminish:
                CostGroup.GetComponent<CanvasGroup>().alpha = 1;
                NameGroup.GetComponent<CanvasGroup>().alpha = 1;
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_ENEMY_PC", tooltipText);
                if (Input_Master.instance.inputType == Input_Master.ControlType.Touch)
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_ENEMY_TOUCH", tooltipText);
                }
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_TURNCOST", CostGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_PLAYERENERGY", CostGroup.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
                break;

            case Action.heroTurnDiminish:
                CostGroup.GetComponent<CanvasGroup>().alpha = 1;
                NameGroup.GetComponent<CanvasGroup>().alpha = 1;
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_ENEMY_TURN_PC", tooltipText);
                if (Input_Master.instance.inputType == Input_Master.ControlType.Touch)
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_ENEMY_TURN_TOUCH", tooltipText);
                }
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_TURNCOST", CostGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_PLAYERENERGY", CostGroup.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
                break;

            case Action.heroNoDiminish:
                CostGroup.GetComponent<CanvasGroup>().alpha = 1;
                NameGroup.GetComponent<CanvasGroup>().alpha = 1;
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_ENEMY_NO", tooltipText);
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_TURNCOST", CostGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_PLAYERENERGY", CostGroup.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
                break;

            // The god locked and flipped cases show only the name group. The "add" variants switch
            // between PC and touch keys; the "no" variants load a single key.
            case Action.godAddLocked:
                CostGroup.GetComponent<CanvasGroup>().alpha = 0;
                NameGroup.GetComponent<CanvasGroup>().alpha = 1;
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_GOD_LOCKED_PC", tooltipText);
                if (Input_Master.instance.inputType == Input_Master.ControlType.Touch)
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_GOD_LOCKED_TOUCH", tooltipText);
                }
                break;

            case Action.godNoLocked:
                CostGroup.GetComponent<CanvasGroup>().alpha = 0;
                NameGroup.GetComponent<CanvasGroup>().alpha = 1;
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HERO_GOD_NO_LOCKED", tooltipText);
                break;

            case Action.godAddFlipped:
                CostGroup.GetComponent<CanvasGroup>().alpha = 0;
                NameGroup.GetComponent<CanvasGroup>().alpha = 1;
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_GOD_FLIPPED_ADD_PC", tooltipText);
                if (Input_Master.instance.inputType == Input_Master.ControlType.Touch)
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_GOD_FLIPPED_ADD_TOUCH", tooltipText);
                }
                break;

            case Action.godNoFlipped:
                CostGroup.GetComponent<CanvasGroup>().alpha = 0;
                NameGroup.GetComponent<CanvasGroup>().alpha = 1;
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_GOD_FLIPPED_NO", tooltipText);
                break;

            // Cooldown cases reuse the ability-cost and hero-energy labels. Only the one with
            // energy has a touch prompt.
            case Action.heroOnCool:
                CostGroup.GetComponent<CanvasGroup>().alpha = 1;
                NameGroup.GetComponent<CanvasGroup>().alpha = 1;
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_ADDENERGY_COOLDOWN", tooltipText);
                if (Input_Master.instance.inputType == Input_Master.ControlType.Touch)
                {
                    gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_ADDENERGY_COOLDOWN_TOUCH", tooltipText);
                }
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_ABILITYCOST", CostGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HEROENERGY", CostGroup.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
                break;

            case Action.heroOnCoolNoEnergy:
                CostGroup.GetComponent<CanvasGroup>().alpha = 1;
                NameGroup.GetComponent<CanvasGroup>().alpha = 1;
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_NOENERGY_COOLDOWN", tooltipText);
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_ABILITYCOST", CostGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_HEROENERGY", CostGroup.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
                break;
        }

        // Out of turn, this key replaces whatever prompt the switch loaded, while the group
        // visibility the switch chose stays as it is.
        if (!active)
        {
            gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "HERO_TOOLTIP_OUT_OF_TURN", tooltipText);
        }

        // Sort Text
        if (CostGroup.GetComponent<CanvasGroup>().alpha == 1)
        {
            // The alpha is read back from the switch above, which only ever sets 0 or 1, so the
            // exact comparison selects the visible cases. The remaining cost goes into the
            // grandchild label under child 1.
            CostGroup.transform.GetChild(1).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = costLeft.ToString();
        }
        // Name handling runs only for cases that made NameGroup visible.
        if (NameGroup.GetComponent<CanvasGroup>().alpha == 1)
        {
            // Lookup happens while currentPlayer's name is empty. It scans every player and keeps
            // the last one whose id equals DataBaseId as a string; if none matches, currentPlayer
            // is left as it was.
            if (currentPlayer.name == "")
            {
                foreach (PlayerInfo player in PlayersInGame.value)
                {
                    if (player.id == DataBaseId.value.ToString())
                    {
                        currentPlayer = player;
                    }
                }
            }

            // Shows the supplied name as it is; the colour below depends on whether it matches the
            // local player's name.
            NameGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = playerName;
            // The local player's name gets black text on the parsed hex colour. The bool result of
            // the parse is not checked.
            if (playerName == currentPlayer.name)
            {
                Color groupColor;
                ColorUtility.TryParseHtmlString("#E9C668", out groupColor);
                NameGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.black;
                NameGroup.GetComponent<UnityEngine.UI.Image>().color = groupColor;
                
            }
            else
            {
                // Any other name gets white text on black at 80% opacity.
                Color groupColor = Color.black;
                groupColor.a = 0.8f;

                NameGroup.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = Color.white;
                NameGroup.GetComponent<UnityEngine.UI.Image>().color = groupColor;
            }
        }
    }

    /// <summary>
    /// Hides only when the given hero is the one last shown, so a hide from one hero's element
    /// leaves another hero's tooltip open.
    /// </summary>
    public void Hide_Panel(MainMenuHeroScoll.Heroes hero)
    {
        if (currentHero == hero)
        {
            Hide_Panel();
        }
    }

    /// <summary>
    /// Starts the fade-out and blocks new shows for 0.3 s through isHiding.
    /// </summary>
    public void Hide_Panel()
    {
        // A queued retry is cancelled only when no hide is already running. During a hide, the
        // retry loop is left alone, so a show requested mid-hide still opens once the flag clears.
        if (!isHiding)
        {
            if (delayTween != -1)
            {
                LeanTween.cancel(delayTween);
                delayTween = -1;
            }
        }

        // Stops the opening fade and scale. The scale is not animated back, so the panel fades out
        // at whatever scale it has reached.
        if (alphaTween != -1)
        {
            LeanTween.cancel(alphaTween);
        }
        if (scaleTween != -1)
        {
            LeanTween.cancel(scaleTween);
        }

        // Clearing isDisplayed means the next Show_Panel call replays the opening animation
        // instead of only refreshing text.
        isDisplayed = false;
        isHiding = true;

        // The fade to 0 takes 0.2 s, which finishes before the 0.3 s timer below clears isHiding.
        alphaTween = LeanTween.alphaCanvas(gameObject.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo().id;

        // This timer's id is not stored, so a later hide cannot cancel it. If Hide_Panel runs at 0
        // s and again at 0.2 s, the first timer clears isHiding at 0.3 s, even though the second
        // fade-out started later.
        LeanTween.delayedCall(gameObject, 0.3f, () => 
        {
            isHiding = false;
        });
    }

    /// <summary>
    /// No per-frame work; everything is driven by the public calls and the tween callbacks.
    /// </summary>
    void Update()
    {

    }
}
