/*
 * ScriptableObject asset describing one store item. It holds the price kind and value, display
 * size, image and icon names, item type, hero packs, unlock and dependency keys, and store and IAP
 * ids.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "StoreItem", menuName = "GameData/StoreItem")]
public class StoreItem : ScriptableObject
{
    public int description_ID;
    public enum priceType { coins, currency, physical }
    public priceType type;

    public float priceValue;
    public enum displayType { full, half }
    public displayType display;
    public string imageName;
    public enum iconDisplay { none, one, two }
    public iconDisplay icons;

    public string icon1;
    public string icon2;
    public enum ItemType { hero, skin, icon, trial, pawprint, coin }
    public ItemType itemType;

    public ExpansionPackObject[] heroItems;
    public int[] heroVariationRef;
    public string keyOnUnlock;
    public string dependencyKey;
    //A unique id used for store
    public string storeID;
    //A unique id for Unity IAPs
    public string unityIAPID;

    public bool gamePass;

    /// <summary>
    /// Sets the item up as a coin-priced, half-size icon entry with no icons shown, and the int
    /// price becomes priceValue. Fields it does not set, such as the ids, heroItems and gamePass,
    /// keep their current values.
    /// </summary>
    public void ProfileInit(int description_ID, int price, string imageName, string keyOnUnlock, string dependencyKey)
    {
        this.description_ID = description_ID;
        type = priceType.coins;
        priceValue = price;
        display = displayType.half;
        this.imageName = imageName;
        icons = iconDisplay.none;
        itemType = ItemType.icon;
        this.keyOnUnlock = keyOnUnlock;
        this.dependencyKey = dependencyKey;
    }
}
