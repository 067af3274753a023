using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The store, coin and money purchases, the game pass and the rewards, against the stand-in server.</summary>
public class StoreTests : ServerTest
{
    Account ann;
    PlayerSaveObj Save => Scene.Library.UI_PlayerSave;

    /// <summary>Signs ann in with a stored token and waits for the splash. The shop panels are core
    /// assets, loaded at boot; the main menu's rows of the reply table (MainMenu_Interface is not in
    /// the build yet) join a purchase's answer and the pending rewards to the save.</summary>
    void SignIn(int coins, int points = 0, params string[] unlocks)
    {
        StartServer(s =>
        {
            ann = s.AddAccount("ann", "ann@example.com", "Password1", "token-1");
            ann.Coins = coins;
            ann.RewardPoints = points;
            ann.Unlocks.AddRange(unlocks);
            s.ShopWhitelist.AddRange(new[] { "PIC_A", "EX1" });
            s.MonthlySkin = "SKIN_MUKAKI_1";
            s.Offers["4"] = new Offer { Price = 100, Key = "PIC_A" };
        });
        var stored = ScriptableObject.CreateInstance<PlayerSaveObj>();
        stored.loginToken.value = "token-1";
        stored.WriteFile();
        ShopPanel("ShopPanelSingle", 1);
        ShopPanel("ShopPanelDouble", 2);
        Engine.RegisterAsset("HeroData/BASE_MUKAKI", Engine.CreateAsset<ExpansionPackObject>(e => e.nameReferences = new List<string> { "N0", "N1" }));
        Scene = BootScene.Load(Address);
        Assert.True(RunUntil(() => BootScene.OpenSplash() != null));
        Save.SetLocale(0);
        Row(50, o => { Save.coinBuyDone(o); Save.check_Unlocks(); });
        Row(45, Save.SetPendingRewards);
    }

    void Row(int id, Action<object> handler)
    {
        var e = new Method_Processor_Syetem.ObjectEvent();
        e.AddListener(o => handler(o));
        Scene.Replies.methodEvents.Add(new Method_Processor_Syetem.Method_Event { id = id, name = "store", someEvent = e });
    }

    static GameObject Node(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup));
        go.transform.SetParent(parent.transform, false);
        foreach (Type t in components.Length == 0 ? new[] { typeof(Image) } : components) go.AddComponent(t);
        return go;
    }

    /// <summary>A button (or other part) with its label as first child.</summary>
    static GameObject Label(GameObject go, params Type[] components)
    {
        foreach (Type t in components) if (go.GetComponent(t) == null) go.AddComponent(t);
        Node(go, "Text", typeof(TextMeshProUGUI)).transform.SetAsFirstSibling();
        return go;
    }

    static void Ui(GameObject go)
    {
        go.AddComponent<Text_Resrouces>();
        if (go.GetComponent<CanvasGroup>() == null) go.AddComponent<CanvasGroup>();
        go.AddComponent<Canvas>();
    }

    static void ShopPanel(string key, int slots) => SceneWiring.Prefab<StorePanel>(key, p =>
    {
        Ui(p.gameObject);
        p.gameObject.AddComponent<Button>();
        p.panels = new StorePanel.panelRef[slots];
        for (int i = 0; i < slots; i++)
        {
            GameObject slot = Node(p.gameObject, "Slot", typeof(Image), typeof(Button));
            p.panels[i] = new StorePanel.panelRef
            {
                Title = Node(slot, "Title", typeof(TextMeshProUGUI)), ButtonText = Node(Node(slot, "More", typeof(Image), typeof(Button)), "Text", typeof(TextMeshProUGUI)),
                CoinObject = Node(slot, "Coin"), Price = Node(slot, "Price", typeof(TextMeshProUGUI)), Money = Node(slot, "Money", typeof(TextMeshProUGUI)),
                Purchased = Node(slot, "Purchased", typeof(TextMeshProUGUI)), Image = Node(slot, "Art"), ScaleParent = slot, PanelParent = slot,
                Logo1 = Node(slot, "Logo1"), Logo2 = Node(slot, "Logo2"), GP_Anim = Node(slot, "GP"),
            };
        }
        if (slots == 1) Node(p.gameObject, "Frame", typeof(Image), typeof(Button));
    });

    static StoreItem Item(int id, string key, StoreItem.priceType type, float price, StoreItem.displayType display) => Engine.CreateAsset<StoreItem>(i =>
    {
        i.description_ID = id; i.keyOnUnlock = key; i.type = type; i.priceValue = price; i.display = display; i.imageName = "Store_" + id + "_L";
    });

    /// <summary>The store tab as the main menu holds it, its detail panel and its purchase popup.</summary>
    ShopMaster OpenShop()
    {
        StoreInfoPanel info = SceneWiring.Build<StoreInfoPanel>("Info", p =>
        {
            Ui(p.gameObject);
            Label(p.button1, typeof(Button));
            Label(p.button2, typeof(Button));
            foreach (GameObject t in new[] { p.Money, p.Purchased, p.game_pass_tooltip }) t.AddComponent<TextMeshProUGUI>();
        });
        SceneWiring.Prefab<UISystemMessageCanvas>("SystemPurchasePopup", m =>
        {
            Ui(m.gameObject);
            Label(m.button1, typeof(Button));
            Label(m.button2, typeof(Button));
            Label(Node(m.priceContainer, "Coins"));
            Node(m.priceContainer, "Money", typeof(TextMeshProUGUI));
            Node(m.loadingIcon, "A");
            Node(m.loadingIcon, "B");
        });
        ShopMaster shop = SceneWiring.Build<ShopMaster>("Shop", s =>
        {
            Ui(s.gameObject);
            GameObject scroll = Node(s.gameObject, "Scroll");
            Node(Node(scroll, "View"), "Content");
            scroll.transform.SetAsFirstSibling();
            s.infoPanel = info.gameObject;
            s.items = new[]
            {
                Item(3, "EX1", StoreItem.priceType.currency, 4.99f, StoreItem.displayType.full),
                Item(4, "PIC_A", StoreItem.priceType.coins, 100, StoreItem.displayType.half),
                Item(5, "PIC_B", StoreItem.priceType.coins, 100, StoreItem.displayType.half),
                Item(6, "SKIN_C", StoreItem.priceType.coins, 100, StoreItem.displayType.half),
            };
        });
        Engine.RunFor(1);
        return shop;
    }

    static IEnumerable<StorePanel> Panels(ShopMaster shop) =>
        shop.transform.GetChild(0).GetChild(0).GetChild(0).Cast<Transform>().Select(t => t.GetComponent<StorePanel>()).Where(p => p != null);

    /// <summary>Each item listed: its title and price, or "owned".</summary>
    static string[] Listed(ShopMaster shop) => Panels(shop).SelectMany(p => p.panels).Where(s => s.PanelParent.activeSelf)
        .Select(s => s.Title.GetComponent<TMP_Text>().text + " " + (s.Purchased.activeSelf ? "owned" : s.CoinObject.activeSelf ? s.Price.GetComponent<TMP_Text>().text : s.Money.GetComponent<TMP_Text>().text)).ToArray();

    static StoreInfoPanel OpenItem(ShopMaster shop, string title)
    {
        StorePanel.panelRef slot = Panels(shop).SelectMany(p => p.panels).First(s => s.Title.GetComponent<TMP_Text>().text == title);
        slot.ButtonText.transform.parent.GetComponent<Button>().onClick.Invoke();
        Engine.RunFor(0.5f);
        return shop.infoPanel.GetComponent<StoreInfoPanel>();
    }

    /// <summary>Presses the detail panel's purchase button, then the popup's.</summary>
    static UISystemMessageCanvas Buy(StoreInfoPanel info)
    {
        info.button2.GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => Object.FindObjectOfType<UISystemMessageCanvas>() != null, 5));
        UISystemMessageCanvas popup = Object.FindObjectOfType<UISystemMessageCanvas>();
        popup.button2.GetComponent<Button>().onClick.Invoke();
        return popup;
    }

    [Fact]
    public void TheStoreListsOwnedAndWhitelistedItemsWithTheirPrices()
    {
        SignIn(coins: 500, unlocks: "PIC_B");
        ShopMaster shop = OpenShop();
        // New offers first (the full one alone, the half one in a panel of two), then what is owned;
        // SKIN_C is neither owned nor whitelisted.
        Assert.Equal(new[] { "Hero pack $4.99", "Icon pack 100", "Hero skin owned" }, Listed(shop));
        Assert.Equal(3, Panels(shop).Count());

        StoreInfoPanel info = OpenItem(shop, "Icon pack");
        Assert.Equal("Profile icons.", info.itemDescription.text);
        Assert.Equal("100", info.price.text);
        Assert.True(info.CoinObject.activeSelf && info.button2.activeSelf);
        // On the dark side a half item's key art is the next picture: Store_4_L's is Store_5_L.
        Sprite dark = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
        Engine.RegisterAsset("Store_5_L", dark);
        Save.lightSkin = false;
        info = OpenItem(shop, "Icon pack");
        Assert.Same(dark, info.keyArtwork.GetComponent<Image>().sprite);
        info = OpenItem(shop, "Hero skin");
        Assert.True(info.Purchased.activeSelf);
        Assert.False(info.button2.activeSelf);
    }

    [Fact]
    public void BuyingAnIconWithCoinsUnlocksItAndRefreshesTheStore()
    {
        SignIn(coins: 150);
        ShopMaster shop = OpenShop();
        StoreInfoPanel info = OpenItem(shop, "Icon pack");
        Assert.Equal("Buy Icon pack?", Buy(info).tertiaryText.text);

        Assert.True(RunUntil(() => Save.CheckUnlock("PIC_A")));
        Assert.Equal(50, Save.GetCoins());
        Assert.Equal(50, ann.Coins);
        Assert.Contains(Server.Received, p => p.Type == PacketKind.UnlockedReward && p.Text == "4");
        Assert.True(RunUntil(() => Listed(shop).Contains("Icon pack owned") && !info.gameObject.activeSelf, 5));
    }

    [Fact]
    public void CoinsShortByOneAreRefused()
    {
        SignIn(coins: 99);
        StoreInfoPanel info = OpenItem(OpenShop(), "Icon pack");
        info.button2.GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => BootScene.ShownNotice() != null, 5));
        Assert.StartsWith("NOT ENOUGH COINS:", BootScene.ShownNotice());
        Assert.DoesNotContain(Server.Received, p => p.Type == PacketKind.UnlockedReward);

        // Asked all the same, the server keeps the coins and the item.
        Save.Send_Purchase_Request("4");
        Assert.True(RunUntil(() => Server.Received.Any(p => p.Type == PacketKind.UnlockedReward)));
        Engine.RunFor(1);
        Assert.Equal(99, ann.Coins);
        Assert.False(Save.CheckUnlock("PIC_A") || ann.Unlocks.Contains("PIC_A"));
    }

    [Fact]
    public void AMoneyPurchaseWithoutSteamOrAStoreUnlocksNothing()
    {
        SignIn(coins: 0);
        var logs = new List<string>();
        Application.logMessageReceived += (text, stack, type) => logs.Add(text);
        // The start's handler object: the handler kept is the one that says it is active.
        Engine.RegisterAsset("TransactionHandler", Engine.NewPrefab("TransactionHandler", typeof(SteamTransactionHandler), typeof(GooglePlayTransactionHandler)));
        Assert.IsType<SteamTransactionHandler>(TransactionHandler.instance);
        Assert.Contains("Could not hook acceptTransaction", logs);

        StoreInfoPanel info = OpenItem(OpenShop(), "Hero pack");
        Assert.Equal("$4.99", info.Money.GetComponent<TMP_Text>().text);
        Buy(info);
        Engine.RunFor(2);
        TransactionHandler.instance.MakeTransactionFromScriptableObj();
        Assert.Contains("Player tried to initiate a transaction but Steamworks is not initialized.", logs);
        Assert.False(Save.CheckUnlock("EX1") || ann.Unlocks.Contains("EX1"));
        Assert.DoesNotContain(Server.Received, p => p.Type == PacketKind.UnlockedReward || p.Type == PacketKind.SteamInitMTX);
    }

    /// <summary>The rewards menu as the main menu opens it.</summary>
    UI_Bonus_Unlock OpenRewards() => SceneWiring.Build<UI_Bonus_Unlock>("Rewards", b =>
    {
        Ui(b.gameObject);
        foreach (Button button in new[] { b.button_dailyReward, b.button_monthlyReward, b.button_exchangeButton, b.button_skin_preview })
            Label(button.gameObject, typeof(UI_HoverOver_ColorShift));
        foreach (GameObject parent in new[] { b.dailyRewardParent, b.monthlyRewardParent })
        {
            Node(Node(parent, "Frame"), "Shine");
            Node(parent, "Art");
            GameObject text = Node(parent, "Text");
            Node(text, "Amount", typeof(TextMeshProUGUI));
            Node(text, "Kind", typeof(TextMeshProUGUI));
        }
        foreach (GameObject parent in new[] { b.title_monthlyReward, b.exchangeReward, b.monthlyRewardBar })
        {
            Node(parent, "A", typeof(TextMeshProUGUI));
            Node(parent, "B", typeof(TextMeshProUGUI));
        }
    });

    /// <summary>Today's reward (UTC day) is 50 coins; a match played today unlocks it.</summary>
    UI_Bonus_Unlock OpenTodaysReward()
    {
        Scene.Library.Get_Calendar_Data("DailyRewards").entries[DateTime.UtcNow.Day] = new Reward_Calendar.cal_reward { reward = Reward_Calendar.rewardType.monera, value = "50" };
        Save.AddRewardPoints(5);
        UI_Bonus_Unlock menu = OpenRewards();
        Assert.True(RunUntil(() => Server.Received.Any(p => p.Type == PacketKind.GetPendingRewards)));
        RunUntil(() => Save.pendingRewards.Count > 0, 2);  // none when the day is already claimed
        return menu;
    }

    [Fact]
    public void TheDaysRewardIsClaimedWithItsUuidAndCreditedOnce()
    {
        SignIn(coins: 10);
        UI_Bonus_Unlock menu = OpenTodaysReward();
        string uuid = Save.pendingRewards.Single(r => r.code.StartsWith("DAILY_")).uuid;
        menu.button_dailyReward.onClick.Invoke();
        Assert.Equal(60, Save.GetCoins());
        Assert.True(RunUntil(() => ann.Coins == 60));
        Assert.Contains(Server.Received, p => p.Type == PacketKind.ClaimReward && p.Text == uuid);

        // Pressed again: nothing more is claimed; the same uuid sent again is refused.
        menu.button_dailyReward.onClick.Invoke();
        PacketMaker.me.makePacket(PacketType.ClaimReward, uuid);
        Assert.True(RunUntil(() => Server.Received.Count(p => p.Type == PacketKind.ClaimReward) == 2));
        Engine.RunFor(1);
        Assert.Equal(60, Save.GetCoins());
        Assert.Equal(60, ann.Coins);
    }

    [Fact]
    public void ADayAlreadyClaimedElsewhereSendsNoClaim()
    {
        SignIn(coins: 10);
        ann.ClaimedRewards.Add("daily-" + ann.Id + "-" + DateTime.UtcNow.ToString("yyyy-MM-dd"));
        UI_Bonus_Unlock menu = OpenTodaysReward();
        menu.button_dailyReward.onClick.Invoke();
        Assert.True(RunUntil(() => BootScene.ShownNotice() != null, 5));
        Assert.StartsWith("NO REWARD:", BootScene.ShownNotice());
        Assert.DoesNotContain(Server.Received, p => p.Type == PacketKind.ClaimReward);
        Assert.Equal(10, Save.GetCoins());
    }

    [Theory]
    [InlineData(1600, true)]   // 600 above the monthly cap of 1000
    [InlineData(1599, false)]  // one short of the minimum
    public void PointsAboveTheMonthlyCapAreExchangedForCoins(int points, bool exchanged)
    {
        SignIn(coins: 10, points: points);
        UI_Bonus_Unlock menu = OpenRewards();
        Engine.RunFor(1);
        menu.button_exchangeButton.onClick.Invoke();
        if (exchanged)
        {
            Assert.True(RunUntil(() => ann.Coins == 110));
            Assert.Contains(Server.Received, p => p.Type == PacketKind.ClaimReward && p.Text == "EXCHANGE_POINTS");
            Assert.Equal(1000, ann.RewardPoints);
            Assert.Equal(1000, Save.GetRewardPoints());
            return;
        }
        Engine.RunFor(1);
        Assert.DoesNotContain(Server.Received, p => p.Type == PacketKind.ClaimReward);
        Assert.Equal(points, Save.GetRewardPoints());
        // Asked all the same, the server refuses.
        PacketMaker.me.makePacket(PacketType.ClaimReward, "EXCHANGE_POINTS");
        Assert.True(RunUntil(() => Server.Received.Any(p => p.Type == PacketKind.ClaimReward)));
        Engine.RunFor(1);
        Assert.Equal((10, points), (ann.Coins, ann.RewardPoints));
    }

    static UI_Info_Panel InfoPanelPrefab() => SceneWiring.Prefab<UI_Info_Panel>("UI_Info_Panel", p =>
    {
        Ui(p.gameObject);
        foreach (string name in new[] { "button_A", "button_B" }) Label(Button(p, name), typeof(Button)).SetActive(false);
    });

    static GameObject Button(UI_Info_Panel panel, string name) =>
        (GameObject)typeof(UI_Info_Panel).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(panel);

    [Fact]
    public void TheGamePassStateIsShownAndBindingWithoutSteamIsRefused()
    {
        SignIn(coins: 0);
        InfoPanelPrefab();
        Save.gpState = PlayerSaveObj.GamePass.bound;
        GP_Indicator indicator = SceneWiring.Build<GP_Indicator>("GP", g => Node(g.Indicator_Icon, "Ring"));
        Assert.True(indicator.Indicator_Icon.activeSelf);   // bound, with EX1 and EX2 still to redeem
        Save.unlocks.AddRange(new[] { "EX1", "EX2" });
        EventManager.TriggerEvent("refreshStore");
        Assert.False(indicator.Indicator_Icon.activeSelf);

        Save.gpState = PlayerSaveObj.GamePass.Locked;
        UI_Store_GP_Button store = SceneWiring.Build<UI_Store_GP_Button>("GPButton", b =>
        {
            Ui(b.gameObject);
            b.gameObject.AddComponent<Button>();
            b.gameObject.AddComponent<Image>();
            b.gamePassTooltip.gameObject.SetActive(false);
            Node(b.gameObject, "Icon").transform.SetAsFirstSibling();
            Node(b.gameObject, "Label", typeof(TextMeshProUGUI)).transform.SetSiblingIndex(1);
        });
        Engine.Step();
        Assert.True(store.gamePassTooltip.gameObject.activeSelf);

        // The info panel: bound has only its close button; unbound and valid offers to bind.
        Save.gpState = PlayerSaveObj.GamePass.unbound_valid;
        store.GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => Object.FindObjectOfType<UI_Info_Panel>() != null, 5));
        UI_Info_Panel info = Object.FindObjectOfType<UI_Info_Panel>();
        Assert.True(Button(info, "button_A").activeSelf && Button(info, "button_B").activeSelf);
        Button(info, "button_B").GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => Server.Received.Any(p => p.Type == PacketKind.BindSteamToUser)));
        Engine.RunFor(1);
        Assert.Equal("", ann.SteamId);
        Assert.Equal(PlayerSaveObj.GamePass.unbound_valid, Save.gpState);
    }

    [Fact]
    public void ANewSignUpsHeroesAreRevealedThenShownInTheArtworkViewer()
    {
        SignIn(coins: 0);
        InfoPanelPrefab();
        SceneWiring.Prefab<UIPurchaseAnimationController>("UI_PurchaseAnimation", a => { Ui(a.gameObject); a.newHeroText.AddComponent<TextMeshProUGUI>(); });
        SceneWiring.Prefab<UI_Deck_Artwork_View>("UI_Artwork_Viewer");
        Scene.Library.Get_Int("SignUpState").value = 1;
        Save.gpState = PlayerSaveObj.GamePass.bound;
        UI_Info_Panel info = Object.Instantiate(Engine.TryGetAsset("UI_Info_Panel", out Object prefab) ? (GameObject)prefab : null).GetComponent<UI_Info_Panel>();
        info.Init(UI_Info_Panel.menu.GamePass, null);
        Button(info, "button_A").GetComponent<Button>().onClick.Invoke();

        Assert.True(RunUntil(() => Object.FindObjectOfType<UIPurchaseAnimationController>() != null, 5));
        Assert.True(Object.FindObjectOfType<UIPurchaseAnimationController>().newHeroText.activeSelf);
        Assert.True(RunUntil(() => Object.FindObjectOfType<UI_Deck_Artwork_View>() != null, 10));
        Assert.True(RunUntil(() => Object.FindObjectOfType<UIPurchaseAnimationController>() == null, 2));
        Assert.Equal(0, Scene.Library.Get_Int("SignUpState").value);
    }
}
