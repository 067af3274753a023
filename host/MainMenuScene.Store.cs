using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main menu's store and rewards: the store panel (UI_Store: ShopMaster with the shipped items,
/// its detail panel, the game-pass button and its indicator), the shop's item panels, the purchase
/// popup and the new-hero animation, the rewards menu and the store's art.
/// </summary>
public partial class MainMenuScene
{
    /// <summary>The store's prefabs, its items as shipped (Resources/Store, one StoreItem each) and its art.</summary>
    static void StorePrefabs()
    {
        StoreItem[] items = Resources.LoadAll<StoreItem>("Store");
        SceneWiring.Prefab<ShopMaster>("UI_Store", s =>
        {
            StoreUi(s.gameObject);
            s.items = items;
            // ShopMaster puts its item panels under its first child's first child's first child.
            GameObject scroll = StoreNode(s.gameObject, "Scroll");
            StoreNode(StoreNode(scroll, "View"), "Content");
            scroll.transform.SetAsFirstSibling();
            StoreInfoPanel info = SceneWiring.Wire(s.infoPanel.AddComponent<StoreInfoPanel>());
            StoreUi(info.gameObject);
            StoreLabel(info.button1, typeof(Button));
            StoreLabel(info.button2, typeof(Button));
            foreach (GameObject text in new[] { info.Money, info.Purchased, info.game_pass_tooltip })
                text.AddComponent<TextMeshProUGUI>();
            s.infoPanel.SetActive(false);
            // The game-pass button: its icon and label first, its tooltip, and the indicator of pass items to redeem.
            GameObject passButton = StoreNode(s.gameObject, "GamePass", typeof(Image), typeof(Button), typeof(Text_Resrouces));
            UI_Store_GP_Button pass = SceneWiring.Wire(passButton.AddComponent<UI_Store_GP_Button>());
            pass.gamePassTooltip.gameObject.SetActive(false);
            StoreNode(passButton, "Icon").transform.SetAsFirstSibling();
            StoreNode(passButton, "Label", typeof(TextMeshProUGUI)).transform.SetSiblingIndex(1);
            GP_Indicator indicator = SceneWiring.Wire(StoreNode(passButton, "Indicator", typeof(RectTransform)).AddComponent<GP_Indicator>());
            StoreNode(indicator.Indicator_Icon, "Ring");
            indicator.Indicator_Icon.SetActive(false);
            // The back button returns to the main screen, as the menu's panels do.
            // Its music control: opening the store ("Shop") moves the menu's music to the store's; pressing back returns it to the main
            // menu's value (AudioControlSystem.MainMenuTransitionInitializer's "main").
            var music = StoreNode(s.gameObject, "Back", typeof(Image), typeof(Button)).AddComponent<InterfaceMusicControl>();
            (music.nameEnable, music.nameClick, music.type, music.parameters) = ("Shop", "MenuTransition", "Velocity", new List<string> { "0.01" });
            s.gameObject.AddComponent<MenuPanelAnimator>();
            s.gameObject.AddComponent<StoreCalls>();
        });
        StorePanelPrefab("ShopPanelSingle", 1);
        StorePanelPrefab("ShopPanelDouble", 2);
        SceneWiring.Prefab<UISystemMessageCanvas>("SystemPurchasePopup", m =>
        {
            StoreUi(m.gameObject);
            StoreLabel(m.button1, typeof(Button));
            StoreLabel(m.button2, typeof(Button));
            // The coin price (its label first) and the money price, each shown for its kind of item.
            StoreLabel(StoreNode(m.priceContainer, "Coins")).SetActive(false);
            StoreNode(m.priceContainer, "Money", typeof(TextMeshProUGUI)).SetActive(false);
            StoreNode(m.loadingIcon, "A");
            StoreNode(m.loadingIcon, "B");
        });
        SceneWiring.Prefab<UIPurchaseAnimationController>("UI_PurchaseAnimation", a =>
        {
            StoreUi(a.gameObject);
            a.newHeroText.AddComponent<TextMeshProUGUI>();
            a.newHeroText.SetActive(false);
        });
        // The artwork viewer the new-hero animation opens, unless the deck menus registered theirs.
        if (!Engine.TryGetAsset("UI_Artwork_Viewer", out _))
            SceneWiring.Prefab<UI_Deck_Artwork_View>("UI_Artwork_Viewer", v =>
            {
                v.gameObject.AddComponent<Text_Resrouces>();
                v.gameObject.AddComponent<CanvasScaleHelper>();
                for (int i = 0; i < 2; i++)
                {
                    v.transform.GetChild(i).gameObject.AddComponent<Canvas>();
                    StoreNode(v.transform.GetChild(i).gameObject, "layer", typeof(RectTransform));
                }
            });
        RewardsPrefab();
        StoreArt(items);
    }

    /// <summary>An item panel of one or two slots, with the parts StorePanel fills for each item.</summary>
    static void StorePanelPrefab(string key, int slots)
    {
        SceneWiring.Prefab<StorePanel>(key, p =>
        {
            StoreUi(p.gameObject);
            p.gameObject.AddComponent<Button>();
            p.panels = new StorePanel.panelRef[slots];
            for (int i = 0; i < slots; i++)
            {
                GameObject slot = StoreNode(p.gameObject, "Slot", typeof(Image), typeof(Button));
                p.panels[i] = new StorePanel.panelRef
                {
                    Title = StoreNode(slot, "Title", typeof(TextMeshProUGUI)),
                    ButtonText = StoreNode(StoreNode(slot, "More", typeof(Image), typeof(Button)), "Text", typeof(TextMeshProUGUI)),
                    CoinObject = StoreNode(slot, "Coin"),
                    Price = StoreNode(slot, "Price", typeof(TextMeshProUGUI)),
                    Money = StoreNode(slot, "Money", typeof(TextMeshProUGUI)),
                    Purchased = StoreNode(slot, "Purchased", typeof(TextMeshProUGUI)),
                    Image = StoreNode(slot, "Art"),
                    ScaleParent = slot,
                    PanelParent = slot,
                    Logo1 = StoreNode(slot, "Logo1"),
                    Logo2 = StoreNode(slot, "Logo2"),
                    GP_Anim = StoreNode(slot, "GP"),
                };
                p.panels[i].Logo1.SetActive(false);
                p.panels[i].Logo2.SetActive(false);
                p.panels[i].GP_Anim.SetActive(false);
            }
            // A full item's panel is selectable by its slot and its frame.
            if (slots == 1)
                StoreNode(p.gameObject, "Frame", typeof(Image), typeof(Button));
        });
    }

    /// <summary>The rewards menu (the day's and the month's rewards, the points exchange) that the trial home opens.</summary>
    static void RewardsPrefab()
    {
        SceneWiring.Prefab<UI_Bonus_Unlock>("UI_Bonus_Unlock", b =>
        {
            StoreUi(b.gameObject);
            foreach (Button button in new[] { b.button_dailyReward, b.button_monthlyReward, b.button_exchangeButton, b.button_skin_preview })
                StoreLabel(button.gameObject, typeof(UI_HoverOver_ColorShift));
            // Each reward: its frame with a shine, its picture, then its amount and kind.
            foreach (GameObject parent in new[] { b.dailyRewardParent, b.monthlyRewardParent })
            {
                StoreNode(StoreNode(parent, "Frame"), "Shine");
                StoreNode(parent, "Art");
                GameObject text = StoreNode(parent, "Text", typeof(RectTransform));
                StoreNode(text, "Amount", typeof(TextMeshProUGUI));
                StoreNode(text, "Kind", typeof(TextMeshProUGUI));
            }
            foreach (GameObject parent in new[] { b.title_monthlyReward, b.exchangeReward, b.monthlyRewardBar })
            {
                StoreNode(parent, "A", typeof(TextMeshProUGUI));
                StoreNode(parent, "B", typeof(TextMeshProUGUI));
            }
        });
    }

    /// <summary>Blank pictures for the store's items (a half item's dark-side picture is the next one:
    /// Store_10_L's is Store_11_L), their logos, the detail panel's backgrounds, the rewards and the game pass.</summary>
    static void StoreArt(StoreItem[] items)
    {
        var keys = new List<string> { "Store_Icon_EX0_L", "Store_Icon_EX0_D", "RewardCoin", "RewardPoints", "GamePass" };
        foreach (StoreItem item in items)
        {
            keys.Add(item.imageName);
            if (item.display == StoreItem.displayType.half)
            {
                string[] parts = item.imageName.Split('_');
                keys.Add(parts[0] + "_" + (int.Parse(parts[1]) + 1) + "_" + parts[2]);
            }
            if (item.icons != StoreItem.iconDisplay.none)
                keys.Add(item.icon1);
            if (item.icons == StoreItem.iconDisplay.two)
                keys.Add(item.icon2);
        }
        foreach (string key in keys)
            if (!Engine.TryGetAsset(key, out _))
                Engine.RegisterAsset(key, Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f)));
    }

    /// <summary>The store panel's button joins: its back button returns to the main screen.</summary>
    public class StoreCalls : MonoBehaviour
    {
        void Awake()
        {
            transform.Find("Back").GetComponent<Button>().onClick.AddListener(GetComponent<MenuPanelAnimator>().ReturnToMain);
        }
    }

    /// <summary>A panel's text source, canvas and fade.</summary>
    static void StoreUi(GameObject go)
    {
        go.AddComponent<Text_Resrouces>();
        if (go.GetComponent<CanvasGroup>() == null)
            go.AddComponent<CanvasGroup>();
        go.AddComponent<Canvas>();
    }

    /// <summary>A child with a fade and the given parts (a picture when none is given).</summary>
    static GameObject StoreNode(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasGroup));
        go.transform.SetParent(parent.transform, false);
        foreach (Type t in components.Length == 0 ? new[] { typeof(Image) } : components)
            if (go.GetComponent(t) == null)
                go.AddComponent(t);
        return go;
    }

    /// <summary>A button (or other part) with its label as first child.</summary>
    static GameObject StoreLabel(GameObject go, params Type[] components)
    {
        foreach (Type t in components)
            if (go.GetComponent(t) == null)
                go.AddComponent(t);
        StoreNode(go, "Text", typeof(TextMeshProUGUI)).transform.SetAsFirstSibling();
        return go;
    }
}
