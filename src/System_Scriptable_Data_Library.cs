using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds the game's named data assets, kept across scenes. Each Get_* hands out a reference to the
/// one shared asset of that key, so a value one caller writes is what the others read; a key not
/// held yet gets a new asset of that name with its default value.
/// </summary>
public class System_Scriptable_Data_Library : MonoBehaviour
{
    public static System_Scriptable_Data_Library instance;

    public PlayerSaveObj UI_PlayerSave;
    public LocalSave UI_LocalSave;
    public DevBuildNum buildNum;
    public FriendsList_Reference friendsList;
    public FriendsList_Reference friendSearchList;
    public ChapterLibraryObj storyChapterLibrary;
    public ChapterLibraryObj interludeChapterLibrary;

    readonly Dictionary<(System.Type, string), ScriptableObject> assets = new Dictionary<(System.Type, string), ScriptableObject>();

    void Awake()
    {
        // The first library stays for the whole run; a copy in a later scene removes itself.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        // Fields the scene left empty get their own new asset.
        if (!UI_PlayerSave) UI_PlayerSave = Asset<PlayerSaveObj>("PlayerSave");
        if (!UI_LocalSave) UI_LocalSave = Asset<LocalSave>("LocalSave");
        if (!buildNum) buildNum = Asset<DevBuildNum>("BuildNum");
        if (friendsList?.data == null) friendsList = new FriendsList_Reference { data = Asset<FriendsList_Data>("friendsList") };
        if (friendSearchList?.data == null) friendSearchList = new FriendsList_Reference { data = Asset<FriendsList_Data>("friendSearchList") };
        if (!storyChapterLibrary) storyChapterLibrary = Asset<ChapterLibraryObj>("storyChapterLibrary");
        if (!interludeChapterLibrary) interludeChapterLibrary = Asset<ChapterLibraryObj>("interludeChapterLibrary");
    }

    T Asset<T>(string name) where T : ScriptableObject
    {
        if (!assets.TryGetValue((typeof(T), name), out ScriptableObject asset))
        {
            asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            assets[(typeof(T), name)] = asset;
        }
        return (T)asset;
    }

    public Int_Reference Get_Int(string name) => new Int_Reference { data = Asset<Int_Data>(name) };
    public String_Reference Get_String(string name) => new String_Reference { data = Asset<String_Data>(name) };
    public IntList_Reference Get_Int_List(string name) => new IntList_Reference { data = Asset<IntList_data>(name) };
    public StringList_Reference Get_String_List(string name) => new StringList_Reference { data = Asset<stringList_Data>(name) };
    public BoolList_Reference Get_Bool_List(string name) => new BoolList_Reference { data = Asset<boolList_Data>(name) };
    public Float_Refrence Get_Float_Data(string name) => new Float_Refrence { data = Asset<Float_Data>(name) };
    public PlayerList_Reference Get_Player_List(string name) => new PlayerList_Reference { data = Asset<playerList_Data>(name) };
    public HeroList_Reference Get_Hero_Data(string name) => new HeroList_Reference { data = Asset<HeroList_Data>(name) };
    public StoreItem_Reference Get_StoreItem(string name) => new StoreItem_Reference { data = Asset<StoreItem_Data>(name) };
    public EventInstance Get_Event_Data(string name) => new EventInstance { data = Asset<Event_Data>(name) };

    /// <summary>
    /// The calendar shipped as Resources/Reward_Calendar/<name> when there is one. Callers index
    /// the entries by day of month (1 to 31) and by month (1 to 12), so a calendar not shipped
    /// holds 32 entries of 0 monera.
    /// </summary>
    public Reward_Calendar Get_Calendar_Data(string name)
    {
        if (!assets.ContainsKey((typeof(Reward_Calendar), name)))
        {
            Reward_Calendar shipped = Resources.Load<Reward_Calendar>("Reward_Calendar/" + name);
            if (shipped != null)
                assets[(typeof(Reward_Calendar), name)] = shipped;
        }
        Reward_Calendar calendar = Asset<Reward_Calendar>(name);
        if (calendar.entries == null || calendar.entries.Count == 0)
            calendar.entries = Enumerable.Repeat(new Reward_Calendar.cal_reward { value = "0" }, 32).ToList();
        return calendar;
    }
}
