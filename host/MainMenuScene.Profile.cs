using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The menu's profile, decks and hero skins: the profile box on the main screen, the player's stats
/// with the titles tracked as achievements, the profile panel (icons and titles), the level and rank
/// panels, the deck panels (options, the hero panel with its skins, deck building from the owned
/// cards), the artwork viewer, and the art they load by key. The titles (Title_Sections, Title_Data)
/// and the owned cards (DeckStorage) are read from Resources here, as the scene held them as assets.
/// </summary>
public partial class MainMenuScene
{
    const BindingFlags AnyField = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    static readonly Type[] NodeParts = { typeof(RectTransform), typeof(Image), typeof(CanvasGroup), typeof(TextMeshProUGUI), typeof(Button), typeof(LayoutElement), typeof(Text_Resrouces) };

    /// <summary>The title sections of the title menu and the titles tracked as achievements, one asset a title.</summary>
    static List<UI_Profile_Title_Menu.Sections> titleSections;
    static List<Title_Data> achievements;

    /// <summary>The profile's and the decks' prefabs and art.</summary>
    static void ProfilePrefabs()
    {
        LoadTitles();
        ProfileArt();
        SceneWiring.Prefab<PlayerProfile_Interface>("UI_PlayerProfile", ProfilePanel);
        SceneWiring.Prefab<UI_Level_Progress>("UI_Level_Progress", p => ProgressPanel(p, p.barParent, p.RewardParent));
        SceneWiring.Prefab<UI_Rank_Progress>("UI_Rank_Progress", p => ProgressPanel(p, p.barParent, p.RewardParent));
        SceneWiring.Prefab<UI_Deck_Options>("UI_Deck_Options", DeckOptions);
        SceneWiring.Prefab<UI_Deck_Hero_Panel>("UI_DeckMenu", HeroPanel);
        DeckCustom();
        SceneWiring.Prefab<UI_Deck_Artwork_View>("UI_Artwork_Viewer", ArtworkViewer);
    }

    /// <summary>The profile box (an object of its own beside the main screen, which is built after the parts), the
    /// player's stats, the UI camera the artwork viewer copies and the control bar.</summary>
    void BuildProfile()
    {
        ProfileBox = SceneWiring.Build<Menu_Profile_Box>("Menu_Profile_Box", box =>
        {
            box.gameObject.AddComponent<System_Rewards>();
            box.gameObject.AddComponent<Text_Resrouces>();
            Node("Fill", box.levelBar.transform);
        });
        PlayerStatistics = SceneWiring.Build<PlayerStats>("PlayerStats", s => s.achievements = achievements);
        SceneWiring.Build<CameraManager>("UI Camera", m => m.gameObject.AddComponent<Camera>());
        // The top bar: the settings put their title in it, the deck panels and the artwork viewer show it again
        // on closing, and the story menu hides it.
        SceneWiring.Build<ControlBarRemaster>("Control Bar", bar =>
        {
            bar.gameObject.AddComponent<Camera>();
            bar.gameObject.AddComponent<Text_Resrouces>();
        });
    }

    /// <summary>The title sections (Title_Sections: title, subtitle, graphic, the unlock that shows it) and their
    /// titles (Title_Data: the section's row, then the asset's fields), as Title_Data assets.</summary>
    static void LoadTitles()
    {
        titleSections = new List<UI_Profile_Title_Menu.Sections>();
        achievements = new List<Title_Data>();
        foreach (string[] row in Rows("Title_Sections"))
        {
            titleSections.Add(new UI_Profile_Title_Menu.Sections { title = row[0], subtitle = row[1], graphicKey = row[2], requirementKey = row[3], titles = new List<Title_Data>() });
        }
        foreach (string[] row in Rows("Title_Data"))
        {
            Title_Data title = Engine.CreateAsset<Title_Data>(t =>
            {
                t.name = "Title_" + row[1];
                t.titleID = int.Parse(row[1]);
                t.titleUnlockType = Enum.Parse<TITLE_UNLOCK_TYPE>(row[2]);
                t.gameType = Enum.Parse<TITLE_GAME_TYPE>(row[3]);
                t.DescriptionKey = row[4];
                t.totalToUnlock = int.Parse(row[5]);
                t.unlockParam = row[6];
                t.achievementTitle = row[7];
                t.statTitle = row[8];
            });
            titleSections[int.Parse(row[0])].titles.Add(title);
            // Titles with a Steam achievement or stat are the ones PlayerStats pushes on.
            if (title.achievementTitle != "" || title.statTitle != "") achievements.Add(title);
        }
    }

    /// <summary>The rows of a CSV under Resources, its header left out.</summary>
    static List<string[]> Rows(string file)
    {
        var rows = new List<string[]>();
        string[] lines = Resources.Load<TextAsset>(file).text.Replace("\r", "").Split('\n');
        for (int i = 1; i < lines.Length; i++)
            if (lines[i] != "") rows.Add(lines[i].Split(','));
        return rows;
    }

    /// <summary>Blank art under the keys the profile and deck screens load: heroes' portraits, profile icons
    /// (each with its dark variant), the deck's card faces and borders, the artwork viewer's background and
    /// figures, the level and rank icons.</summary>
    static void ProfileArt()
    {
        foreach (MainMenuHeroScoll.Heroes hero in Enum.GetValues(typeof(MainMenuHeroScoll.Heroes)))
        {
            for (int variation = 1; variation <= 8; variation++)
                Art(Resource_Master.Get_Hero_File(hero, variation));
            foreach (string icon in Resource_Master.Get_Hero_Data(hero).profilePics)
            {
                string[] parts = icon.Split('_');
                Art(icon);
                Art(parts[0] + "_" + (int.Parse(parts[1]) + 1) + "_" + parts[2]);
            }
        }
        // The bots' picture (Bot_System.getBotInfo) and its dark variant.
        Art("Profile_1_1");
        Art("Profile_2_1");
        foreach (Resource_Master.EnergyElement element in new[] { Resource_Master.EnergyElement.red, Resource_Master.EnergyElement.green, Resource_Master.EnergyElement.blue, Resource_Master.EnergyElement.yellow })
            for (int variation = 1; variation <= 5; variation++)
            {
                Art(Resource_Master.Get_Energy_File(element, variation));
                Art(Resource_Master.Get_Spell_File(element, variation));
            }
        Art(Resource_Master.Get_Card_File(Resource_Master.CardType.energy));
        Art(Resource_Master.Get_Card_File(Resource_Master.CardType.heroDevil));
        foreach (string key in new[] { "Backgrounds/Background2", "Sprites/VO-M-B", "Sprites/V-M-B" })
            Art(key);
        Art("RewardCoin");
        Art("RankIcon");
    }

    static void Art(string key)
    {
        if (key.EndsWith("/") || Engine.TryGetAsset(key, out _)) return;
        Sprite sprite = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
        sprite.name = key;
        Engine.RegisterAsset(key, sprite);
    }

    /// <summary>
    /// The profile panel (MainMenuPanel 6): a background that returns to the main screen, the icon picker
    /// and the title menu as its two sub menus, and the buttons that open them.
    /// </summary>
    static void ProfilePanel(PlayerProfile_Interface profile)
    {
        profile.gameObject.AddComponent<Canvas>();
        Node("Background", profile.transform).AddComponent<MenuPanelAnimator>();
        foreach (string button in new[] { "Icons", "Titles", "Account", "Close" })
            Node(button, profile.transform);

        var icons = Node("IconMenu", profile.transform).AddComponent<PlayerIconMenuMaster>();
        icons.gameObject.SetActive(false);
        Fill(icons, 2, 1);
        SceneWiring.Wire(icons);
        icons.iconRef = IconTile();

        var titles = Node("TitleMenu", profile.transform).AddComponent<UI_Profile_Title_Menu>();
        titles.gameObject.SetActive(false);
        foreach (string list in new[] { "sectionParent", "listParent" })
            Node("0", Node(list, titles.transform).transform);
        SceneWiring.Set(titles, "sectionParent", titles.transform.Find("sectionParent"));
        SceneWiring.Set(titles, "listParent", titles.transform.Find("listParent"));
        SceneWiring.Set(titles, "sectionObj", ListEntry<UI_Profile_Title_Button>());
        SceneWiring.Set(titles, "listingObj", ListEntry<UI_Profile_Title_Achievement_Button>());
        Fill(titles, 2, 2);
        SceneWiring.Wire(titles);
        titles.sections = titleSections;

        profile.MenuList = new[] { icons.gameObject, titles.gameObject };
        profile.gameObject.AddComponent<ProfileButtons>();
    }

    /// <summary>The profile panel's button events: each of the first two shows its sub menu alone.</summary>
    public class ProfileButtons : MonoBehaviour
    {
        void Awake()
        {
            var profile = GetComponent<PlayerProfile_Interface>();
            void Show(GameObject menu)
            {
                profile.disableAll();
                menu.SetActive(true);
            }
            Press(transform, "Icons", () => Show(profile.MenuList[0]));
            Press(transform, "Titles", () => Show(profile.MenuList[1]));
            Press(transform, "Account", profile.OpenAccountCanvas);
            Press(transform, "Close", transform.Find("Background").GetComponent<MenuPanelAnimator>().ReturnToMain);
        }
    }

    /// <summary>A tile of the icon picker: three frame layers, then the icon element (child 3).</summary>
    static GameObject IconTile()
    {
        GameObject tile = Engine.NewPrefab("ProfileIcon", typeof(RectTransform), typeof(CanvasGroup));
        for (int i = 0; i < 3; i++)
            Node(i.ToString(), tile.transform);
        var element = new GameObject("3", typeof(RectTransform), typeof(Image), typeof(Button), typeof(Text_Resrouces), typeof(CanvasGroup));
        element.transform.SetParent(tile.transform, false);
        SceneWiring.Wire(element.AddComponent<UIIconMenuIconElement>());
        return tile;
    }

    /// <summary>An entry of the title menu's lists: T with the image, button, texts and bars it reaches.</summary>
    static GameObject ListEntry<T>() where T : Component
    {
        GameObject entry = Engine.NewPrefab(typeof(T).Name, typeof(RectTransform), typeof(Image), typeof(Button), typeof(Text_Resrouces), typeof(CanvasGroup));
        SceneWiring.Wire(Fill(entry.AddComponent<T>(), 2, 2));
        return entry;
    }

    /// <summary>The level and rank panels the trial home opens: the bar's label (child 1) and the reward icon (child 1).</summary>
    static void ProgressPanel(Component panel, GameObject bar, GameObject reward)
    {
        panel.gameObject.AddComponent<Canvas>();
        panel.gameObject.AddComponent<System_Rewards>();
        panel.gameObject.AddComponent<Text_Resrouces>();
        foreach (GameObject parent in new[] { bar, reward })
            for (int i = 0; i < 2; i++)
                Node(i.ToString(), parent.transform);
    }

    /// <summary>The deck options (MainMenuPanel 9): the hero decks, deck building and the way back.</summary>
    static void DeckOptions(UI_Deck_Options options)
    {
        options.gameObject.AddComponent<Canvas>();
        options.background.AddComponent<MenuPanelAnimator>();
        foreach (string button in new[] { "Hero Deck", "Customise", "Close" })
            Node(button, options.transform);
        options.gameObject.AddComponent<DeckOptionsButtons>();
    }

    public class DeckOptionsButtons : MonoBehaviour
    {
        void Awake()
        {
            var options = GetComponent<UI_Deck_Options>();
            Press(transform, "Hero Deck", options.OpenHeroDeck);
            Press(transform, "Customise", options.OpenDeckCustomise);
            Press(transform, "Close", options.CloseAnim);
        }
    }

    /// <summary>
    /// The hero panel (UI_DeckMenu, MainMenuPanel 2): the menu frame first, the hero carousel in it
    /// (child 0, 1, 0), the skin rows' template, and its buttons (back to the options, change side,
    /// view the artwork).
    /// </summary>
    static void HeroPanel(UI_Deck_Hero_Panel panel)
    {
        panel.gameObject.AddComponent<Canvas>();
        panel.gameObject.AddComponent<Text_Resrouces>();
        GameObject frame = Node("frame", panel.transform, 2);
        frame.transform.SetSiblingIndex(0);
        frame.AddComponent<MenuPanelAnimator>();
        GameObject summonNode = Node("summon", frame.transform.GetChild(1));
        summonNode.AddComponent<GraphicRaycaster>();
        Node("group", summonNode.transform, 9);
        var summon = summonNode.AddComponent<UI_Trial_Summon>();
        SceneWiring.Set(summon, "locatorParent", Node("locators", summon.transform, 5));
        GameObject card = Node("card", summon.transform, 4, 3);
        card.SetActive(false);
        SceneWiring.Set(summon, "cardRef", card);
        SceneWiring.Wire(card.AddComponent<UI_Trial_Summon_Card>());
        SceneWiring.Wire(summon);
        GameObject skins = Node("skins", panel.transform);
        GameObject row = Node("row", skins.transform, 2);
        SceneWiring.Wire(row.AddComponent<UI_Deck_Skin_Button>());
        row.SetActive(false);
        SceneWiring.Set(panel, "skinListParent", skins);
        foreach (string button in new[] { "Close", "Change Side", "View Artwork" })
            Node(button, panel.transform);
        panel.gameObject.AddComponent<HeroPanelButtons>();
    }

    public class HeroPanelButtons : MonoBehaviour
    {
        void Awake()
        {
            var panel = GetComponent<UI_Deck_Hero_Panel>();
            Press(transform, "Close", panel.Close_Menu);
            Press(transform, "Change Side", panel.Change_Side);
            Press(transform, "View Artwork", panel.View_Artwork);
        }
    }

    /// <summary>
    /// Deck building (UI_Deck_Custom, MainMenuPanel 10): the owned cards (DeckStorage, one row a card as
    /// UnshuffledDeck's) and their list, the deck's list with its card template first, the three slot
    /// tabs (each selecting its slot), the tooltip, the bars, and the way back to the options.
    /// </summary>
    static void DeckCustom()
    {
        GameObject prefab = Engine.NewPrefab("UI_Deck_Custom", NodeParts);
        prefab.AddComponent<Canvas>();
        var screen = prefab.AddComponent<UI_Deck_Custom>();
        screen.storageDeck = ScriptableObject.CreateInstance<DeckListObj>();
        screen.storageDeck.name = "DeckStorage";
        foreach (string[] row in Rows("DeckStorage"))
            screen.storageDeck.values.Add(new CardData { CardName = row[0], CardType = int.Parse(row[1]), CardSuit = int.Parse(row[2]), SpellType = int.Parse(row[3]), CardID = int.Parse(row[4]) });
        screen.storageParent = Node("storage", prefab.transform, 1).GetComponent<RectTransform>();
        screen.deckParent = Node("deck", prefab.transform).GetComponent<RectTransform>();
        screen.storageCardRef = Fill(Node("storageCard", prefab.transform).AddComponent<UI_Deck_Custom_StorageCard>(), 0, 0).gameObject;
        screen.storageCardRef.SetActive(false);
        screen.deckCardRef = Fill(Node("deckCard", screen.deckParent).AddComponent<UI_Deck_Custom_DeckCard>(), 0, 0).gameObject;
        screen.deckCardRef.SetActive(false);
        foreach (string tab in new[] { "A", "B", "C" })
        {
            var button = Node("slot" + tab, prefab.transform, 2).AddComponent<UI_Deck_Custom_Slot_Button>();
            button.parent = screen;
            button.slot = tab[0] - 'A';
            SceneWiring.Set(screen, "slotButton" + tab, button);
        }
        screen.spellParent = Node("spell", prefab.transform, 3, 2);
        Fill(screen, 5, 1);
        screen.background.gameObject.AddComponent<MenuPanelAnimator>();
        Node("Close", prefab.transform);
        prefab.AddComponent<DeckCustomButtons>();
        Engine.RegisterAsset("UI_Deck_Custom", prefab);
    }

    public class DeckCustomButtons : MonoBehaviour
    {
        void Awake()
        {
            Press(transform, "Close", GetComponent<UI_Deck_Custom>().ClosePanel);
            foreach (string tab in new[] { "slotA", "slotB", "slotC" })
                Press(transform, tab, transform.Find(tab).GetComponent<UI_Deck_Custom_Slot_Button>().Select);
        }
    }

    /// <summary>The artwork viewer (the hero panel's and the store's): two canvases first, each with its layer;
    /// the hero's name and title, the card (child 0 turns on a side change), the buttons to change side,
    /// show the next hero (its label child 0) and leave.</summary>
    static void ArtworkViewer(UI_Deck_Artwork_View viewer)
    {
        viewer.gameObject.AddComponent<Text_Resrouces>();
        viewer.gameObject.AddComponent<CanvasScaler>();
        viewer.gameObject.AddComponent<CanvasScaleHelper>().canvas_scale = System_Scriptable_Data_Library.instance.Get_Float_Data("CanvasScale");
        for (int i = 0; i < 2; i++)
        {
            viewer.transform.GetChild(i).gameObject.AddComponent<Canvas>();
            Node("layer", viewer.transform.GetChild(i));
        }
        T Get<T>(string field) => (T)typeof(UI_Deck_Artwork_View).GetField(field, AnyField).GetValue(viewer);
        foreach (string text in new[] { "heroName", "heroTitle", "changeSideButton" })
            Get<GameObject>(text).AddComponent<TextMeshProUGUI>();
        foreach (string button in new[] { "exitButton", "changeSideButton", "changeSideCardButton" })
            Get<GameObject>(button).AddComponent<Button>();
        Node("card", Get<GameObject>("cardParent").transform);
        Get<BgGlowFX>("flash").mat = new Material((Shader)null);
        Node("Label", Get<Button>("nextButton").transform);
        viewer.gameObject.AddComponent<ViewerButtons>();
    }

    public class ViewerButtons : MonoBehaviour
    {
        void Awake()
        {
            var viewer = GetComponent<UI_Deck_Artwork_View>();
            T Get<T>(string field) => (T)typeof(UI_Deck_Artwork_View).GetField(field, AnyField).GetValue(viewer);
            Get<GameObject>("exitButton").GetComponent<Button>().onClick.AddListener(viewer.Close_Menu);
            Get<Button>("nextButton").onClick.AddListener(viewer.PrepareNextCard);
        }
    }

    /// <summary>Joins a button (a child of the panel by name) to a call, as the prefab's button event.</summary>
    static void Press(Transform panel, string button, UnityEngine.Events.UnityAction call) =>
        panel.Find(button).GetComponent<Button>().onClick.AddListener(call);

    /// <summary>A UI piece with the parts the screens fetch (image, group, text, button, layout, texts), and
    /// children of the same kind to the given depth.</summary>
    static GameObject Node(string name, Transform parent, int children = 0, int depth = 1)
    {
        var go = new GameObject(name, NodeParts);
        go.transform.SetParent(parent, false);
        if (depth > 0)
            for (int i = 0; i < children; i++)
                Node(i.ToString(), go.transform, children, depth - 1);
        return go;
    }

    /// <summary>Points each empty object field of c at a new piece (the component of the field's type on it).</summary>
    static T Fill<T>(T c, int children, int depth) where T : Component
    {
        for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(AnyField | BindingFlags.DeclaredOnly))
            {
                bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField));
                if (!serialized || f.IsNotSerialized || (f.GetValue(c) is Object o && o != null)) continue;
                if (f.FieldType == typeof(GameObject))
                    f.SetValue(c, Node(f.Name, c.transform, children, depth));
                else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                {
                    GameObject piece = Node(f.Name, c.transform, children, depth);
                    f.SetValue(c, piece.GetComponent(f.FieldType) ?? piece.AddComponent(f.FieldType));
                }
            }
        return c;
    }
}
