using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The player's save: profile, currency, unlocks, skin choices and read articles. It is kept on
/// this device in PlayerSave.json under Application.persistentDataPath and resynced from the
/// server's replies. Game-pass state, whitelists and pending rewards come from the server each
/// session and are not written to the file.
/// </summary>
[CreateAssetMenu(fileName = "PlayerSave", menuName = "GameData/PlayerSave")]
public class PlayerSaveObj : ScriptableObject
{
    /// <summary>
    /// The account's game-pass state as the server reports it; notSet until it has answered.
    /// </summary>
    public enum GamePass { notSet, active, bound, disabled, unbound_valid, unbound_invalid, unbound_steamFail, unbound_authFail, Locked }

    /// <summary>
    /// A reward the server holds for the player; uuid is what a claim sends back.
    /// </summary>
    [Serializable]
    public class Reward
    {
        public string code;
        public string uuid;
    }

    public String_Reference playerName = Text();
    public String_Reference playerEmail = Text();
    public String_Reference playerIcon = Text();
    public String_Reference loginToken = Text();
    public Int_Reference playerTitle = Number(0);
    public Int_Reference coins = Number(0);
    public Int_Reference rewardPoints = Number(0);
    /// <summary>
    /// Index into the available locales; -1 means not chosen yet.
    /// </summary>
    public Int_Reference locale = Number(-1);
    public bool lightSkin;
    public List<string> unlocks = new List<string>();
    /// <summary>
    /// One "SKIN_[hero name]_[skin index]" key per hero whose skin has been chosen.
    /// </summary>
    public List<string> skinSettings = new List<string>();
    public List<string> readArticles = new List<string>();
    /// <summary>
    /// The day (yyyy-MM-dd) the daily values belong to; CheckDay resets them on a new day.
    /// </summary>
    public string lastDay = "";

    // These share the data library's values of the same name, so screens reading the library see
    // what the save holds.
    public Int_Reference playerID => Shared("DataBaseId", ref ownID);
    public Int_Reference playerEXP => Shared("PlayerEXP", ref ownEXP);
    public Int_Reference playerRank => Shared("PlayerRank", ref ownRank);
    public Int_Reference TodaysRewardPoints => Shared("TodaysRewardPoints", ref ownTodaysPoints);
    private Int_Reference TodaysMonera => Shared("TodaysMonera", ref ownTodaysMonera);

    [NonSerialized] public bool hasInitalised;
    [NonSerialized] public bool isLoggedIn;
    [NonSerialized] public GamePass gpState;
    [NonSerialized] public List<string> shopWhitelist = new List<string>();
    [NonSerialized] public List<string> skinWhitelist = new List<string>();
    [NonSerialized] public List<Reward> pendingRewards = new List<Reward>();

    [NonSerialized] private Int_Reference ownID, ownEXP, ownRank, ownTodaysPoints, ownTodaysMonera;

    private static readonly CultureInfo Numbers = new CultureInfo("en-US");

    private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerSave.json");

    private static Int_Reference Number(int value) => new Int_Reference { UseConstant = true, constantValue = value };

    private static String_Reference Text() => new String_Reference { UseConstant = true, constantValue = "" };

    private static Int_Reference Shared(string key, ref Int_Reference own)
    {
        if (System_Scriptable_Data_Library.instance != null)
            return System_Scriptable_Data_Library.instance.Get_Int(key);
        return own ?? (own = Number(0));
    }

    /// <summary>
    /// What PlayerSave.json holds.
    /// </summary>
    private class SaveFile
    {
        public string name = "", email = "", icon = "", token = "", lastDay = "";
        public int id, exp, rank, title, coins, rewardPoints, todaysRewardPoints, todaysMonera, locale = -1;
        public bool lightSkin;
        public List<string> unlocks = new List<string>(), skins = new List<string>(), readArticles = new List<string>();
    }

    #region File

    /// <summary>
    /// Starts from a fresh save, then reads the file if there is one.
    /// </summary>
    public void Init()
    {
        Apply(new SaveFile());
        TryLoadFromFile();
        hasInitalised = true;
    }

    public bool TryLoadFromFile()
    {
        if (!File.Exists(FilePath))
            return false;
        Apply(JsonConvert.DeserializeObject<SaveFile>(File.ReadAllText(FilePath)));
        return true;
    }

    public void WriteFile()
    {
        SaveFile data = new SaveFile
        {
            name = playerName.value, email = playerEmail.value, icon = playerIcon.value, token = loginToken.value,
            lastDay = lastDay, id = playerID.value, exp = playerEXP.value, rank = playerRank.value,
            title = playerTitle.value, coins = coins.value, rewardPoints = rewardPoints.value,
            todaysRewardPoints = TodaysRewardPoints.value, todaysMonera = TodaysMonera.value,
            locale = locale.value, lightSkin = lightSkin, unlocks = unlocks, skins = skinSettings,
            readArticles = readArticles
        };
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(data, Formatting.Indented));
    }

    /// <summary>
    /// Logout: forgets the player on this device, file included.
    /// </summary>
    public void ClearSave()
    {
        Apply(new SaveFile());
        isLoggedIn = false;
        gpState = GamePass.notSet;
        pendingRewards.Clear();
        if (File.Exists(FilePath))
            File.Delete(FilePath);
    }

    private void Apply(SaveFile data)
    {
        playerName.value = data.name;
        playerEmail.value = data.email;
        playerIcon.value = data.icon;
        loginToken.value = data.token;
        lastDay = data.lastDay;
        playerID.value = data.id;
        playerEXP.value = data.exp;
        playerRank.value = data.rank;
        playerTitle.value = data.title;
        coins.value = data.coins;
        rewardPoints.value = data.rewardPoints;
        TodaysRewardPoints.value = data.todaysRewardPoints;
        TodaysMonera.value = data.todaysMonera;
        locale.value = data.locale;
        lightSkin = data.lightSkin;
        unlocks = new List<string>(data.unlocks);
        skinSettings = new List<string>(data.skins);
        readArticles = new List<string>(data.readArticles);
    }

    #endregion

    #region Server replies

    /// <summary>
    /// The sign-in reply: the server's user record id|name|icon|rank|EXP|side|title (side "1"
    /// light, "0" dark; numbers that do not parse read as 0, as in the game's other readers of
    /// that record), then |email|loginToken. The file is written afterwards.
    /// </summary>
    public void ResyncWithServer(string reply)
    {
        string[] data = reply.Split('|');
        playerID.value = int.Parse(data[0], Numbers);
        playerName.value = data[1];
        playerIcon.value = data[2];
        int.TryParse(data[3], NumberStyles.Integer, Numbers, out int rank);
        int.TryParse(data[4], NumberStyles.Integer, Numbers, out int exp);
        int.TryParse(data[6], NumberStyles.Integer, Numbers, out int title);
        playerRank.value = rank;
        playerEXP.value = exp;
        lightSkin = data[5] == "1";
        playerTitle.value = title;
        playerEmail.value = data[7];
        loginToken.value = data[8];
        WriteFile();
    }

    /// <summary>
    /// The cloud save: "coins|rewardPoints" on the first line, the account's unlocks split by '|'
    /// on the second. Coins and points are replaced; unlocks are added to those held here. The
    /// file is written afterwards.
    /// </summary>
    public void ResyncTransactions(string reply)
    {
        string[] lines = reply.Split('\n');
        string[] values = lines[0].Split('|');
        coins.value = int.Parse(values[0], Numbers);
        rewardPoints.value = int.Parse(values[1], Numbers);
        foreach (string key in List(lines[1]))
        {
            if (!unlocks.Contains(key))
                unlocks.Add(key);
        }
        WriteFile();
    }

    /// <summary>
    /// The whitelists reply: shop keys on the first line and skin keys on the second, each split
    /// by '|'.
    /// </summary>
    public void ParseServerWhitelists(string reply)
    {
        string[] lines = reply.Split('\n');
        shopWhitelist = List(lines[0]);
        skinWhitelist = List(lines[1]);
    }

    /// <summary>
    /// Asks the server to buy a coin-priced store item, named by its description id. The answer
    /// comes back as an UnlockedReward packet.
    /// </summary>
    public void Send_Purchase_Request(string itemID)
    {
        PacketMaker.me.makePacket(PacketType.UnlockedReward, itemID);
    }

    /// <summary>
    /// The UnlockedReward reply, in the cloud save's shape (coins|rewardPoints, then the unlocks
    /// with the bought key). Closes the purchase overlay and refreshes the coin count.
    /// </summary>
    public void coinBuyDone(object o)
    {
        ResyncTransactions(o.ToString());
        EventManager.TriggerEvent("purchaseLoadClose");
        EventManager.TriggerEvent("updateCoins");
    }

    /// <summary>
    /// Tells the store and the game-pass indicator to look at the unlocks again.
    /// </summary>
    public void check_Unlocks()
    {
        EventManager.TriggerEvent("refreshStore");
    }

    /// <summary>
    /// The GetPendingRewards reply: one reward a line, "code|uuid". It replaces the rewards held.
    /// </summary>
    public void SetPendingRewards(object o)
    {
        pendingRewards.Clear();
        foreach (string line in o.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = line.Split('|');
            pendingRewards.Add(new Reward { code = parts[0], uuid = parts[1] });
        }
    }

    /// <summary>
    /// The Steam account's answer (SteamAcountStatusResponse, BindSteamToUser): the pass state by its
    /// name. It closes the overlay that waits for it; a bound account tells the store.
    /// </summary>
    public void SetGamePass(object o)
    {
        gpState = (GamePass)Enum.Parse(typeof(GamePass), o.ToString());
        EventManager.TriggerEvent("purchaseLoadClose");
        if (gpState == GamePass.bound)
            EventManager.TriggerEvent("accountBound");
    }

    private static List<string> List(string line)
    {
        return new List<string>(line.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
    }

    #endregion

    #region Unlocks and currency

    public bool CheckUnlock(string key)
    {
        return unlocks.Contains(key);
    }

    public void AddUnlock(string key)
    {
        if (!unlocks.Contains(key))
            unlocks.Add(key);
        WriteFile();
    }

    public int GetCoins()
    {
        return coins.value;
    }

    public int GetRewardPoints()
    {
        return rewardPoints.value;
    }

    public void AddCoins(int amount)
    {
        coins.value += amount;
        WriteFile();
        EventManager.TriggerEvent("updateCoins");
    }

    /// <summary>
    /// Match coins: they also count toward today's coins.
    /// </summary>
    public void AddRewardCoins(int amount)
    {
        CheckDay();
        coins.value += amount;
        TodaysMonera.value += amount;
        WriteFile();
    }

    /// <summary>
    /// Match points: they also count toward today's points.
    /// </summary>
    public void AddRewardPoints(int amount)
    {
        CheckDay();
        rewardPoints.value += amount;
        TodaysRewardPoints.value += amount;
        WriteFile();
    }

    public void AddEXP(int amount)
    {
        playerEXP.value += amount;
        WriteFile();
    }

    public void AddRank(int amount)
    {
        playerRank.value += amount;
        WriteFile();
    }

    public DateTime GetTime()
    {
        return DateTime.Now;
    }

    /// <summary>
    /// On a new day the daily claim and today's points and coins start again; in a new month the
    /// monthly claim does too.
    /// </summary>
    public void CheckDay()
    {
        string today = Today();
        if (lastDay == today)
            return;
        unlocks.Remove("DailyRewardClaimed");
        TodaysRewardPoints.value = 0;
        TodaysMonera.value = 0;
        if (lastDay.Length < 7 || lastDay.Substring(0, 7) != today.Substring(0, 7))
            unlocks.Remove("MonthlyRewardClaimed");
        lastDay = today;
        WriteFile();
    }

    private string Today()
    {
        return GetTime().ToString("yyyy-MM-dd", Numbers);
    }

    #endregion

    #region Profile

    public int GetLocale()
    {
        return locale.value;
    }

    public void SetLocale(int index)
    {
        locale.value = index;
        WriteFile();
    }

    public string GetSaveIcon()
    {
        return playerIcon.value;
    }

    /// <summary>
    /// Saves the icon and raises "UpdateIcon" with it, which sends it to the server.
    /// </summary>
    public void ChangeSaveIcon(string icon)
    {
        playerIcon.value = icon;
        WriteFile();
        EventManager.TriggerEvent("UpdateIcon", icon);
    }

    /// <summary>
    /// Switches between the light and dark skin and raises "updateSkin": plain for the screens
    /// that recolour, and with the new side ("1" light, "0" dark) for the one that sends it to
    /// the server.
    /// </summary>
    public void SwapSkin()
    {
        lightSkin = !lightSkin;
        WriteFile();
        EventManager.TriggerEvent("updateSkin");
        EventManager.TriggerEvent("updateSkin", lightSkin ? "1" : "0");
    }

    public void SetArticleRead(string uuid)
    {
        if (!readArticles.Contains(uuid))
            readArticles.Add(uuid);
        WriteFile();
    }

    #endregion

    #region Hero skins

    private static string SkinPrefix(MainMenuHeroScoll.Heroes hero)
    {
        return "SKIN_" + Resource_Master.Get_Hero_Name(hero) + "_";
    }

    /// <summary>
    /// The hero's chosen skin key, "SKIN_[hero name]_[skin index]". With none chosen, an owned hero
    /// ("_0" unlocked) gets its default skin's key (as GetHeroVariationID), any other hero null.
    /// </summary>
    public string GetHeroSkinUnlockKey(MainMenuHeroScoll.Heroes hero)
    {
        string prefix = SkinPrefix(hero);
        string chosen = skinSettings.Find(key => key.StartsWith(prefix) && key.LastIndexOf('_') == prefix.Length - 1);
        if (chosen == null && CheckUnlock(Resource_Master.Get_Hero_Name(hero) + "_0"))
            chosen = prefix + ((int)hero < 6 ? "0" : "1");
        return chosen;
    }

    /// <summary>
    /// The chosen skin index; with none chosen, the skin the game caches by default (0 for the
    /// six base heroes, 1 for the others).
    /// </summary>
    public int GetHeroVariationID(MainMenuHeroScoll.Heroes hero)
    {
        string key = GetHeroSkinUnlockKey(hero);
        if (key == null)
            return (int)hero < 6 ? 0 : 1;
        return int.Parse(key.Substring(key.LastIndexOf('_') + 1), Numbers);
    }

    /// <summary>
    /// Makes the key its hero's chosen skin, replacing the hero's earlier choice.
    /// </summary>
    public void AddSkin(string key)
    {
        string prefix = key.Substring(0, key.LastIndexOf('_') + 1);
        skinSettings.RemoveAll(k => k.StartsWith(prefix) && k.LastIndexOf('_') == prefix.Length - 1);
        skinSettings.Add(key);
    }

    /// <summary>
    /// Chooses the hero's skin by index and raises "SKIN_UPDATE", so the deck panel saves on close.
    /// </summary>
    public void UpdateHeroSkinUnlockKey(MainMenuHeroScoll.Heroes hero, int skin)
    {
        AddSkin(SkinPrefix(hero) + skin.ToString(Numbers));
        EventManager.TriggerEvent("SKIN_UPDATE");
    }

    public bool CheckSkinSetting(string key)
    {
        return skinSettings.Contains(key);
    }

    /// <summary>
    /// Writes the file and pushes the skin keys to the server, split by '|'.
    /// </summary>
    public void SaveSkinSettings()
    {
        WriteFile();
        PacketMaker.me.makePacket(PacketType.PushSkinSettings, string.Join("|", skinSettings));
    }

    #endregion
}
