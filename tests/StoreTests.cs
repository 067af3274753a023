using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The main menu's store, coin and money purchases, the game pass and the rewards, against the stand-in server and Steam's.</summary>
public class StoreTests : MenuTest
{
    /// <summary>Closes the menu's welcome (its continue button, or the button named), waits for the pass check after it,
    /// presses the main screen's store button and waits for the store's items.</summary>
    ShopMaster OpenStore(string closeWelcome = "button_A")
    {
        UI_Info_Panel welcome = null;
        Assert.True(RunUntil(() => (welcome = Object.FindObjectOfType<UI_Info_Panel>()) != null));
        InfoButton(welcome, closeWelcome).GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => welcome == null && Object.FindObjectOfType<LoadingCanvasComponent>() == null));
        Menu.Buttons["UI_Store"].onClick.Invoke();
        Assert.True(RunUntil(() => Object.FindObjectOfType<ShopMaster>() != null && Panels(Object.FindObjectOfType<ShopMaster>()).Any()));
        Engine.RunFor(1);  // the store takes no press while it fades in
        return Object.FindObjectOfType<ShopMaster>();
    }

    static IEnumerable<StorePanel> Panels(ShopMaster shop) =>
        shop.transform.GetChild(0).GetChild(0).GetChild(0).Cast<Transform>().Select(t => t.GetComponent<StorePanel>()).Where(p => p != null);

    /// <summary>Each item listed: its title, then "owned" or the price shown.</summary>
    static string[] Listed(ShopMaster shop) => Panels(shop).SelectMany(p => p.panels).Where(s => s.PanelParent.activeSelf)
        .Select(s => (s.Title.GetComponent<TMP_Text>().text + " " + (s.Purchased.activeSelf ? "owned" : s.CoinObject.activeSelf ? s.Price.GetComponent<TMP_Text>().text
            : s.Money.activeSelf ? s.Money.GetComponent<TMP_Text>().text : "")).Trim()).ToArray();

    /// <summary>Presses an item's "more info" button and waits for its detail panel.</summary>
    static StoreInfoPanel OpenItem(ShopMaster shop, string title)
    {
        StorePanel.panelRef slot = Panels(shop).SelectMany(p => p.panels).First(s => s.Title.GetComponent<TMP_Text>().text == title);
        slot.ButtonText.transform.parent.GetComponent<Button>().onClick.Invoke();
        Engine.RunFor(0.5f);
        return shop.infoPanel.GetComponent<StoreInfoPanel>();
    }

    /// <summary>Presses the purchase popup's purchase button once it is up.</summary>
    static UISystemMessageCanvas ConfirmPurchase()
    {
        Assert.True(RunUntil(() => Object.FindObjectOfType<UISystemMessageCanvas>() != null, 5));
        UISystemMessageCanvas popup = Object.FindObjectOfType<UISystemMessageCanvas>();
        popup.button2.GetComponent<Button>().onClick.Invoke();
        return popup;
    }

    static GameObject InfoButton(UI_Info_Panel panel, string name) =>
        (GameObject)typeof(UI_Info_Panel).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(panel);

    /// <summary>Presses a button that opens an info panel and waits for that panel.</summary>
    static UI_Info_Panel PressForInfoPanel(Button button)
    {
        UI_Info_Panel[] before = Object.FindObjectsOfType<UI_Info_Panel>();
        button.onClick.Invoke();
        UI_Info_Panel panel = null;
        Assert.True(RunUntil(() => (panel = Object.FindObjectsOfType<UI_Info_Panel>().FirstOrDefault(p => !before.Contains(p))) != null, 5));
        return panel;
    }

    [Fact]
    public void TheStoreListsOwnedAndWhitelistedItemsWithTheirPrices()
    {
        OpenMenu(s =>
        {
            Player.Coins = 500;
            Player.LightSkin = false;
            Player.Unlocks.Add("SKIN_MUKAKI_2");
            s.ShopWhitelist.Remove("TRIAL_SKIN_1");
        });
        ShopMaster shop = OpenStore();
        // New offers first (a half one alone in a panel of two), then what is owned; the trial skin is
        // neither owned nor on sale.
        Assert.Equal(new[] { "Hero pack $4.99", "Icon pack 100", "Pawprint press", "Hero skin owned" }, Listed(shop));
        Assert.Equal(4, Panels(shop).Count());

        StoreInfoPanel info = OpenItem(shop, "Icon pack");
        Assert.Equal("Profile icons.", info.itemDescription.text);
        Assert.Equal("100", info.price.text);
        Assert.True(info.CoinObject.activeSelf && info.button2.activeSelf);
        // On the dark side a half item's key art is the next picture: Store_10_L's is Store_11_L.
        Assert.True(Engine.TryGetAsset("Store_11_L", out Object dark));
        Assert.True(RunUntil(() => info.keyArtwork.GetComponent<Image>().sprite == dark, 2));
        info = OpenItem(shop, "Hero skin");
        Assert.True(info.Purchased.activeSelf);
        Assert.False(info.button2.activeSelf);

        // The store's music while it is open; its back button, pressed, returns the menu's.
        FMODUnity.RuntimeManager.StudioSystem.getParameterByName("MenuTransition", out float transition);
        Assert.Equal(1f, transition);
        SettingsScreen.Press(shop.transform.Find("Back"));
        Assert.True(RunUntil(() => shop == null, 2));
        FMODUnity.RuntimeManager.StudioSystem.getParameterByName("MenuTransition", out transition);
        Assert.Equal(0.01f, transition, 3);
    }

    [Fact]
    public void BuyingAnIconWithCoinsUnlocksItAndRefreshesTheStore()
    {
        OpenMenu(s => Player.Coins = 150);
        ShopMaster shop = OpenStore();
        StoreInfoPanel info = OpenItem(shop, "Icon pack");
        info.button2.GetComponent<Button>().onClick.Invoke();
        Assert.Equal("Buy Icon pack?", ConfirmPurchase().tertiaryText.text);

        Assert.True(RunUntil(() => Save.CheckUnlock("PIC_EX1") && Save.GetCoins() == 50));
        Assert.True(RunUntil(() => Listed(shop).Contains("Icon pack owned") && !info.gameObject.activeSelf, 5));
    }

    [Fact]
    public void CoinsShortByOneAreRefused()
    {
        OpenMenu(s => Player.Coins = 99);
        StoreInfoPanel info = OpenItem(OpenStore(), "Icon pack");
        info.button2.GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => BootScene.ShownNotice() != null, 5));
        Assert.StartsWith("NOT ENOUGH COINS:", BootScene.ShownNotice());
        Assert.DoesNotContain(Server.Received, p => p.Type == PacketKind.UnlockedReward);
    }

    [Theory]
    [InlineData(false)]  // Steam's user does not authorise it: the code's cancelled path
    [InlineData(true)]   // the user authorises it: the server unlocks it once Steam finalises the order
    public void AMoneyPurchaseIsUnlockedOnlyWhenSteamsUserAuthorisesIt(bool authorised)
    {
        OpenMenu();
        if (authorised) SteamWebApi.UserAuthorises();
        ShopMaster shop = OpenStore();
        StoreInfoPanel info = OpenItem(shop, "Hero pack");
        Assert.Equal("$4.99", info.Money.GetComponent<TMP_Text>().text);
        info.button2.GetComponent<Button>().onClick.Invoke();
        ConfirmPurchase();
        Assert.True(RunUntil(() => Server.Received.Any(p => p.Type == PacketKind.SteamConfirmMTX) && Object.FindObjectOfType<LoadingCanvasComponent>() == null, 5));
        Assert.Equal(authorised, RunUntil(() => Save.CheckUnlock("EX1"), 2));
        Assert.Equal(authorised, Player.Unlocks.Contains("EX1"));
        // Not bought: the store still offers it at its price.
        if (!authorised) Assert.Contains("Hero pack $4.99", Listed(shop));
    }

    /// <summary>Opens the rewards menu with the trial home's rewards button, after a match played today or not, and
    /// waits for the server's pending rewards.</summary>
    UI_Bonus_Unlock OpenRewards(bool playedToday = true)
    {
        if (playedToday)
            Save.AddRewardPoints(5);
        Menu.Buttons["UI_Trial_Home"].onClick.Invoke();
        UI_Trial_Home home = null;
        Assert.True(RunUntil(() => (home = Object.FindObjectOfType<UI_Trial_Home>()) != null));
        Engine.Step();
        SceneWiring.Get<Button>(home, "home_rewards_button").onClick.Invoke();
        UI_Bonus_Unlock menu = null;
        Assert.True(RunUntil(() => (menu = Object.FindObjectOfType<UI_Bonus_Unlock>()) != null && Server.Received.Any(p => p.Type == PacketKind.GetPendingRewards)));
        RunUntil(() => Save.pendingRewards.Count > 0, 2);  // none when the day is already claimed
        Engine.RunFor(0.5f);
        return menu;
    }

    [Fact]
    public void TheDaysRewardIsClaimedWithItsUuidAndCreditedOnce()
    {
        OpenMenu(s => Player.Coins = 10);
        UI_Bonus_Unlock menu = OpenRewards();
        // The shipped calendar's reward of the day.
        Assert.Equal("x50", menu.dailyRewardParent.transform.GetChild(2).GetChild(0).GetComponent<TMP_Text>().text);
        string uuid = Save.pendingRewards.Single(r => r.code.StartsWith("DAILY_")).uuid;
        menu.button_dailyReward.onClick.Invoke();
        Assert.Equal(60, Save.GetCoins());
        Assert.True(RunUntil(() => Server.Received.Any(p => p.Type == PacketKind.ClaimReward && p.Text == uuid)));
        Assert.True(RunUntil(() => Menu.ProfileBox.Coin.text == "60", 2));  // the profile box counts up to it

        menu.button_dailyReward.onClick.Invoke();
        Engine.RunFor(1);
        Assert.Equal(60, Save.GetCoins());
        Assert.Single(Server.Received, p => p.Type == PacketKind.ClaimReward);
    }

    [Theory]
    [InlineData(true)]   // before the menu asked: the client sends nothing
    [InlineData(false)]  // while the menu is open: the server refuses the claim
    public void ADayClaimedElsewhereIsRefused(bool beforeOpening)
    {
        OpenMenu(s => Player.Coins = 10);
        string uuid = "daily-" + Player.Id + "-" + DateTime.UtcNow.ToString("yyyy-MM-dd");
        if (beforeOpening)
            lock (Server.Sync) Player.ClaimedRewards.Add(uuid);
        UI_Bonus_Unlock menu = OpenRewards();
        if (!beforeOpening)
            lock (Server.Sync) Player.ClaimedRewards.Add(uuid);
        menu.button_dailyReward.onClick.Invoke();
        Assert.True(RunUntil(() => BootScene.ShownNotice() != null, 5));
        Assert.StartsWith("NO REWARD:", BootScene.ShownNotice());
        Assert.Equal(!beforeOpening, Server.Received.Any(p => p.Type == PacketKind.ClaimReward));
    }

    [Fact]
    public void TheMonthsSkinIsClaimedIntoTheSaveAndShownOwnedOnItsHerosPanel()
    {
        OpenMenu(s => Player.RewardPoints = 1000);  // the monthly cap reached
        UI_Bonus_Unlock menu = OpenRewards(false);
        menu.button_monthlyReward.onClick.Invoke();
        Assert.True(RunUntil(() => Player.Unlocks.Contains("BASE_MUKAKI_1")));
        Assert.True(Save.CheckUnlock("BASE_MUKAKI_1"));
        menu.button_close.onClick.Invoke();
        Assert.True(RunUntil(() => menu == null, 2));

        Menu.Buttons["UI_Deck_Options"].onClick.Invoke();
        UI_Deck_Options options = null;
        Assert.True(RunUntil(() => (options = Object.FindObjectOfType<UI_Deck_Options>()) != null));
        options.transform.Find("Hero Deck").GetComponent<Button>().onClick.Invoke();
        Transform skins = null;
        Assert.True(RunUntil(() => Object.FindObjectOfType<UI_Deck_Hero_Panel>() != null && (skins = SceneWiring.Get<GameObject>(Object.FindObjectOfType<UI_Deck_Hero_Panel>(), "skinListParent").transform).childCount > 1));
        Assert.Contains(Enumerable.Range(1, skins.childCount - 1).Select(i => skins.GetChild(i)),
            row => row.GetChild(0).GetComponent<TMP_Text>().text.Contains("'BASE_MUKAKI_1'") && row.GetComponent<CanvasGroup>().alpha == 1);
    }

    [Theory]
    [InlineData(1600, true)]   // 600 above the monthly cap of 1000
    [InlineData(1599, false)]  // one short of the minimum
    public void PointsAboveTheMonthlyCapAreExchangedForCoins(int points, bool exchanged)
    {
        OpenMenu(s => { Player.Coins = 10; Player.RewardPoints = points; });
        UI_Bonus_Unlock menu = OpenRewards(false);
        int held = Save.GetRewardPoints();
        menu.button_exchangeButton.onClick.Invoke();
        if (exchanged)
        {
            Assert.True(RunUntil(() => Save.GetCoins() == 110 && Save.GetRewardPoints() == 1000));
            Assert.True(((GameObject)typeof(NotificationMaster).GetField("ResourceCoin", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Scene.Notices)).activeSelf);
            return;
        }
        Engine.RunFor(1);
        Assert.DoesNotContain(Server.Received, p => p.Type == PacketKind.ClaimReward);
        Assert.Equal(held, Save.GetRewardPoints());
    }

    [Fact]
    public void ABoundAccountsPassButtonShowsItemsToRedeem()
    {
        OpenMenu(s => Player.SteamId = SteamUser.GetSteamID().ToString());
        ShopMaster shop = OpenStore();
        Assert.True(RunUntil(() => shop.GetComponentInChildren<GP_Indicator>().Indicator_Icon.activeSelf, 2));  // EX1 and EX2 still to redeem
        Assert.Equal(PlayerSaveObj.GamePass.bound, Save.gpState);
    }

    [Fact]
    public void ThePassPanelOffersToBindTheSteamAccountAndCloses()
    {
        OpenMenu();
        UI_Info_Panel info = PressForInfoPanel(OpenStore().GetComponentInChildren<UI_Store_GP_Button>().GetComponent<Button>());
        Assert.Equal("Game Pass: Bind your Steam account to this account to use your game pass.",
            SceneWiring.Get<TMP_Text>(info, "title").text + ": " + SceneWiring.Get<TMP_Text>(info, "body").text);
        Assert.True(InfoButton(info, "button_A").activeSelf && InfoButton(info, "button_B").activeSelf);
        InfoButton(info, "button_B").GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => info == null && Object.FindObjectOfType<LoadingCanvasComponent>() == null && Save.gpState == PlayerSaveObj.GamePass.bound));
        Assert.Equal(SteamUser.GetSteamID().ToString(), Player.SteamId);
    }

    [Fact]
    public void TheWelcomeAndThePassPanelEachCloseWithTheirCloseButton()
    {
        OpenMenu();
        ShopMaster shop = OpenStore("close_button");
        UI_Info_Panel info = PressForInfoPanel(shop.GetComponentInChildren<UI_Store_GP_Button>().GetComponent<Button>());
        InfoButton(info, "close_button").GetComponent<Button>().onClick.Invoke();
        Assert.True(RunUntil(() => info == null, 2));
    }

    [Fact]
    public void ANewSignUpsHeroesAreRevealedThenShownInTheArtworkViewer()
    {
        OpenMenu();
        ShopMaster shop = OpenStore();
        Scene.Library.Get_Int("SignUpState").value = 1;
        UI_Info_Panel info = PressForInfoPanel(shop.GetComponentInChildren<UI_Store_GP_Button>().GetComponent<Button>());
        InfoButton(info, "button_A").GetComponent<Button>().onClick.Invoke();

        Assert.True(RunUntil(() => Object.FindObjectOfType<UIPurchaseAnimationController>() != null, 5));
        Assert.True(Object.FindObjectOfType<UIPurchaseAnimationController>().newHeroText.activeSelf);
        Assert.True(RunUntil(() => Object.FindObjectOfType<UI_Deck_Artwork_View>() != null, 10));
        Assert.True(RunUntil(() => Object.FindObjectOfType<UIPurchaseAnimationController>() == null, 2));
        Assert.Equal(0, Scene.Library.Get_Int("SignUpState").value);
    }
}
