/*
 * Picks and carries out one hero-stage action for a bot player in a trial match. RunBot reads the
 * board into a networkInputs value (the bot, its unsummoned heroes, each side's heroes and every
 * hero's energy), RunNetwork turns that into an (action code, hero id) pair, and RunBot maps the
 * pair onto a summon, an energy send or an ability toggle through Hero_Stage. RunNetwork first
 * tries fixed shortcuts, then scores heroes from the aiBaseList weight entries, adjusted by a
 * per-hero logic method found by name through reflection and by ProcessHeroWeights. A separate
 * per-bot tracker counts summon energy given by bots, which BotHeroSummonRefund pays back and
 * clears.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;



/// <summary>
/// Scene component whose serialized references (players, hero cost, room type, weight list) are
/// read on every run, so they must be assigned before RunBot is called.
/// </summary>
public class Trial_Bot_Hero_Stage : MonoBehaviour
{
    /// <summary>
    /// Set by the first component to run Awake; a later instance leaves it pointing at the first
    /// one.
    /// </summary>
    public static Trial_Bot_Hero_Stage instance;

    [SerializeField]
    private PlayerList_Reference players;
    [SerializeField]
    private Int_Reference heroCost;
    [SerializeField]
    private Int_Reference roomType;
    [SerializeField]
    private BotHeroAI aiBaseList;

    /// <summary>
    /// Heroes whose abilities count as already active on the light side; a hero listed here or in
    /// the dark list is not offered for activation in the weighted pass.
    /// </summary>
    public IntList_Reference lightActiveHeros;
    /// <summary>
    /// Dark side counterpart; the random pass checks only the bot's own side list, while the
    /// weighted pass checks both lists.
    /// </summary>
    public IntList_Reference darkActiveHeros;
    /// <summary>
    /// Keyed by bot id, then hero id: how many summon energy units bots have put into each hero.
    /// Filled by BotGiveHeroSummonEnergy, zeroed per hero by BotHeroSummon and emptied per bot by
    /// BotHeroSummonRefund.
    /// </summary>
    private Dictionary<string, Dictionary<int, int>> botHeroSummonEnergyTracker;

    /// <summary>
    /// Snapshot of the board from the bot's point of view, built once per RunBot call and passed by
    /// value to RunNetwork, ProcessHeroWeights and each logic method.
    /// </summary>
    public struct networkInputs
    {
        public PlayerInfo bot;
        public List<MainMenuHeroScoll.Heroes> unsummonList;
        /// <summary>
        /// Hero ids on the bot's own side, taken from the light or dark list by the bot's side
        /// flag; opponentHeroes holds the other list.
        /// </summary>
        public List<int> yourHeroes;
        public List<int> opponentHeroes;
        /// <summary>
        /// Energy per hero id; RunBot adds an entry for every hero enum value, so lookups by any
        /// hero find a key.
        /// </summary>
        public Dictionary<int, int> heroEnergy;
    }


    // ------------------ Init & Input ------------------ #

    // Use this for initialization
    void Awake()
    {
        // Only the first component to wake becomes the shared instance, but each one still creates
        // its own tracker below so its methods can run.
        if (instance == null)
        {
            instance = this;
        }
        // Setup Bot Battle Stats
        botHeroSummonEnergyTracker = new Dictionary<string, Dictionary<int, int>>();
    }


    // ------------------ Bot Choice Loop ------------------ #
    public void RunBot(string botID)
    {
        // When no bot matches the id, the run stops after a log line and no action is taken.
        PlayerInfo bot = Trial_Bot_Hand.instance.GetBotPlayer(botID);

        if (bot == null)
        {
            Debug.Log("Bot: Can't run hero stage on a non-bot player.");
            return;
        }

        // Get Inputs
        UI_Trial_Mat trialMatUI = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>();
        // The mat menu supplies the unsummoned hero list, and the summon menu supplies energy held
        // by heroes not yet on the mat.
        UI_Trial_Summon trialSummonUI = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Summon).GetComponent<UI_Trial_Summon>();

        List<MainMenuHeroScoll.Heroes> unsummonedHeroes = trialMatUI.Get_Unsummoned_Heroes();
        // Current hero ids on each side as held by Hero_Stage; they are sorted into the bot's own
        // and the opponent's lists below by the bot's side flag.
        List<int> lightSideHeroes = Hero_Stage.me.lightHeros.value;
        List<int> darkSideHeroes = Hero_Stage.me.darkHeros.value;
        Dictionary<int, int> heroEnergy = new Dictionary<int, int>();
        // Each hero value gets one entry: an unsummoned hero reads its energy from the summon menu
        // only when Hero_Stage tracks it, a hero with a mat card reads that card's energy, and
        // anything else gets 0.
        foreach (MainMenuHeroScoll.Heroes h in Enum.GetValues(typeof(MainMenuHeroScoll.Heroes)))
        {
            if (unsummonedHeroes.Contains(h)) {
                if (Hero_Stage.me.herosEnergyTracker.ContainsKey((int)h)) {
                    heroEnergy.Add((int)h, trialSummonUI.Get_Hero_Energy((int)h));
                }
                else {
                    heroEnergy.Add((int)h, 0);
                }
            }
            else {
                UI_Mat_Card hu_hero = Hero_Stage.me.getMatHero((int)h);
                if(hu_hero != null) {
                    heroEnergy.Add((int)h, hu_hero.energy);
                }
                else
                    heroEnergy.Add((int)h, 0);
            }
        }
        Tuple<int,int> output = new Tuple<int, int>(0, 0);
        // Run Network
        networkInputs networkInput = new networkInputs();
        networkInput.bot = bot;
        networkInput.unsummonList = unsummonedHeroes;
        networkInput.heroEnergy = heroEnergy;
        // The side flag decides which list counts as the bot's own; for a dark bot, dark heroes
        // become yourHeroes and light heroes become opponentHeroes.
        networkInput.yourHeroes = bot._Dark_DO_NOT_USE ? darkSideHeroes : lightSideHeroes;
        networkInput.opponentHeroes = bot._Dark_DO_NOT_USE ? lightSideHeroes : darkSideHeroes;
        // Item1 is the action code and Item2 the hero id it targets, or -1 when no hero was
        // picked.
        output = RunNetwork(networkInput);

        // Convert Output
        switch (output.Item1)
        {
            // Codes outside 0 to 4, such as the -1 RunNetwork returns when no rule chose an
            // action, match no case and leave the board unchanged.
            case 0: { // Skip
                break;
            }
            case 1: { // Summon
                Summon_Hero(bot, output.Item2);
                break;
            }
            // Codes 2 and 3 both send energy to the hero in Item2 through the same call; they
            // differ only in which side that hero was picked from.
            case 2: { // Give Ally
                Send_Hero_Energy(bot, output.Item2, true);
                break;
            }
            case 3: { // Give Enemy
                Send_Hero_Energy(bot, output.Item2, false);
                break;
            }
            // Code 4 toggles the ability of the bot's own hero named in Item2.
            case 4: {
                BotActivateHeroAbility(bot, output.Item2);
                break;
            }
        }
    }

    /// <summary>
    /// Scores the board and returns (action code, hero id): 0 skip, 1 summon, 2 energy to an own
    /// hero, 3 energy to an opponent hero, 4 ability toggle. Early stages can return at once: the
    /// no-energy exit, the best partial-summon exit and the random pick at heroPower 2. Otherwise
    /// weighting, comparison, an optional random fallback and a heroPower override set the code
    /// before a target is drawn from the matching list.
    /// </summary>
    private Tuple<int, int> RunNetwork(networkInputs input)
    {
        // General Hero AI goes here
        int output = -1;
        // Stays -1 until a rule picks a hero; a skip returns it unchanged.
        int target = -1;
        // Per hero, how much the bot wants it (for summoning or boosting) and how much it
        // threatens when on the opposing side, each clamped to 0 through 1.5.
        Dictionary<MainMenuHeroScoll.Heroes, float> wantDict = new Dictionary<MainMenuHeroScoll.Heroes, float>();
        Dictionary<MainMenuHeroScoll.Heroes, float> threatDict = new Dictionary<MainMenuHeroScoll.Heroes, float>();
        // ------- Is this a Divine mode -------------
        bool isDivine = true;
        // isDivine stays true unless a non-bot player is on the bot's side; with no such player
        // the loop finds nothing and the flag holds.
        foreach (PlayerInfo player in players.value)
        {
            if (player._Dark_DO_NOT_USE == input.bot._Dark_DO_NOT_USE)
            {
                if (!player.bot)
                {
                    isDivine = false;
                    break;
                }
            }
        }

        // ------- Do We Have a free summon slot --------
        bool freeSlot = true;
        // A side holding 7 or more heroes counts as full, which blocks each summon path that
        // checks freeSlot.
        if (input.yourHeroes.Count >= 7)
        {
            freeSlot = false;
        }

        // ----------- Can we do ANYTHING? -------------
        if (input.bot.EnergyLevel == 0 || input.bot.heroPower == 0)
        {
            // With no energy or zero heroPower the bot skips before any scoring; target is still
            // -1.
            return new Tuple<int, int>(0, target);
        }

        // ----------- Optimal play ---------
        int maxSummonEnergy = 0;
        // Looks for the unsummoned hero with the most energy that is partly charged and that the
        // side's pooled energy can finish. Example: heroCost 3, side energy 1, hero A at 1 and
        // hero B at 2: A gives 1+1=2 and fails, B gives 2+1=3 and wins. A tie keeps the earlier
        // hero because the comparison is strict.
        foreach (MainMenuHeroScoll.Heroes m in input.unsummonList) {
            //Check we can afford it.
            if (input.heroEnergy.ContainsKey((int)m)) {
                // ----------- Setup locals --------------
                int localEnergy = input.heroEnergy[(int)m];

                // ------------------ Test Exit conditions ----------- //
                if ((localEnergy > 0 &&
                    localEnergy < heroCost.value &&
                    localEnergy > maxSummonEnergy &&
                    !(localEnergy + Trial_Bot_Hand.instance.GetSideEnergyCount(input.bot._Dark_DO_NOT_USE) < heroCost.value)) &&
                    freeSlot) {
                    output = 1;
                    target = (int)m;
                    maxSummonEnergy = localEnergy;
                }
            }
        }
        // When any candidate was found, this returns the summon (action code 1) on that hero. The
        // later weighing steps are not reached.
        if (maxSummonEnergy > 0)
        {
            return new Tuple<int, int>(output, target);
        }

        // Random Exit in case of Testing Floor
        if (input.bot.heroPower == 2)
        {
            // The loop body runs once: a drawn action with no valid target falls through to
            // chooser = true, and control moves on to the weighted pass instead of drawing again.
            bool chooser = false;
            while (!chooser)
            {
                // Random.Range with int bounds excludes the upper bound, so go is 0 through 4,
                // matching the five action codes.
                int go = UnityEngine.Random.Range(0, 5);
                switch (go) 
                {
                    case 0: // Skip
                    {
                        return new Tuple<int, int>(go, target);
                    }
                    case 1: // Summon
                    {
                        if (input.unsummonList.Count > 0) {
                            // Picks a uniformly random unsummoned hero id from the list.
                            return new Tuple<int, int>(go, (int)input.unsummonList[(int)UnityEngine.Random.Range(0, input.unsummonList.Count)]);
                        }
                        break;
                    }
                    case 2: // Give Ally
                    {
                        if (input.yourHeroes.Count > 0) {
                            return new Tuple<int, int>(go, input.yourHeroes[(int)UnityEngine.Random.Range(0, input.yourHeroes.Count)]);
                        }
                        break;
                    }
                    case 3: // Give Enemy
                    {
                        if (input.opponentHeroes.Count > 0) {
                            return new Tuple<int, int>(go, input.opponentHeroes[(int)UnityEngine.Random.Range(0, input.opponentHeroes.Count)]);
                        }
                        break;
                    }
                    case 4: // Activate Ability
                    {
                        // Activation is offered only when no human shares the bot's side; the
                        // first own hero, in list order rather than at random, that is not active
                        // on the bot's side and that Hero_Stage allows is returned.
                        if (isDivine && input.yourHeroes.Count > 0)
                        {
                            foreach (int h in input.yourHeroes) {
                                if (input.bot._Dark_DO_NOT_USE) {
                                    if (!darkActiveHeros.value.Contains(h) && Hero_Stage.me.CanActivateHeroAbility(h)) {
                                        return new Tuple<int, int>(go, h);
                                    }
                                }
                                else {
                                    if (!lightActiveHeros.value.Contains(h) && Hero_Stage.me.CanActivateHeroAbility(h)) {
                                        return new Tuple<int, int>(go, h);
                                    }
                                }
                            }
                        }
                        break;
                    }
                }
                chooser = true;
            }
        }

        // ------------------ AI Weight Processing ------------------ #
        // ------------------ Step 1, Generate a unique list of worthwhile heros ------------------ #
        List<MainMenuHeroScoll.Heroes> processList = new List<MainMenuHeroScoll.Heroes>();
        // Builds a list with each hero once: all unsummoned heroes, then own and opponent heroes
        // not already listed, so a hero found in two lists is weighted only once.
        processList.AddRange(input.unsummonList);
        foreach (int h in input.yourHeroes)
        {
            if (!(processList.Contains((MainMenuHeroScoll.Heroes)h))) {
                processList.Add((MainMenuHeroScoll.Heroes)h);
            }
        }
        foreach (int h in input.opponentHeroes) {
            if (!(processList.Contains((MainMenuHeroScoll.Heroes)h))) {
                processList.Add((MainMenuHeroScoll.Heroes)h);
            }
        }

        // ------------------ Step 2, Process each hero ------------------ #
        foreach (MainMenuHeroScoll.Heroes h in processList) {
            // ------------------ Step 2a, Find Weight block ------------------ #
            bool foundWeight = false;
            // Uses the first weight entry whose heroID matches; the break below stops the scan, so
            // later entries for the same hero are ignored.
            for (int i = 0; i < aiBaseList.weightList.Count; i++) {
                if (aiBaseList.weightList[i].heroID == h) {
                    foundWeight = true;
                    // ------------------ Step 2b, Check if there is a function we need to call for more dynamic logic ------------------ #
                    // Meaning i might have to write a bunch of these :(
                    float wantBase;
                    float threatBase;
                    // The named method must be a public instance method of this class taking one
                    // networkInputs; otherwise GetMethod returns null and the call fails. Only the
                    // first two tuple items are used here.
                    if (!String.IsNullOrEmpty(aiBaseList.weightList[i].logicFunction)) {
                        object[] param = {input};
                        Tuple<float, float, bool> funcRes = (Tuple<float, float, bool>)typeof(Trial_Bot_Hero_Stage).GetMethod(aiBaseList.weightList[i].logicFunction, BindingFlags.Public | BindingFlags.Instance, null, CallingConventions.Any, new Type[] { typeof(networkInputs) }, null).Invoke(this, param);

                        // Example: baseWant 1.2 plus a logic want of 0.5 gives 1.7, clamped to
                        // 1.5; modifiers are then added to this value before the final clamp.
                        wantBase = Mathf.Clamp(funcRes.Item1 + aiBaseList.weightList[i].baseWant, 0f, 1.5f);
                        threatBase = Mathf.Clamp(funcRes.Item2 + aiBaseList.weightList[i].baseThreat, 0f, 1.5f);
                    }
                    else {
                        wantBase = aiBaseList.weightList[i].baseWant;
                        threatBase = aiBaseList.weightList[i].baseThreat;
                    }
                    // ------------------ Step 2c, Check if we have Modifiers -------------------#
                    if (aiBaseList.weightList[i].logicModifiers != null) {
                        // Modifier sums are added after the logic clamp, so the clamp on the next
                        // lines is what bounds the stored want and threat.
                        wantBase += ProcessHeroWeights(aiBaseList.weightList[i].logicModifiers.wantWeights, input);
                        threatBase += ProcessHeroWeights(aiBaseList.weightList[i].logicModifiers.threatWeights, input);
                    }
                    wantDict.Add(h, Mathf.Clamp(wantBase, 0f, 1.5f));
                    threatDict.Add(h, Mathf.Clamp(threatBase, 0f, 1.5f));
                    break;
                }
            }
            // ------------------ Add default if we don't have a block ------------------ #
            if (!foundWeight) {
                // Heroes with no weight entry score 0, which still ties with the starting best
                // values of 0 in the decision pass.
                wantDict.Add(h, 0f);
                threatDict.Add(h, 0f);
            }
        }


        // ------------------ AI Desicion Processing ------------------ #
        float bestWant = 0f;
        // Each group pairs a best value with the heroes tied at it: bestActivate and activateList
        // for preferential summons, bestOpponent and opponenetList for other affordable summons,
        // bestYou and yourList for boosting own heroes, bestYouThreatsum and yourThreatList for
        // opponent threats, bestActivateThreat and activateThreatList for own abilities.
        float bestActivate = 0f;
        List<int> activateList = new List<int>();

        float bestSummon = 0f;
        float bestOpponent = 0f;
        List<int> opponenetList = new List<int>();

        float bestGive = 0f;
        float bestYou = 0f;
        List<int> yourList = new List<int>();

        float bestGiveThreatsum = 0f;
        float bestYouThreatsum = 0f;
        List<int> yourThreatList = new List<int>();

        float bestActivateThreatsum = 0f;
        float bestActivateThreat = 0f;
        List<int> activateThreatList = new List<int>();

        // Every hero value is walked: an unsummoned hero is weighed for summoning, an opponent's hero
        // as a threat, and one of the bot's side's heroes for energy and its ability.
        foreach (MainMenuHeroScoll.Heroes h in Enum.GetValues(typeof(MainMenuHeroScoll.Heroes))) {
            // If Unsummoned, summon weight and activate is activation weight
            if (input.unsummonList.Contains(h)){
                // ------------------ Use Local Variables to account for dynamic energy ------------------ #
                if (input.heroEnergy.ContainsKey((int)h)) {
                    int localEnergy = input.heroEnergy[(int)h];
                    // ------------------ Is the Hero Prefrential? ------------------ #

                    // A summon is preferential if we can summon, and we either accept that we threw it away, our opponent has enabled help, we have remaining summons, or we are in single player mode
                    if (Trial_Bot_Hand.instance.GetSideEnergyCount(input.bot._Dark_DO_NOT_USE) + localEnergy >= heroCost.value) {
                        // Only affordable summons reach here: the side pool plus the hero's own
                        // energy must reach heroCost. A summon is preferential when no human
                        // shares the bot's side, or when connected human players, on either side,
                        // hold no energy in total; a full side or a bot with no energy overrides
                        // both.
                        bool prefrentialSummon = false;
                        if (!isDivine) {
                            int playerRollup = 0;
                            foreach (PlayerInfo p in players.value) {
                                if (!p.bot && !p.disconected) {
                                    playerRollup += p.EnergyLevel;
                                }
                            }
                            if (playerRollup == 0) {
                                prefrentialSummon = true;
                            }
                        }
                        else if (isDivine) {
                            prefrentialSummon = true;
                        }

                        if (!freeSlot || input.bot.EnergyLevel <= 0) {
                            prefrentialSummon = false;
                        }

                        // ------------ Preferential Summon --------------- #
                        if (prefrentialSummon) {
                            float val = 0f;
                            if (wantDict.ContainsKey(h)) {
                                val = wantDict[h];
                            }
                            // bestWant and the other running sums add every candidate's value, not
                            // just the best; bestWant and bestGive are compared with the threat
                            // sum at the end.
                            bestWant += val;

                            // We've matched best val
                            if (val == bestActivate) {
                                // Ties join the current list and a higher value replaces it.
                                // Because the best starts at 0, heroes weighted 0 can fill the
                                // list until a positive value clears it; example: values 0, 0.4,
                                // 0.4 leave two heroes at 0.4.
                                activateList.Add((int)h);
                            }
                            // We found a new besties
                            else if (val > bestActivate) {
                                activateList.Clear();
                                activateList.Add((int)h);
                                bestActivate = val;
                            }
                        }
                        // ------------ Kinda Useful Summon --------------- #
                        else {
                            float val = 0f;
                            if (wantDict.ContainsKey(h)) {
                                val = wantDict[h];
                            }
                            bestSummon += val;

                            // We've matched best val
                            if (val == bestOpponent) {
                                opponenetList.Add((int)h);
                            }
                            // We found a new besties
                            else if (val > bestOpponent) {
                                opponenetList.Clear();
                                opponenetList.Add((int)h);
                                bestOpponent = val;
                            }
                        }
                    }
                }
            }
                // ------------------ Unsummoned Threat ------------------ - //
                else if (input.opponentHeroes.Contains((int)h)) {
                    // Opponent heroes count as energy targets only while the bot has energy; their
                    // threat weight, not their want, ranks them.
                    if (input.bot.EnergyLevel > 0) {
                        float val = 0f;

                        if (threatDict.ContainsKey((MainMenuHeroScoll.Heroes)h)) {
                            val = threatDict[(MainMenuHeroScoll.Heroes)h];
                        }

                        bestGiveThreatsum += val;

                        // We've matched best val
                        if (val == bestYouThreatsum) {
                            yourThreatList.Add((int)h);
                        }
                        // We found a new besties
                        else if (val > bestYouThreatsum) {
                            yourThreatList.Clear();
                            yourThreatList.Add((int)h);
                            bestYouThreatsum = val;
                        }
                    }
                }
                else if (input.yourHeroes.Contains((int)h)) {
                    // Own heroes are ranked by want twice: as energy targets when the bot has
                    // energy, and as ability candidates whatever the bot's energy.
                    float val = 0f;
                    if (wantDict.ContainsKey(h)) {
                        val = wantDict[h];
                    }
                    if (input.bot.EnergyLevel > 0) {
                        bestGive += val;

                        // We've matched best val
                        if (val == bestYou) {
                            yourList.Add((int)h);
                        }
                        // We found a new besties
                        else if (val > bestYou) {
                            yourList.Clear();
                            yourList.Add((int)h);
                            bestYou = val;
                        }
                    }

                    // Are we activating or not
                    if (input.heroEnergy.ContainsKey((int)h)) {
                        bool activated = false;
                        // A hero active in either side's list is passed over, unlike the random
                        // pass, which checks only the bot's own side list.
                        if (lightActiveHeros.value.Contains((int)h) || darkActiveHeros.value.Contains((int)h)) {
                            activated = true;
                        }

                        if (Hero_Stage.me.CanActivateHeroAbility((int)h) && !activated) {
                            bestActivateThreatsum += val;

                            // We've matched best val
                            if (val == bestActivateThreat) {
                                activateThreatList.Add((int)h);
                            }
                            // We found a new besties
                            else if (val > bestActivateThreat) {
                                activateThreatList.Clear();
                                activateThreatList.Add((int)h);
                                bestActivateThreat = val;
                            }
                        }
                    }
                }
        }

        // ---------------- Compare All Lists, -1 if they are empty --------------------- //

        if (activateList.Count == 0) {
            // An empty list sets its best to -1 so it loses the comparisons below; a non-empty
            // list keeps a value of 0 or more.
            bestActivate = -1f;
        }
        if (yourList.Count == 0) {
            bestYou = -1f;
        }
        if (activateThreatList.Count == 0) {
            bestActivateThreat = -1f;
        }
        if (opponenetList.Count == 0) {
            bestOpponent = -1f;
        }
        if (yourThreatList.Count == 0) {
            bestYouThreatsum = -1f;
        }


        // ------------------ Final Desicions ------------------ #
        if (bestActivateThreat > 0.1) {
            // Ability use wins outright when the best ready own hero weighs more than 0.1.
            output = 4;
        }
        else if (bestOpponent == 1f || bestOpponent > bestActivate * 1.2 || bestOpponent > bestYou * 1.2 || bestOpponent > bestYouThreatsum * 1.2) {
            // Skip wins when the best non-preferential summon is exactly 1 or beats another best
            // by 20 percent. Example: bestOpponent 0.5 against bestActivate 0.4 gives 0.5 > 0.48,
            // so skip. With every list empty, -1 > -1.2 also holds and the result is skip.
            output = 0;
        }
        else if (bestActivate > bestYou) {
            // This holds only with a non-empty activateList, since an empty list's -1 cannot
            // exceed bestYou; the same reasoning holds for codes 2 and 3, so each chosen code has
            // a non-empty list for the final draw.
            output = 1;
        }
        else if (bestYou > bestYouThreatsum) {
            output = 2;
        }
        else if (bestYouThreatsum > 0) {
            // If no branch matches, output stays -1 and RunBot takes no action.
            output = 3;
        }
        // ------------------ If They can't do their prefered actions, try somthing ------------------ #
        if (input.bot.heroPower < 4 && output != 4) {
            // Below heroPower 4, and unless ability use was chosen, a non-empty list starts a
            // random fallback that can overwrite the weighted choice.
            if (activateList.Count>0 || yourList.Count>0 || yourThreatList.Count>0 || activateThreatList.Count>0) {
                Debug.Log("Bot: Running P4 hero stage randomiser.");
                // chooser starts false only when at least one case below can succeed, so the loop
                // ends once Random.Range(1, 6), which yields 1 through 5, lands on such a case.
                bool chooser = !((activateList.Count > 0 && maxSummonEnergy > 0) || yourList.Count > 0 || yourThreatList.Count > 0 || (activateThreatList.Count > 0 && bestActivateThreat > 0) || (opponenetList.Count > 0 && bestOpponent > 0));
                while (!chooser) {
                    int go = UnityEngine.Random.Range(1, 6);
                    switch (go) {
                        case 1: { // Activate
                            if (activateList.Count > 0 && maxSummonEnergy > 0) {
                                output = go;
                                chooser = true;
                            }
                            break;
                        }
                        case 2: { // Your Side
                            if (yourList.Count > 0) {
                                output = go;
                                chooser = true;
                            }
                            break;
                        }
                        case 3: { // Opponent Side
                            if (yourThreatList.Count > 0) {
                                output = go;
                                chooser = true;
                            }
                            break;
                        }
                        case 4: { // Force active Your
                            if (activateThreatList.Count > 0 && bestActivateThreat > 0) {
                                output = go;
                                chooser = true;
                            }
                            break;
                        }
                        case 5: { // No Max Summon Energy
                            if (opponenetList.Count > 0 && bestOpponent > 0) {
                                // Case 5 maps to skip, code 0, rather than to its own number.
                                output = 0;
                                chooser = true;
                            }
                            break;
                        }
                    }
                }
            }
        }

        // ---------------- Check for "Abort  Mission" Type Odd Code --------------------- //
        if (input.bot.heroPower >= 7) {
            // From heroPower 7 up, if the summed opponent threat exceeds either the summed
            // preferential want or the summed own-hero want, energy goes to an opponent hero when
            // one is listed, replacing any earlier choice.
            if (bestGiveThreatsum > bestWant || bestGiveThreatsum > bestGive) {
                if (yourThreatList.Count > 0) {
                    output = 3;
                }
            }
        }

        // ------------------ Final Choser ------------------ #
        switch (output) {
            // Each list is non-empty when its code is chosen, so Random.Range(0, Count) gives a
            // valid index; codes 0 and -1 keep target at -1.
            case 1: {
                 target = activateList[(int)UnityEngine.Random.Range(0, activateList.Count)];
                 break;
            }
            case 2: {
                 target = yourList[(int)UnityEngine.Random.Range(0, yourList.Count)];
                 break;
            }
            case 3: {
                 target = yourThreatList[(int)UnityEngine.Random.Range(0, yourThreatList.Count)];
                 break;
            }
            case 4: {
                target = activateThreatList[(int)UnityEngine.Random.Range(0, activateThreatList.Count)];
                break;
            }
        }
        return new Tuple<int, int>(output, target);
    }

    /// <summary>
    /// Sums the weight of every block whose side and location both match the board. Side is
    /// absolute: darkSide means the hero sits on the dark side, found in yourHeroes for a dark bot
    /// or in opponentHeroes for a light bot; noSide always matches. Example: a light bot with hero
    /// X in opponentHeroes and a block (X, darkSide, opponentSide, 0.2) adds 0.2.
    /// </summary>
    private float ProcessHeroWeights(BotHeroWeightObj.weightBlock[] weights, networkInputs input) {
        float sumWeight = 0f;
        foreach (BotHeroWeightObj.weightBlock block in weights) {
            bool validSide = false;
            switch (block.inSide)
            {
                case BotHeroWeightObj.Sides.noSide:
                {
                    validSide = true;
                    break;
                }
                case BotHeroWeightObj.Sides.darkSide:
                {
                    if (input.yourHeroes.Contains((int)block.hero) && input.bot._Dark_DO_NOT_USE)
                    {
                        validSide = true;
                    }
                    else if (input.opponentHeroes.Contains((int)block.hero) && !input.bot._Dark_DO_NOT_USE)
                    {
                        validSide = true;
                    }
                    break;
                }
                case BotHeroWeightObj.Sides.lightSide:
                {
                    if (input.yourHeroes.Contains((int)block.hero) && !input.bot._Dark_DO_NOT_USE)
                    {
                        validSide = true;
                    }
                    else if (input.opponentHeroes.Contains((int)block.hero) && input.bot._Dark_DO_NOT_USE)
                    {
                        validSide = true;
                    }
                    break;
                }
            }

            bool validList = false;
            // A location value outside the three cases leaves validList false, so the block adds
            // nothing.
            switch (block.inList)
            {
                case BotHeroWeightObj.Locations.toSummon:
                {
                    if (input.unsummonList.Contains(block.hero))
                    {
                        validList = true;
                    }
                    break;
                }
                case BotHeroWeightObj.Locations.yourSide:
                {
                    if (input.yourHeroes.Contains((int)block.hero))
                    {
                        validList = true;
                    }
                    break;
                }
                case BotHeroWeightObj.Locations.opponentSide:
                {
                    if (input.opponentHeroes.Contains((int)block.hero))
                    {
                        validList = true;
                    }
                    break;
                }
            }
            if (validSide && validList) {
                sumWeight += block.weight;
            }
        }
        return sumWeight;
    }

    /// <summary>
    /// Hero_Stage takes a numeric player id here, so bot.id must parse as an integer or int.Parse
    /// throws a FormatException. The fixed en-US culture keeps parsing the same on any device
    /// locale.
    /// </summary>
    private void Summon_Hero(PlayerInfo bot, int target)
    {
        Hero_Stage.me.BotBuyHero(int.Parse(bot.id, new CultureInfo("en-US")), target);
    }

    private void Send_Hero_Energy(PlayerInfo bot, int target, bool give)
    {
        // Sends one add-energy request for the target hero under the bot's string id.
        Hero_Stage.me.botSendAddEnergy(bot.id, target);
    }

    private void BotActivateHeroAbility(PlayerInfo bot, int target) {
        // Requests an ability toggle for the target hero under the bot's id; RunNetwork picks only
        // own-side heroes for this code.
        Hero_Stage.me.botSendToggleAbility(bot.id, target);
    }

    /// <summary>
    /// Adds one unit to the bot's count for the hero, creating the bot's and the hero's entries on
    /// first use. Ids that are not bots are logged as errors and not tracked.
    /// </summary>
    public void BotGiveHeroSummonEnergy(string botID, int heroID)
    {
        if (!Trial_Bot_Hand.instance.PlayerIsBot(botID))
        {
            Debug.LogError("Bot: BotGiveHeroSummonEnergy not a bot. "+botID);
            return;
        }

        if (!botHeroSummonEnergyTracker.ContainsKey(botID))
        {
            botHeroSummonEnergyTracker.Add(botID, new Dictionary<int, int>());
        }

        if (!botHeroSummonEnergyTracker[botID].ContainsKey(heroID))
        {
            botHeroSummonEnergyTracker[botID].Add(heroID, 0);
        }

        botHeroSummonEnergyTracker[botID][heroID] += 1;
    }

    /// <summary>
    /// Returns the UI energy required to compensate for the energy that went toward hero summon.
    /// </summary>
    public int BotHeroSummonRefund(string botID)
    {
        int refund = 0;
        // A bot with no tracked gifts gets 0. Otherwise the counts for all its heroes are summed
        // and then cleared, so a second call returns 0 until new energy is given. Example: counts
        // 2 and 1 give a refund of 3.
        if (!botHeroSummonEnergyTracker.ContainsKey(botID))
        {
            return refund;
        }

        foreach (int heroSummonedCount in botHeroSummonEnergyTracker[botID].Values)
        {
            refund += heroSummonedCount;
        }
        botHeroSummonEnergyTracker[botID].Clear();
        return refund;
    }

    public void BotHeroSummon(string botID, int heroID)
    {
        // Zeroes the count for a hero once summoned, so energy that ended in a summon is left out
        // of the next refund; ids never tracked are ignored.
        if (botHeroSummonEnergyTracker.ContainsKey(botID) && botHeroSummonEnergyTracker[botID].ContainsKey(heroID))
        {
            botHeroSummonEnergyTracker[botID][heroID] = 0;
        }
    }

    // ------------------ Hero Logic Functions (looked up by name) ------------------ #

    public Tuple<float, float, bool> Base_Mukaki(networkInputs input)
    {
        // Each logic method returns (want, threat, activate), and RunNetwork adds the first two to
        // the hero's base weights; names must match the weight list's logicFunction strings
        // exactly. This one only sets activate.
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        // With roomType 0, activate when connected light players outnumber connected dark players
        // and at least one dark player is connected; example: 3 light and 2 dark sets it, 3 light
        // and 0 dark does not.
        if (roomType.value == 0)
        {
            int lightCount = 0;
            int darkCount = 0;
            foreach (PlayerInfo p in players.value)
            {
                if (!p.disconected && p._Dark_DO_NOT_USE)
                {
                    darkCount++;
                }
                else if (!p.disconected && !p._Dark_DO_NOT_USE)
                {
                    lightCount++;
                }
            }
            if (lightCount > darkCount && darkCount != 0)
            {
                activate = true;
            }
        }
        else
        {
            // Otherwise only the first connected light player in list order is checked, and
            // activate is set if that player holds any cards.
            foreach (PlayerInfo p in players.value)
            {
                if (!p.disconected && !p._Dark_DO_NOT_USE)
                {
                    if (p.cardCount > 0)
                    {
                        activate = true;
                    }
                    break;
                }
            }
        }
        // Seal state can veto activation: when sealCount + 1 reaches maxSeals and godSide is true,
        // activate is cleared; example: sealCount 4 with maxSeals 5 vetoes.
        if (Seal_Stage.me.sealCount + 1 >= Seal_Stage.me.maxSeals.value && Seal_Stage.me.godSide)
        {
            activate = false;
        }
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    /// <summary>
    /// Sets activation only; with roomType 0, any connected light player is enough.
    /// </summary>
    public Tuple<float, float, bool> Base_Makari(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        if (roomType.value == 0)
        {
            int lightCount = 0;
            foreach (PlayerInfo p in players.value)
            {
                if (!p.disconected && !p._Dark_DO_NOT_USE)
                {
                    lightCount++;
                }
            }
            if (lightCount > 0)
            {
                activate = true;
            }
        }
        else
        {
            UI_Trial_Mat trialMatUI = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>();
            // Otherwise compares hero counts on the mat: activate when light has exactly 7 or more
            // than one hero beyond dark; example: dark 2, light 4 passes since 4 > 3, while dark
            // 3, light 4 does not.
            int darkHeroCount = trialMatUI.GetHeroCount(true);
            int lightHeroCount = trialMatUI.GetHeroCount(false);
            if (lightHeroCount == 7 || lightHeroCount > darkHeroCount + 1)
            {
                activate = true;
            }
        }
        // Same seal veto as Base_Mukaki, but applied when godSide is false.
        if (Seal_Stage.me.sealCount + 1 >= Seal_Stage.me.maxSeals.value && !Seal_Stage.me.godSide)
        {
            activate = false;
        }
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    /// <summary>
    /// Activates when any connected player on the opposing side still has energy.
    /// </summary>
    public Tuple<float, float, bool> Base_Herclaus(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        foreach (PlayerInfo p in players.value)
        {
            if (!p.disconected && input.bot._Dark_DO_NOT_USE != p._Dark_DO_NOT_USE && p.EnergyLevel > 0)
            {
                activate = true;
                break;
            }
        }
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    /// <summary>
    /// Always flags activation and adds no weight.
    /// </summary>
    public Tuple<float, float, bool> Base_Cerkles(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = true;
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    /// <summary>
    /// Activates when any connected opposing player holds cards; the loop keeps running after a
    /// match, which does not change the result.
    /// </summary>
    public Tuple<float, float, bool> Base_Krokos(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        foreach (PlayerInfo p in players.value)
        {
            if (!p.disconected && input.bot._Dark_DO_NOT_USE != p._Dark_DO_NOT_USE && p.cardCount > 0)
            {
                activate = true;
            }
        }
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    /// <summary>
    /// Totals cards per side over connected players and activates when the bot's side trails by at
    /// least two. Example: a dark bot with 3 cards against 5 light cards gives 3 + 1 &lt; 5, so it
    /// activates; against 4 it does not.
    /// </summary>
    public Tuple<float, float, bool> Base_Zermes(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        int darkCards = 0;
        int lightCards = 0;
        foreach (PlayerInfo p in players.value)
        {
            if (!p.disconected && p._Dark_DO_NOT_USE)
            {
                darkCards += p.cardCount;
            }
            else if (!p.disconected && !p._Dark_DO_NOT_USE)
            {
                lightCards += p.cardCount;
            }
        }
        if (input.bot._Dark_DO_NOT_USE && darkCards + 1 < lightCards)
        {
            activate = true;
        }
        else if (!input.bot._Dark_DO_NOT_USE && lightCards + 1 < darkCards)
        {
            activate = true;
        }
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    /// <summary>
    /// Adds nothing to either weight and leaves activation off; EXI_Kyros, EXII_Gaius,
    /// EXII_Aristotle, EXIII_Amicus, EXIII_Cato, EXIII_Monitor, EXIII_Neferu and EXIV_Akro return
    /// the same.
    /// </summary>
    public Tuple<float, float, bool> EXI_Sulpicius(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    /// <summary>
    /// Activates when the mat's hero energy count for the bot's side reaches heroCost.
    /// </summary>
    public Tuple<float, float, bool> EXI_Varius(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().GetHeroEnergyCount(input.bot._Dark_DO_NOT_USE) >= heroCost.value)
        {
            activate = true;
        }
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    public Tuple<float, float, bool> EXI_Kyros(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    /// <summary>
    /// Activates when any connected opposing player holds cards, stopping at the first match.
    /// </summary>
    public Tuple<float, float, bool> EXI_Regulus(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        foreach (PlayerInfo p in players.value)
        {
            if (!p.disconected && p._Dark_DO_NOT_USE != input.bot._Dark_DO_NOT_USE && p.cardCount > 0)
            {
                activate = true;
                break;
            }
        }
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    /// <summary>
    /// Finds the smallest card count per side among connected players and activates when the bot's
    /// side has the strictly lower minimum. A side with no connected players keeps int.MaxValue, so
    /// any count on the other side is lower. Example: dark minimum 1 and light minimum 3 activates
    /// for a dark bot.
    /// </summary>
    public Tuple<float, float, bool> EXI_Timaios(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        int darkMinCards = int.MaxValue;
        int lightMinCards = int.MaxValue;
        foreach (PlayerInfo p in players.value)
        {
            if (!p.disconected)
            {
                if (p._Dark_DO_NOT_USE && p.cardCount < darkMinCards)
                {
                    darkMinCards = p.cardCount;
                }
                else if (!p._Dark_DO_NOT_USE && p.cardCount < lightMinCards)
                {
                    lightMinCards = p.cardCount;
                }
            }
        }
        if (input.bot._Dark_DO_NOT_USE)
        {
            if (darkMinCards < lightMinCards)
            {
                activate = true;
            }
        }
        else if (lightMinCards < darkMinCards)
        {
            activate = true;
        }
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    /// <summary>
    /// Always flags activation and adds no weight, as Base_Cerkles does.
    /// </summary>
    public Tuple<float, float, bool> EXI_Drusus(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = true;
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    public Tuple<float, float, bool> EXII_Nikos(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        // Activates when any hero on the bot's side of the mat has 0 energy.
        UI_Trial_Mat trialMatUI = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>();
        foreach (MainMenuHeroScoll.Heroes h in trialMatUI.GetSideHeroes(input.bot._Dark_DO_NOT_USE))
        {
            if (trialMatUI.Get_Hero(h).energy == 0)
            {
                activate = true;
                break;
            }
        }
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    /// <summary>
    /// Same test as EXI_Regulus: any connected opposing player with cards activates.
    /// </summary>
    public Tuple<float, float, bool> EXII_Caelius(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        foreach (PlayerInfo p in players.value)
        {
            if (!p.disconected && p._Dark_DO_NOT_USE != input.bot._Dark_DO_NOT_USE && p.cardCount > 0)
            {
                activate = true;
                break;
            }
        }
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    public Tuple<float, float, bool> EXII_Gaius(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    public Tuple<float, float, bool> EXII_Alkaios(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        // Activates when the bot's side holds strictly more pooled energy than the other side;
        // equal pools leave it off.
        int darkEnergy = Trial_Bot_Hand.instance.GetSideEnergyCount(true);
        int lightEnergy = Trial_Bot_Hand.instance.GetSideEnergyCount(false);
        if (input.bot._Dark_DO_NOT_USE)
        {
            if (darkEnergy > lightEnergy)
            {
                activate = true;
            }
        }
        else if (lightEnergy > darkEnergy)
        {
            activate = true;
        }
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    public Tuple<float, float, bool> EXII_Lysander(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        int maxElementCount = 0;
        // Elements 1 through 4 are counted on the bot's side and the largest count is kept. Want
        // rises 0.1 per unit of that count, and activation needs it to reach heroCost. Example:
        // counts 2, 5, 1, 0 give 5, so want 0.5, which activates when heroCost is 5 or less.
        for (int element = 1; element <= 4; element++)
        {
            int elementCount = Trial_Bot_Hand.instance.GetSideElementCount(input.bot._Dark_DO_NOT_USE, element);
            if (elementCount > maxElementCount)
            {
                maxElementCount = elementCount;
            }
        }
        want += maxElementCount * 0.1f;
        if (maxElementCount >= heroCost.value)
        {
            activate = true;
        }
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    public Tuple<float, float, bool> EXII_Aristotle(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    public Tuple<float, float, bool> EXIII_Amicus(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    public Tuple<float, float, bool> EXIII_Cassius(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        int darkCards = 0;
        int lightCards = 0;
        int allyCount = 0;
        // Sums cards per side over connected players and counts connected players on the bot's
        // side as allies.
        foreach (PlayerInfo p in players.value)
        {
            if (!p.disconected)
            {
                if (p._Dark_DO_NOT_USE)
                {
                    darkCards += p.cardCount;
                    if (input.bot._Dark_DO_NOT_USE)
                    {
                        allyCount++;
                    }
                }
                else
                {
                    lightCards += p.cardCount;
                    if (!input.bot._Dark_DO_NOT_USE)
                    {
                        allyCount++;
                    }
                }
            }
        }
        // cardDifference is the opponent's cards minus the bot side's: an opponent lead raises
        // want by 0.03 per card, a bot-side lead raises threat by 0.04 per card.
        int cardDifference = 0;
        if (input.bot._Dark_DO_NOT_USE)
        {
            cardDifference = lightCards - darkCards;
        }
        else
        {
            cardDifference = darkCards - lightCards;
        }
        if (cardDifference > 0)
        {
            want = cardDifference * 0.03f;
        }
        else if (cardDifference < 0)
        {
            cardDifference *= -1;
            threat = cardDifference * 0.04f;
        }
        // Activates when the bot side's cards plus its ally count still fall short of the
        // opponent's. Example: dark bot, two dark players holding 4 cards, light holding 10: the
        // difference 6 gives want 0.18, and 4 + 2 < 10 activates.
        if (input.bot._Dark_DO_NOT_USE)
        {
            if (darkCards + allyCount < lightCards)
            {
                activate = true;
            }
        }
        else if (lightCards + allyCount < darkCards)
        {
            activate = true;
        }
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    public Tuple<float, float, bool> EXIII_Alexios(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        MainMenuHeroScoll.Heroes[] opponentSide;
        int cooldownCount = 0;
        // Reads the opposing side's heroes from the mat; below, those on cooldown are counted,
        // skipping hero value 0 and base_makari, want is 0.1 per counted hero, and any count
        // activates.
        if (input.bot._Dark_DO_NOT_USE)
        {
            opponentSide = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().GetSideHeroes(false);
        }
        else
        {
            opponentSide = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().GetSideHeroes(true);
        }
        foreach (MainMenuHeroScoll.Heroes h in opponentSide)
        {
            if ((int)h != 0 && h != MainMenuHeroScoll.Heroes.base_makari && Trial_Cooldown_Manager.instance.IsOnCooldown((int)h))
            {
                cooldownCount++;
            }
        }
        want = cooldownCount * 0.1f;
        if (cooldownCount != 0)
        {
            activate = true;
        }
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    public Tuple<float, float, bool> EXIII_Cato(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    public Tuple<float, float, bool> EXIII_Monitor(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    public Tuple<float, float, bool> EXIII_Neferu(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    public Tuple<float, float, bool> EXIV_Bramir(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        UI_Trial_Mat trialMatUI = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>();
        int totalEnergy = 0;
        foreach (MainMenuHeroScoll.Heroes h in trialMatUI.GetSideHeroes(input.bot._Dark_DO_NOT_USE))
        {
            totalEnergy += trialMatUI.Get_Hero(h).energy;
        }
        // totalEnergy / heroCost.value is integer division, truncated before scaling. Example:
        // total 7 with heroCost 3 gives 2, so want and threat are 0.2; totals below heroCost add
        // nothing.
        want += totalEnergy / heroCost.value * 0.1f;
        threat = want;
        // Any energy on the bot side's heroes activates, even when the weight contribution is 0.
        if (totalEnergy > 0)
        {
            activate = true;
        }
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    public Tuple<float, float, bool> EXIV_Akro(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    public Tuple<float, float, bool> EXIV_Veeph(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        UI_Trial_Mat trialMatUI = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>();
        MainMenuHeroScoll.Heroes[] sideHeroes = trialMatUI.GetSideHeroes(input.bot._Dark_DO_NOT_USE);
        // Want grows 0.05 per hero on the bot's side and threat 0.05 per hero on the opposing
        // side; example: 3 own and 4 opposing heroes give 0.15 and 0.2. Any own hero activates.
        want += sideHeroes.Length * 0.05f;
        sideHeroes = trialMatUI.GetSideHeroes(!input.bot._Dark_DO_NOT_USE);
        threat += sideHeroes.Length * 0.05f;
        sideHeroes = trialMatUI.GetSideHeroes(input.bot._Dark_DO_NOT_USE);
        if (sideHeroes.Length != 0)
        {
            activate = true;
        }
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    public Tuple<float, float, bool> EXIII_LinHu(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        // Activates when the opposing side has two or more heroes on the mat.
        if (UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().GetSideHeroes(!input.bot._Dark_DO_NOT_USE).Length > 1)
        {
            activate = true;
        }
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    public Tuple<float, float, bool> EXIV_YanShuChi(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        // Counts the bot side's heroes whose ability Hero_Stage allows, skipping hero value 0 and
        // base_makari; any such hero activates.
        MainMenuHeroScoll.Heroes[] sideHeroes = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>().GetSideHeroes(input.bot._Dark_DO_NOT_USE);
        int readyCount = 0;
        foreach (MainMenuHeroScoll.Heroes h in sideHeroes)
        {
            if (Hero_Stage.me.CanActivateHeroAbility((int)h) && h != MainMenuHeroScoll.Heroes.base_makari && (int)h != 0)
            {
                readyCount++;
            }
        }
        if (readyCount > 0)
        {
            activate = true;
        }
        return new Tuple<float, float, bool>(want, threat, activate);
    }

    public Tuple<float, float, bool> EXIV_Likulau(networkInputs input)
    {
        float want = 0f;
        float threat = 0f;
        bool activate = false;
        UI_Trial_Mat trialMatUI = UI_Trial_Manager.me.Get_Menu(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat).GetComponent<UI_Trial_Mat>();
        MainMenuHeroScoll.Heroes[] sideHeroes = trialMatUI.GetSideHeroes(!input.bot._Dark_DO_NOT_USE);
        // Mirror of EXIV_Veeph: want counts opposing heroes at 0.05 each, threat counts own
        // heroes, and activation needs two or more opposing heroes.
        want += sideHeroes.Length * 0.05f;
        sideHeroes = trialMatUI.GetSideHeroes(input.bot._Dark_DO_NOT_USE);
        threat += sideHeroes.Length * 0.05f;
        sideHeroes = trialMatUI.GetSideHeroes(!input.bot._Dark_DO_NOT_USE);
        if (sideHeroes.Length > 1)
        {
            activate = true;
        }
        return new Tuple<float, float, bool>(want, threat, activate);
    }
}
