using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The hero stage: each side in turn (light first, turnOrderInt 1, then dark, 2) puts energy on
/// heroes (summon energy on unsummoned heroes, ability energy on summoned ones), summons heroes
/// whose cost is met and toggles abilities. When every player of a side is ready the unspent
/// summon energy is refunded and the toggled abilities run through HeroProcessing. Every move is
/// sent on a web point and applied when it comes back from the server.
/// </summary>
public class Hero_Stage : MonoBehaviour
{
    public static Hero_Stage me;

    public HeroList_Reference heros;
    public PlayerList_Reference players;
    public IntList_Reference lightHeros, darkHeros;          // summoned heroes (mat ids) per side
    public IntList_Reference lightPlayers, darkPlayers;      // players taking part this stage
    public IntList_Reference lightActiveHeros, darkActiveHeros; // abilities toggled on
    public IntList_Reference readyToEnd;
    public bool herosActive;
    public Dictionary<int, int> herosEnergyTracker = new Dictionary<int, int>(); // summon energy per unsummoned hero
    public Int_Reference HostID, myID, kingId, elementSelected, turnOrderInt, AlkaiosStatus, aristotleCastCount, heroCost;
    public bool VariusSide;
    public int VariusMaxE;
    public int VariusHeroCountAtMax;
    public New_SOLTERIO_WebData openWebPoint, summonWebPoint, energyWebPoint, abilityWebPoint, readyWebPoint;
    public UnityEvent heroStageDone;

    List<int> heroQueue = new List<int>();

    void Awake()
    {
        me = this;
    }

    void Start()
    {
        summonWebPoint.OnDataRecived.AddListener(() =>
        {
            List<int> d = (List<int>)summonWebPoint.data;
            ReceiveSummonEnergy(d[0], d[1]);
        });
        energyWebPoint.OnDataRecived.AddListener(() =>
        {
            List<int> d = (List<int>)energyWebPoint.data;
            ReceiveEnergyChange(d[0], d[1], d[2]);
        });
        abilityWebPoint.OnDataRecived.AddListener(() =>
        {
            List<int> d = (List<int>)abilityWebPoint.data;
            ReceiveToggleAbility(d[0], d[1]);
        });
        readyWebPoint.OnDataRecived.AddListener(() => ReceiveReady((int)readyWebPoint.data));
        // The local player's moves, as the screens report them: a summon card clicked, a mat hero
        // clicked (energy to it) or long-tapped (its ability on or off).
        System_Scriptable_Data_Library lib = System_Scriptable_Data_Library.instance;
        Int_Reference summonID = lib.Get_Int("SummonID"), matHeroID = lib.Get_Int("MatHeroClickedID");
        lib.Get_Event_Data("SummonEvent").value.AddListener(() => BuyHero(myID.value, summonID.value));
        lib.Get_Event_Data("MatHeroClickedEvent").value.AddListener(() => sendAddEnergy(myID.value, matHeroID.value));
        lib.Get_Event_Data("UnityLongEvent").value.AddListener(() => sendToggleAbility(matHeroID.value));
    }

    UI_Trial_Mat Mat => UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>();
    UI_Trial_Summon Summon => UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Summon).GetComponent<UI_Trial_Summon>();
    static int Id(PlayerInfo p) => int.Parse(p.id, new CultureInfo("en-US"));

    PlayerInfo GetPlayer(int id)
    {
        foreach (PlayerInfo p in players.value)
        {
            if (Id(p) == id) return p;
        }
        return null;
    }

    HeroData GetHeroData(int heroID)
    {
        foreach (HeroData h in heros.value)
        {
            if (h.heroId == heroID) return h;
        }
        return null;
    }

    bool IsBot(int id) => GetPlayer(id) != null && GetPlayer(id).bot;
    List<int> ActivePlayers => turnOrderInt.value == 1 ? lightPlayers.value : darkPlayers.value;

    // ------------------ Stage flow ------------------ #

    /// <summary>Starts the stage with the light side's turn.</summary>
    public void startHeroStage()
    {
        herosActive = true;
        lightPlayers.value = new List<int>();
        darkPlayers.value = new List<int>();
        foreach (PlayerInfo p in players.value)
        {
            if (p.disconected)
            {
                continue;
            }
            if (p._Dark_DO_NOT_USE)
            {
                darkPlayers.value.Add(Id(p));
            }
            else
            {
                lightPlayers.value.Add(Id(p));
            }
        }
        turnOrderInt.value = 1;
        startSideTurn();
    }

    void startSideTurn()
    {
        readyToEnd.value = new List<int>();
        if (ActivePlayers.Count == 0)
        {
            refund_and_start_hero();
            return;
        }
        Mat.EnableHeroes(true);
        // The summon button shows on the local player's side turn.
        if (ActivePlayers.Contains(myID.value))
        {
            Mat.Enable_Summon(turnOrderInt.value == 1);
            endTurnButton(true);
        }
        else
        {
            Mat.Disable_Summon(turnOrderInt.value != 1);
        }
        Trial_Timer_System.me.Start_Timer("HeroStage", () => auto_skip(), true, true, players.value.FindAll(p => !p.disconected).ConvertAll(Id));
        if (myID.value == HostID.value)
        {
            StartCoroutine(RunBots(ActivePlayers.FindAll(IsBot)));
        }
    }

    /// <summary>The host plays the side's bots as the trial's bots are played: each moves every half second (so each move
    /// comes back first) while it has energy, until a move changes nothing (its skip), then is ready.</summary>
    IEnumerator RunBots(List<int> bots)
    {
        foreach (int id in bots)
        {
            for (int before = -1; GetPlayer(id).EnergyLevel > 0 && GetPlayer(id).EnergyLevel != before; )
            {
                before = GetPlayer(id).EnergyLevel;
                Trial_Bot_Hero_Stage.instance.RunBot(id.ToString());
                yield return new WaitForSeconds(0.5f);
            }
            sendReady(id);
        }
    }

    /// <summary>The player is done with this side's turn.</summary>
    public void sendReady(int playerID)
    {
        readyWebPoint.data = playerID;
    }

    public void endMyTurn()
    {
        sendReady(myID.value);
    }

    /// <summary>The hand's end-turn button ends the local player's side turn; shown while it is theirs.</summary>
    void endTurnButton(bool show)
    {
        UI_Trial_Hand hand = UI_Trial_Hand.me;
        Button skip = hand.transform.GetChild(4).GetChild(0).GetComponent<Button>();
        skip.onClick.RemoveAllListeners();
        hand.HideEndTurn();
        if (!show) return;
        skip.onClick.AddListener(() => { hand.OnSkipClick(); endMyTurn(); });
        hand.DisplayEndTurn();
    }

    /// <summary>Once a side has won, as in HeroProcessing, no move is taken and the stage does not end.</summary>
    static bool GameOver => HeroProcessing.me.gameOver;

    void ReceiveReady(int playerID)
    {
        if (GameOver || !herosActive || !ActivePlayers.Contains(playerID) || readyToEnd.value.Contains(playerID)) return;
        if (playerID == myID.value) endTurnButton(false);
        readyToEnd.value.Add(playerID);
        if (readyToEnd.value.Count >= ActivePlayers.Count) refund_and_start_hero();
    }

    /// <summary>
    /// Ends a side's turn: summon energy left on heroes that were not summoned goes back to the
    /// players who placed it, then the abilities toggled on by that side run one after another.
    /// </summary>
    public void refund_and_start_hero()
    {
        if (Trial_Timer_System.me.timers != null) Trial_Timer_System.me.Stop_Timer("HeroStage");
        foreach (int hero in new List<int>(herosEnergyTracker.Keys))
        {
            int[] playersOn = Summon.Get_Player_List(hero);
            int[] energyOn = Summon.Get_Energy_List(hero);
            for (int i = 0; playersOn != null && i < playersOn.Length; i++)
            {
                GetPlayer(playersOn[i]).EnergyLevel += energyOn[i];
                Summon.Remove_Hero_Energy(hero, playersOn[i], energyOn[i]);
            }
        }
        herosEnergyTracker.Clear();
        heroQueue = new List<int>((turnOrderInt.value == 1 ? lightActiveHeros : darkActiveHeros).value);
        nextQueuedHero();
    }

    void nextQueuedHero()
    {
        if (GameOver) return;
        if (heroQueue.Count > 0)
        {
            int hero = heroQueue[0];
            heroQueue.RemoveAt(0);
            HeroProcessing.me.heroDoneEvent.value.RemoveAllListeners();
            HeroProcessing.me.heroDoneEvent.value.AddListener(nextQueuedHero);
            HeroProcessing.me.startHero(hero);
            return;
        }
        // The side's toggles are kept while its heroes run (HeroProcessing reads them for the side).
        (turnOrderInt.value == 1 ? lightActiveHeros : darkActiveHeros).value.Clear();
        if (turnOrderInt.value == 1)
        {
            turnOrderInt.value = 2;
            startSideTurn();
            return;
        }
        herosActive = false;
        Mat.EnableHeroes(false);
        Mat.Disable_Summon(false);
        heroStageDone.Invoke();
    }

    // ------------------ Moves ------------------ #

    /// <summary>Places one of the player's energy on an unsummoned hero; refused when the player has none.</summary>
    public void BuyHero(int playerID, int heroID)
    {
        PlayerInfo p = GetPlayer(playerID);
        if (p == null || p.EnergyLevel < 1)
        {
            if (playerID == myID.value) Display_Popup("POPUP_NO_ENERGY", true);
            return;
        }
        summonWebPoint.data = new List<int> { playerID, heroID };
    }

    public void BotBuyHero(int botID, int heroID)
    {
        if (GetPlayer(botID) != null && GetPlayer(botID).EnergyLevel > 0)
            Trial_Bot_Hero_Stage.instance.BotGiveHeroSummonEnergy(botID.ToString(), heroID);
        BuyHero(botID, heroID);
    }

    void ReceiveSummonEnergy(int playerID, int heroID)
    {
        PlayerInfo p = GetPlayer(playerID);
        if (GameOver || p.EnergyLevel < 1 || getMatHero(heroID) != null) return;
        p.EnergyLevel--;
        Summon.Give_Hero_Energy(heroID, playerID, 1);
        herosEnergyTracker[heroID] = Summon.Get_Hero_Energy(heroID);
        HeroData data = GetHeroData(heroID);
        int cost = heroCost.value + (data != null ? data.extraCost : 0);
        if (herosEnergyTracker[heroID] < cost) return;

        // Cost met: the energy is spent and the hero joins the summoner's side.
        int[] givers = Summon.Get_Player_List(heroID);
        for (int i = 0; i < givers.Length; i++)
        {
            Summon.Remove_Hero_Energy(heroID, givers[i], Summon.Get_Energy_List(heroID)[i]);
        }
        herosEnergyTracker.Remove(heroID);
        bool light = !p._Dark_DO_NOT_USE;
        if (Mat.Add_Hero((MainMenuHeroScoll.Heroes)heroID, light, 0, p))
        {
            (light ? lightHeros : darkHeros).value.Add(heroID);
            Mat.summonedHeros.value.Add(heroID);   // the mat and the summon screen list the others
        }
    }

    /// <summary>Gives one of the player's energy to a summoned hero.</summary>
    public void sendAddEnergy(int playerID, int heroID)
    {
        PlayerInfo p = GetPlayer(playerID);
        if (p == null || p.EnergyLevel < 1 || getMatHero(heroID) == null) return;
        energyWebPoint.data = new List<int> { playerID, heroID, 1 };
    }

    public void botSendAddEnergy(string botID, int heroID)
    {
        sendAddEnergy(int.Parse(botID, new CultureInfo("en-US")), heroID);
    }

    /// <summary>Changes a summoned hero's energy without a player paying for it (e.g. spell C).</summary>
    public void sendEnergyChange(int heroID, int amount)
    {
        energyWebPoint.data = new List<int> { -1, heroID, amount };
    }

    void ReceiveEnergyChange(int playerID, int heroID, int amount)
    {
        UI_Mat_Card card = getMatHero(heroID);
        if (GameOver || card == null) return;
        if (playerID != -1)
        {
            if (GetPlayer(playerID).EnergyLevel < amount) return;
            GetPlayer(playerID).EnergyLevel -= amount;
        }
        card.Set_Energy(Mathf.Max(0, card.energy + amount));
    }

    public void botSendToggleAbility(string botID, int heroID)
    {
        abilityWebPoint.data = new List<int> { int.Parse(botID, new CultureInfo("en-US")), heroID };
    }

    public void sendToggleAbility(int heroID)
    {
        abilityWebPoint.data = new List<int> { myID.value, heroID };
    }

    void ReceiveToggleAbility(int playerID, int heroID)
    {
        if (GameOver) return;
        IntList_Reference active = lightHeros.value.Contains(heroID) ? lightActiveHeros : darkActiveHeros;
        if (active.value.Contains(heroID)) active.value.Remove(heroID);
        else if (CanActivateHeroAbility(heroID)) active.value.Add(heroID);
    }

    /// <summary>A summoned hero off cooldown with at least the ability cost in energy.</summary>
    public bool CanActivateHeroAbility(int heroID)
    {
        UI_Mat_Card card = getMatHero(heroID);
        return card != null && card.energy >= heroCost.value && !Trial_Cooldown_Manager.instance.IsOnCooldown(heroID);
    }

    public void UnsummonHero(int heroID, bool displayLimitPopup)
    {
        Mat.Unsummon_Hero((MainMenuHeroScoll.Heroes)heroID, displayLimitPopup);
        lightHeros.value.Remove(heroID);
        darkHeros.value.Remove(heroID);
        Mat.summonedHeros.value.Remove(heroID);
        lightActiveHeros.value.Remove(heroID);
        darkActiveHeros.value.Remove(heroID);
    }

    public UI_Mat_Card getMatHero(int heroID)
    {
        return Mat.Get_Hero((MainMenuHeroScoll.Heroes)heroID);
    }

    /// <summary>Hero card ids count from 1; the mat uses the hero's enum value.</summary>
    public int CardToMatID(int cardID)
    {
        return cardID - 1;
    }

    public void Display_Popup(string key, bool autoDismiss)
    {
        UI_Trial_Popup.popup_content content = new UI_Trial_Popup.popup_content();
        content.textKey = key;
        content.autoDismiss = autoDismiss;
        UI_Trial_Popup.instance.Display_Popup(content);
    }

    public void Hide_Popup(string key)
    {
        UI_Trial_Popup.instance.Hide_Popup(key);
    }

    // ------------------ Automatic choices (timer ran out, or the chooser left) ------------------ #

    /// <summary>Passes every player of the acting side who is not ready yet.</summary>
    public void auto_skip()
    {
        if (!herosActive)
        {
            HeroProcessing.me.sendContinue();
            return;
        }
        foreach (int id in ActivePlayers.ToArray())
        {
            if (!readyToEnd.value.Contains(id)) sendReady(id);
        }
    }

    public void auto_elementPick()
    {
        elementSelected.value = Random.Range(1, 5);
        HeroProcessing.me.sendContinue();
    }

    public void auto_MakariHari()
    {
        HeroProcessing.me.sendContinue();
    }

    public void auto_Herclaus(int cards)
    {
        HeroProcessing.me.sendContinue();
    }

    public void auto_Timaios()
    {
        HeroProcessing.me.sendContinue();
    }

    /// <summary>Varius picks the side's first hero still below the highest energy.</summary>
    public void Varius_Auto_Pick_Hero()
    {
        foreach (int hero in VariusSide ? darkHeros.value : lightHeros.value)
        {
            if (getMatHero(hero).energy < VariusMaxE)
            {
                sendEnergyChange(hero, 1);
                VariusHeroCountAtMax++;
                break;
            }
        }
    }

    /// <summary>Hands out the rest of Varius's energy evenly over the side's heroes, then continues.</summary>
    public void Varius_Auto_EnergyHandOut()
    {
        List<int> side = VariusSide ? darkHeros.value : lightHeros.value;
        for (int i = 0; i < VariusMaxE && side.Count > 0; i++)
        {
            sendEnergyChange(side[i % side.Count], 1);
        }
        VariusMaxE = 0;
        HeroProcessing.me.sendContinue();
    }
}
