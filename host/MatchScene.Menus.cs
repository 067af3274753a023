using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The trial menus the match opens by address (UI_Trial_Manager.Get_Trial_Menu_Address), each a
/// canvas holding its screen's component, with the children the code reaches by name or index.
/// </summary>
public partial class MatchScene
{
    static void MenuPrefabs()
    {
        Menu<UI_Trial_Player_Parent>(UI_Trial_Manager.Trial_Menus.UI_Trial_Players, BuildPlayers);
        Menu<UI_Trial_Popup>(UI_Trial_Manager.Trial_Menus.UI_Trial_Popup, BuildPopup);
        Menu<UI_Trial_Summon>(UI_Trial_Manager.Trial_Menus.UI_Trial_Summon, BuildSummon);
        Menu<UI_Trial_Pick>(UI_Trial_Manager.Trial_Menus.UI_Trial_Pick, BuildPick);
        Menu<UI_Trial_Distribute_Cards>(UI_Trial_Manager.Trial_Menus.UI_Trial_Distribute_Card, BuildDistribute);
        Menu<UI_Trial_Mat>(UI_Trial_Manager.Trial_Menus.UI_Trial_Mat, BuildMat);
        Menu<UI_Trial_Timer>(UI_Trial_Manager.Trial_Menus.UI_Timer);
        Menu<UI_Trial_Win>(UI_Trial_Manager.Trial_Menus.UI_Trial_Win, w => { w.gameObject.AddComponent<UnityEngine.Video.VideoPlayer>(); w.gameObject.AddComponent<Text_Resrouces>(); foreach (string side in new[] { "god", "devil" }) Fill((GameObject)Get(w, side), 3); });
        Menu<UI_Trial_Hand>(UI_Trial_Manager.Trial_Menus.UI_Trial_Hand, h => { Fill(h.gameObject, 3); SceneWiring.Wire(((GameObject)Get(h, "referenceCard")).AddComponent<UI_Trial_Hand_Card>()); });
        Menu<UI_Trial_Mulligan>(UI_Trial_Manager.Trial_Menus.UI_Trial_Mulligan, u => { u.gameObject.AddComponent<Text_Resrouces>(); Fill(u.cardRef, 3); Fill(SceneWiring.Wire(u.cardRef.AddComponent<UI_Trial_Mulligan_Card>()).spellInfoParent.gameObject, 2); });
        Menu<UI_Trial_Trial>(UI_Trial_Manager.Trial_Menus.UI_Trial_Trial, t => Fill(t.gameObject, 3));
        Menu<UI_Trial_Spell_Notice>(UI_Trial_Manager.Trial_Menus.UI_Trial_Spell_Notice, n => { foreach (string side in new[] { "popupGod", "popupDevil" }) Fill((GameObject)Get(n, side), 3); Fill(n.gameObject, 1); });
        Menu<UI_Trial_Ability>(UI_Trial_Manager.Trial_Menus.UI_Trial_AbilityNotice, a => Fill(a.gameObject, 3));
        Menu<UI_Trial_Takeover_Bar>(UI_Trial_Manager.Trial_Menus.UI_Trial_Takeover_Bar, BuildTakeoverBar);
        Menu<UI_Trial_Turn_Title>(UI_Trial_Manager.Trial_Menus.UI_Trial_Turn_Title, t => { t.gameObject.AddComponent<Text_Resrouces>(); foreach (Transform part in t.transform) Deep(part.gameObject, 2); });
        Menu<UI_Trial_Victory>(UI_Trial_Manager.Trial_Menus.UI_Trial_Victory, BuildVictory);
        Menu<UI_Trial_Pause>(UI_Trial_Manager.Trial_Menus.UI_Trial_Pause, BuildPause);
        Menu<UI_Trial_Identity_Select>(UI_Trial_Manager.Trial_Menus.UI_Identity_Cards, BuildIdentity);
        // The heroes' screens: each part the code reaches by child index, its texts, pictures and buttons.
        Menu<UI_Trial_Tooltip>(UI_Trial_Manager.Trial_Menus.UI_Trial_Tooltip, t => { BuildTooltip(t); Fill(t.gameObject, 3); });
        Menu<UI_Trial_Question>(UI_Trial_Manager.Trial_Menus.UI_Trial_Question, q => { q.gameObject.AddComponent<Text_Resrouces>(); Fill(q.gameObject, 3); });
        Menu<UI_Trial_Alkaios>(UI_Trial_Manager.Trial_Menus.UI_Trial_Alkaios, a => { a.gameObject.AddComponent<Text_Resrouces>(); Fill(a.gameObject, 3); });
        Menu<UI_Trial_Sulpicius>(UI_Trial_Manager.Trial_Menus.UI_Trial_Sulpicius, s => { s.gameObject.AddComponent<Text_Resrouces>(); Fill(s.gameObject, 3); });
        Menu<UI_Trial_Passive_Notice>(UI_Trial_Manager.Trial_Menus.UI_Trial_Passive_Notice, n => { foreach (string side in new[] { "popupGod", "popupDevil" }) Fill((GameObject)Get(n, side), 3); Fill(n.gameObject, 1); });
        Menu<UI_Trial_Distribute_Energy>(UI_Trial_Manager.Trial_Menus.UI_Trial_Distribute_Energy, BuildDistributeEnergy);
    }

    /// <summary>The energy hand-out: its parts, and a row of player buttons, each an arrow (child 0) and a player icon (child 1).</summary>
    static void BuildDistributeEnergy(UI_Trial_Distribute_Energy screen)
    {
        screen.gameObject.AddComponent<Text_Resrouces>();
        GameObject icons = (GameObject)Get(screen, "PlayerIconParent");
        foreach (Transform part in screen.transform) if (part.gameObject != icons) Fill(part.gameObject, 2);
        for (int i = 0; i < 14; i++)
        {
            GameObject slot = Node(icons, "Button" + i, typeof(Button));
            Node(slot, "Arrow");
            Fill(Node(slot, "Icon", typeof(UI_Trial_PlayerIcon), typeof(Text_Resrouces)), 2);
            SceneWiring.Wire(slot.AddComponent<UI_Trial_Distribute_Energy_Button>());
        }
    }

    /// <summary>A menu prefab (a canvas holding T, with its texts and rewards) under its trial-menu address.</summary>
    static T Menu<T>(UI_Trial_Manager.Trial_Menus menu, System.Action<T> set = null) where T : Component
    {
        string key = UI_Trial_Manager.Get_Trial_Menu_Address(menu);
        return SceneWiring.Prefab<T>(key, m =>
        {
            m.gameObject.AddComponent<Canvas>();
            set?.Invoke(m);
        });
    }

    /// <summary>
    /// The side pick: the two sides' backgrounds under one layer (the god's child 0, the devil's child 1),
    /// the texts, the card row (a layout group) and the card it copies for each player: its highlight
    /// (child 0), frame (1), face (2: the picture, the flash) and name plate (3: the name).
    /// </summary>
    static void BuildIdentity(UI_Trial_Identity_Select identity)
    {
        identity.gameObject.AddComponent<Text_Resrouces>();
        identity.gameObject.AddComponent<UnityEngine.Video.VideoPlayer>();
        GameObject layer = Node(Node(identity.gameObject, "Identity"), "Backgrounds");
        foreach (string side in new[] { "GodIdentityImage", "DevilIdentityImage" }) ((GameObject)Get(identity, side)).transform.SetParent(layer.transform, false);
        foreach (string text in new[] { "TooltipText", "TransitionText" }) ((GameObject)Get(identity, text)).AddComponent<TextMeshProUGUI>();
        ((GameObject)Get(identity, "CardGroup")).AddComponent<HorizontalLayoutGroup>();
        var card = (GameObject)Get(identity, "IdentityCard");
        Fill(card, 2);
        SceneWiring.Wire(card.AddComponent<UI_Trial_Identity_Card>());
        card.SetActive(false);
    }

    /// <summary>The takeover bar: its parts, the dash its rows copy (Init fills the rows).</summary>
    static void BuildTakeoverBar(UI_Trial_Takeover_Bar bar)
    {
        bar.gameObject.AddComponent<Text_Resrouces>();
        GameObject godDashes = (GameObject)Get(bar, "GodDashParent"), devilDashes = (GameObject)Get(bar, "DevilDashParent");
        foreach (Transform part in bar.transform) if (part.gameObject != godDashes && part.gameObject != devilDashes) Deep(part.gameObject, 2);
        SceneWiring.Wire(((GameObject)Get(bar, "DashRef")).AddComponent<UI_Trial_Takeover_Bar_Dash>());
    }

    /// <summary>The victory screen: its parts, the players' rows, the reward item and the timer.</summary>
    static void BuildVictory(UI_Trial_Victory v)
    {
        v.gameObject.AddComponent<Text_Resrouces>();
        v.gameObject.AddComponent<System_Rewards>();
        GameObject rows = (GameObject)Get(v, "playerGroup"), items = (GameObject)Get(v, "rewardParent");
        foreach (Transform part in v.transform) if (part.gameObject != rows && part.gameObject != items) Deep(part.gameObject, 2);
        for (int i = 0; i < 4; i++)
        {
            GameObject row = Node(rows, "Row" + i, typeof(Text_Resrouces), typeof(System_Rewards));
            row.SetActive(false);
            MainMenuScene.RoomParts.ProfileButtons(SceneWiring.Wire(row.AddComponent<UI_SmallPlayerProfile>()));
            foreach (Transform part in row.transform) Deep(part.gameObject, 2);
        }
        SceneWiring.Wire(((GameObject)Get(v, "timer")).AddComponent<UI_Trial_Timer>());
        v.gameObject.AddComponent<VictoryCalls>();
    }

    /// <summary>The victory screen's rematch call as the prefab held it: the vote goes to the scene's victory system.</summary>
    public class VictoryCalls : MonoBehaviour
    {
        void Awake() => GetComponent<UI_Trial_Victory>().rematchEvent.AddListener(() => Victory_System.me.send_rematch());
    }

    /// <summary>The pause menu: its blocker and panel, and its two buttons, each a frame holding its label.</summary>
    static void BuildPause(UI_Trial_Pause pause)
    {
        pause.gameObject.AddComponent<Text_Resrouces>();
        Node(pause.gameObject, "Blocker").transform.SetSiblingIndex(0);
        Node(pause.gameObject, "Panel").transform.SetSiblingIndex(1);
        foreach (string b in new[] { "exitScene", "closeMenu" })
        {
            var button = (Button)Get(pause, b);
            Node(Node(button.gameObject, "Frame"), "Label", typeof(TextMeshProUGUI));
            button.gameObject.AddComponent<DecisionButtonController>();
        }
    }

    /// <summary>A part reached by child index: the pieces the screens fetch, children five across, depth levels down.</summary>
    static void Deep(GameObject go, int depth)
    {
        foreach (System.Type t in new[] { typeof(CanvasGroup), typeof(Image), typeof(TextMeshProUGUI), typeof(Button) })
            if (go.GetComponent(t) == null) go.AddComponent(t);
        if (depth == 0) return;
        for (int i = go.transform.childCount; i < 5; i++) Node(go, "Part" + i);
        foreach (Transform child in go.transform) Deep(child.gameObject, depth - 1);
    }

    /// <summary>The mat's hero card (child 1 holds the card, with its pictures and fade; child 2 the ability token) and its seven slots and entry point per side.</summary>
    static void BuildMat(UI_Trial_Mat mat)
    {
        var f = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        GameObject card = Engine.NewPrefab("HeroCard", typeof(RectTransform), typeof(CanvasGroup));
        Node(card, "Back");
        GameObject face = Node(card, "Card", typeof(UI_Mat_Card), typeof(Button), typeof(Text_Resrouces));
        SceneWiring.Set(face.GetComponent<UI_Mat_Card>(), "abilityCost", System_Scriptable_Data_Library.instance.Get_Int("heroCost"));
        for (int i = 0; i < 6; i++) Node(face, "Part" + i).transform.SetSiblingIndex(i);   // before the card's own parts: 0 the art, 1 the frame, 4 the flash
        for (int i = 0; i < 3; i++) Node(((CanvasGroup)Get(face.GetComponent<UI_Mat_Card>(), "CooldownParent")).gameObject, "Part" + i, typeof(TextMeshProUGUI));   // 1 the lock, 2 the count
        Node(card, "Ability Token").GetComponent<CanvasGroup>().alpha = 0;   // child 2, shown while the ability can be cast
        typeof(UI_Trial_Mat).GetField("HeroCard", f).SetValue(mat, card);
        for (int i = 0; i < 11; i++) Node((GameObject)typeof(UI_Trial_Mat).GetField("DeckLocatorParent", f).GetValue(mat), "Locator" + i);  // deck, draw, own hand, the players'
        ((GameObject)typeof(UI_Trial_Mat).GetField("DeckCard", f).GetValue(mat)).AddComponent<Trial_Mat_Card_Wobble>();
        foreach (string button in new[] { "godSummonButton", "devilSummonButton" })
        {
            var go = (GameObject)typeof(UI_Trial_Mat).GetField(button, f).GetValue(mat);
            go.AddComponent<Button>().enabled = false;   // hidden until a side's turn
            go.AddComponent<UI_Mat_Summon_Button>();
        }
        // The seals: the token the row copies (its three faces), the seal card (its face: art, picture, flash) and its two points.
        GameObject token = Node((GameObject)Get(mat, "SealTokenParent"), "Token");
        for (int i = 0; i < 3; i++) Node(token, "Face" + i);
        token.SetActive(false);
        GameObject sealFace = Node((GameObject)Get(mat, "SealCard"), "Face");
        for (int i = 0; i < 3; i++) Node(sealFace, "Part" + i);
        for (int i = 0; i < 2; i++) Node((GameObject)Get(mat, "SealLocatorParent"), "Locator" + i);
        mat.gameObject.AddComponent<MatCalls>();
        foreach (string side in new[] { "GodHeroLocatorParent", "DevilHeroLocatorParent" })
        {
            var slots = (GameObject)typeof(UI_Trial_Mat).GetField(side, f).GetValue(mat);
            for (int i = 0; i < 8; i++) Node(slots, "Slot" + i);
        }
    }

    /// <summary>The mat's button calls as the prefab held them: each side's summon button opens the summon screen for its side.</summary>
    public class MatCalls : MonoBehaviour
    {
        void Awake()
        {
            var mat = GetComponent<UI_Trial_Mat>();
            ((GameObject)Get(mat, "godSummonButton")).GetComponent<Button>().onClick.AddListener(() => mat.Open_Summon_Menu(true));
            ((GameObject)Get(mat, "devilSummonButton")).GetComponent<Button>().onClick.AddListener(() => mat.Open_Summon_Menu(false));
        }
    }

    /// <summary>The summon screen: its texts (children 7 and 8 of its first child), five card slots, the tooltip, the hero card it copies.</summary>
    static void BuildSummon(UI_Trial_Summon summon)
    {
        summon.gameObject.AddComponent<GraphicRaycaster>();
        summon.gameObject.AddComponent<Text_Resrouces>();
        summon.summonCost = (int)HeroFile["heroCost"];   // the rule as shipped (Resources/HeroData)
        for (int i = 0; i < 9; i++) Node(summon.transform.GetChild(0).gameObject, "Text" + i, typeof(TMPro.TextMeshProUGUI));
        for (int i = 0; i < 5; i++) Node((GameObject)Get(summon, "locatorParent"), "Slot" + i);
        BuildTooltip(SceneWiring.Wire(((GameObject)Get(summon, "toolTip")).AddComponent<UI_Trial_Tooltip>()));
        var card = (GameObject)Get(summon, "cardRef");
        card.AddComponent<Button>();
        Fill(card, 2);
        var placed = (GameObject)Get(SceneWiring.Wire(card.AddComponent<UI_Trial_Summon_Card>()), "SubmissionObjectRef");
        placed.transform.SetParent(((GameObject)Get(card.GetComponent<UI_Trial_Summon_Card>(), "SubmissionParent")).transform, false);  // the placed-energy mark the card copies (child 0)
        Fill(placed, 3);
    }

    /// <summary>A hero's tooltip: its cost group (0 the cost label, 1 holding the number's text two down, 2 the energy label) and its name group (0 the name).</summary>
    static void BuildTooltip(UI_Trial_Tooltip tooltip)
    {
        tooltip.gameObject.AddComponent<Text_Resrouces>();
        GameObject cost = (GameObject)Get(tooltip, "CostGroup");
        Node(cost, "Cost", typeof(TMPro.TextMeshProUGUI));
        Node(Node(Node(cost, "Number"), "Frame"), "Text", typeof(TMPro.TextMeshProUGUI));
        Node(cost, "Energy", typeof(TMPro.TextMeshProUGUI));
        Node((GameObject)Get(tooltip, "NameGroup"), "Name", typeof(TMPro.TextMeshProUGUI));
    }

    /// <summary>The pick screen: its badges (a count at child 0) and two rows of seven player buttons, each an arrow (child 0) and a player icon (child 1).</summary>
    static void BuildPick(UI_Trial_Pick pick)
    {
        pick.gameObject.AddComponent<Text_Resrouces>();
        foreach (string group in new[] { "cardLeftGroup", "cardImageGroup", "energyImageGroup", "selectImageGroup" }) Fill((GameObject)Get(pick, group), 1);
        PlayerButtons((GameObject)Get(pick, "PlayerGroup"));
    }

    /// <summary>The hand-out screen: the player buttons, the card slots (child 0 the card it copies), the spell text.</summary>
    static void BuildDistribute(UI_Trial_Distribute_Cards screen)
    {
        screen.gameObject.AddComponent<Text_Resrouces>();
        PlayerButtons((GameObject)Get(screen, "PlayerGroup"));
        Fill((GameObject)Get(screen, "CardGroup"), 3);
        Fill((GameObject)Get(screen, "SpellParent"), 1);
    }

    static void PlayerButtons(GameObject group)
    {
        for (int i = 0; i < 14; i++)
        {
            GameObject slot = Node(group, "Button" + i, typeof(Button));
            GameObject arrow = Node(slot, "Arrow"), icon = Node(slot, "Icon", typeof(UI_Trial_PlayerIcon), typeof(Text_Resrouces));
            Fill(icon, 2);
            var button = slot.AddComponent<UI_Trial_Distribute_Cards_Button>();
            SceneWiring.Set(button, "PlayerIcon", icon);
            SceneWiring.Set(button, "SelectionArrow", arrow);
            SceneWiring.Wire(button);
        }
    }

    /// <summary>The toast: its text (child 0) and log line (child 2).</summary>
    static void BuildPopup(UI_Trial_Popup popup)
    {
        popup.gameObject.AddComponent<Text_Resrouces>();
        var source = (GameObject)typeof(UI_Trial_Popup).GetField("PopupSource", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(popup);
        for (int i = 0; i < 3; i++) Node(source, "Text" + i, typeof(TMPro.TextMeshProUGUI));
    }

    /// <summary>The player icons: slots 0-7, the icon (child 8) the screen copies for each player, the energy trail (child 11).</summary>
    static void BuildPlayers(UI_Trial_Player_Parent parent)
    {
        for (int i = 0; i < 8; i++) Node(parent.gameObject, "Slot" + i).transform.SetSiblingIndex(i);
        GameObject icon = Node(parent.gameObject, "Icon", typeof(UI_Trial_PlayerIcon), typeof(Text_Resrouces));
        icon.transform.SetSiblingIndex(8);
        Fill(icon, 3);
        while (parent.transform.childCount < 11) Node(parent.gameObject, "Part");
        GameObject trail = Node(parent.gameObject, "Energy Trail", typeof(UiFx_TrailTravel));   // child 11
        // The trail particle's renderer (its child 0) with the trail's material.
        Node(trail.GetComponent<UiFx_TrailTravel>().trailParticle.gameObject, "Trail", typeof(ParticleSystemRenderer)).GetComponent<ParticleSystemRenderer>().trailMaterial = new Material((Shader)null);
    }

    /// <summary>A screen part the code reaches by child index: each node holds the parts the screens fetch, with children five across, depth levels down.</summary>
    static void Fill(GameObject go, int depth)
    {
        foreach (System.Type t in new[] { typeof(CanvasGroup), typeof(Image), typeof(TMPro.TextMeshProUGUI), typeof(Text_Resrouces), typeof(Button) })
            if (go.GetComponent(t) == null) go.AddComponent(t);
        if (depth == 0) return;
        for (int i = go.transform.childCount; i < 6; i++) Node(go, "Part" + i);
        foreach (Transform child in go.transform) Fill(child.gameObject, depth - 1);
    }

    static GameObject Node(GameObject parent, string name, params System.Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup));
        go.transform.SetParent(parent.transform, false);
        if (!components.Any(t => typeof(Graphic).IsAssignableFrom(t))) go.AddComponent<Image>();
        foreach (System.Type t in components) SceneWiring.Wire(go.AddComponent(t));
        return go;
    }

}
