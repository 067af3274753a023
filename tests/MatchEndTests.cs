using System.Linq;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Around the match: the trial scene's manager with the menus it opens by address, signed in
/// as "ann" to the stand-in server on 127.0.0.N.</summary>
public class MatchEndTests : ServerTest
{
    Account ann;

    /// <summary>The boot scene signed in as ann by a stored token, then the trial scene's manager.</summary>
    void Online()
    {
        StartServer(s => ann = s.AddAccount("ann", "ann@example.com", "pw", "token-ann"));
        var stored = ScriptableObject.CreateInstance<PlayerSaveObj>();
        stored.loginToken.value = "token-ann";
        stored.WriteFile();
        Scene = BootScene.Load(Address);
        Assert.True(RunUntil(() => Scene.Library.UI_PlayerSave.isLoggedIn));
        SceneWiring.Build<UI_Trial_Manager>("Trial Manager");
    }

    /// <summary>The prefab of a menu: T on a canvas with its texts, parts made first (child 0, 1...).</summary>
    static T Menu<T>(string key, params string[] parts) where T : Component
    {
        GameObject menu = Engine.NewPrefab(key, typeof(RectTransform), typeof(CanvasGroup), typeof(Canvas), typeof(Text_Resrouces), typeof(System_Rewards));
        foreach (string part in parts) MenuParts.Node(menu.GetComponent<Canvas>(), part, typeof(Image));
        T component = SceneWiring.Wire(menu.AddComponent<T>());
        Engine.RegisterAsset(key, menu);
        Resource_Master.objectCache[key] = menu;  // the trial scene caches its menus on load
        Resource_Master.trialCaching = true;
        return component;
    }

    [Fact]
    public void RewardScaleLevelsFromTheFirstExp()
    {
        // The harsher penalty of each pair applies at its own bound.
        Assert.Equal(0.5f, System_Rewards.Get_Match_Reward_Scale(3, 3, 3, false));
        Assert.Equal(0.3f, System_Rewards.Get_Match_Reward_Scale(2, 3, 3, false));
        Assert.Equal(0.3f, System_Rewards.Get_Match_Reward_Scale(6, 1, 5, false));
        Assert.Equal(0.5f, System_Rewards.Get_Match_Reward_Scale(6, 5, 2, false));
        Assert.Equal(0.3f, System_Rewards.Get_Match_Reward_Scale(6, 5, 1, false));
        // Up to 45 EXP is level 0, filled in proportion; 46 starts level 1.
        Assert.Equal(0, System_Rewards.Get_Level(1));
        Assert.Equal(1f / 45f, System_Rewards.Get_Level_Percentage(1), 4);
        Assert.Equal(0, System_Rewards.Get_Level(45));
        Assert.Equal(1f, System_Rewards.Get_Level_Percentage(45));
        Assert.Equal(1, System_Rewards.Get_Level(46));
    }

    [Fact]
    public void LevelNoticeShowsTheStepAndCloses()
    {
        var save = new GameObject("Library").AddComponent<System_Scriptable_Data_Library>().UI_PlayerSave;
        save.Init();
        save.playerEXP.value = 50;
        var notice = Menu<UI_Level_Notice>("UI_Level_Notice");
        notice = Object.Instantiate(notice.gameObject).GetComponent<UI_Level_Notice>();
        MenuParts.Node(MenuParts.Get<CanvasGroup>(notice, "barParent"), "Background", typeof(Image));
        notice.gameObject.AddComponent<UnityEngine.Video.VideoPlayer>();
        notice.Init(UI_Level_Notice.ChangeType.levelUp);
        Assert.Equal("Level 1", MenuParts.Get<TMP_Text>(notice, "previousValue").text);
        Assert.Equal("Level 2", MenuParts.Get<TMP_Text>(notice, "nextValue").text);
        Assert.True(MenuParts.Get<GameObject>(notice, "levelIcon").activeSelf);
        Engine.RunFor(4.6f);
        Assert.True(notice == null);
    }

    [Fact]
    public void PauseResumesOrLeavesTheMatch()
    {
        Online();
        var pause = Menu<UI_Trial_Pause>("UI_Trial_Pause", "Blocker", "Panel");
        foreach (string b in new[] { "exitScene", "closeMenu" })
        {
            Button button = MenuParts.Get<Button>(pause, b);
            GameObject frame = MenuParts.Node(button, "Frame", typeof(Image));  // the highlight, the label in it
            MenuParts.Node(frame.transform, "Label", typeof(TextMeshProUGUI));
            button.gameObject.AddComponent<DecisionButtonController>();
        }
        var pauseButton = SceneWiring.Build<UI_Trial_Pause_Button>("Pause Button", b => b.gameObject.AddComponent<Button>().gameObject.AddComponent<CanvasGroup>());
        Engine.Step();
        UI_Trial_Pause Open()
        {
            pauseButton.GetComponent<Button>().onClick.Invoke();
            Assert.True(RunUntil(() => Object.FindObjectOfType<UI_Trial_Pause>() != null));
            Engine.RunFor(0.5f);
            return Object.FindObjectOfType<UI_Trial_Pause>();
        }
        UI_Trial_Pause shown = Open();
        Assert.Equal(1f, shown.GetComponent<CanvasGroup>().alpha);
        MenuParts.Click(MenuParts.Get<Button>(shown, "closeMenu"));
        Engine.RunFor(0.5f);
        Assert.True(shown == null);

        MenuParts.Click(MenuParts.Get<Button>(Open(), "exitScene"));
        Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu"));
        Assert.Equal(3, Scene.Library.Get_Int("MainMenuPanel").value);
        Assert.Contains(Server.Received, p => p.Type == PacketKind.PlayerLeftRoom);
        Scene.Client.Shutdown();  // what closes it on quit (ClientSetup) went with the boot scene
    }
}
