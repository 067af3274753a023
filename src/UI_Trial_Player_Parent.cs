/*
 * Lays out trial player icons in eight slots, which are children 0 to 7 of this object. The god
 * side fills upward from slot 0 and the other side fills downward from slot 7, and players can be
 * animated moving between sides. Show_Players must run first: it clones the icon template, places
 * each clone over its slot, and fills the four lookups that every other method reads. The clone
 * for the i-th player is child i of PlayerParent, so the order of playerID_List doubles as the
 * child index. Swap_Player tweens icons to close the gap on one side and append the player to the
 * other, then rewrites the slot maps.
 */
using System.Collections.Generic;
using UnityEngine;
using Proyecto26;
using UnityEngine.UI;
using System;
using System.Globalization;

public class UI_Trial_Player_Parent : MonoBehaviour
{
    /// <summary>
    /// Holds the spawned icons. It is expected to start empty, so that the icon created for the
    /// i-th player is its child i.
    /// </summary>
    [SerializeField] private GameObject PlayerParent;
    /// <summary>
    /// Maps player ID to slot index (0 to 7). The slot is a child of this object whose anchored
    /// position the icon takes.
    /// </summary>
    private Dictionary<int, int> players;
    /// <summary>
    /// Maps slot index to player ID, the reverse of players. Swap_Player reads both maps to find
    /// who sits next to a given slot.
    /// </summary>
    private Dictionary<int, int> locators;
    /// <summary>
    /// Player IDs in spawn order. A player's position in this list is the child index of its icon
    /// under PlayerParent, and that index does not change when the icon moves to another slot.
    /// </summary>
    private List<int> playerID_List;
    /// <summary>
    /// True for players on the god side, false for players on the other side.
    /// </summary>
    private Dictionary<int, bool> playerSIdes;

    /// <summary>
    /// Highest slot taken on the god side, or -1 when the side is empty. God slots grow upward from
    /// 0.
    /// </summary>
    private int godIndex;
    /// <summary>
    /// Lowest slot taken on the other side, or 8 when the side is empty. Those slots grow downward
    /// from 7.
    /// </summary>
    private int devilIndex;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Returns the player's current slot. It throws KeyNotFoundException for an ID that
    /// Show_Players never added.
    /// </summary>
    public int get_Player_Position(int playerID)
    {
        return players[playerID];
    }
    /// <summary>
    /// Spawns one icon per ID with a fixed placeholder name and profile, all on the god side, so
    /// the first ID goes to slot 0, the second to slot 1, and so on. Each call resets the lookups.
    /// A repeated ID makes Dictionary.Add throw.
    /// </summary>
    public void Show_Players(int[] playerIDs)
    {
        players = new Dictionary<int, int>();
        locators = new Dictionary<int, int>();
        playerID_List = new List<int>();
        playerSIdes = new Dictionary<int, bool>();
        godIndex = -1;
        devilIndex = 8;


        for (int i = 0; i < playerIDs.Length; i++)
        {
            bool side = true;
            if (side){
                godIndex++;
                // Child 8 of this object is the icon template. The clone is placed over the
                // anchored position of the chosen slot.
                GameObject tempPCan = Instantiate(gameObject.transform.GetChild(8).gameObject); //Player Icon
                // Passing false keeps the clone's local values instead of its world position, so
                // the anchoredPosition set next is applied as a local value under PlayerParent.
                tempPCan.transform.SetParent(PlayerParent.transform, false);
                tempPCan.GetComponent<RectTransform>().anchoredPosition = gameObject.transform.GetChild(godIndex).GetComponent<RectTransform>().anchoredPosition;
                tempPCan.SetActive(true);
                // GetChild(i) is the clone just added, provided PlayerParent started empty.
                PlayerParent.transform.GetChild(i).GetComponent<UI_Trial_PlayerIcon>().canDisplayHand = true;
                PlayerParent.transform.GetChild(i).GetComponent<UI_Trial_PlayerIcon>().Init(playerIDs[i], "Compymono", "Profile_9_1", side, 10,10,false);
                PlayerParent.transform.GetChild(i).GetComponent<UI_Trial_PlayerIcon>().Show_Player();
                // All four lookups are filled together, so players and locators stay inverses of
                // each other.
                players.Add(playerIDs[i], godIndex);
                locators.Add(godIndex, playerIDs[i]);
                playerID_List.Add(playerIDs[i]);
                playerSIdes.Add(playerIDs[i], side);
            }
            else
            {
                devilIndex--;
                GameObject tempPCan = Instantiate(gameObject.transform.GetChild(8).gameObject); //Player Icon
                tempPCan.transform.SetParent(PlayerParent.transform, false);
                tempPCan.GetComponent<RectTransform>().anchoredPosition = gameObject.transform.GetChild(devilIndex).GetComponent<RectTransform>().anchoredPosition;
                tempPCan.SetActive(true);
                PlayerParent.transform.GetChild(i).GetComponent<UI_Trial_PlayerIcon>().canDisplayHand = true;
                PlayerParent.transform.GetChild(i).GetComponent<UI_Trial_PlayerIcon>().Init(playerIDs[i], "Compymono", "Profile_9_2", side, 10, 10, false);
                PlayerParent.transform.GetChild(i).GetComponent<UI_Trial_PlayerIcon>().Show_Player();
                players.Add(playerIDs[i], devilIndex);
                locators.Add(devilIndex, playerIDs[i]);
                playerID_List.Add(playerIDs[i]);
                playerSIdes.Add(playerIDs[i], side);
            }
        }

    }

    /// <summary>
    /// Uses the same layout as the int overload but with real player data. A player whose
    /// _Dark_DO_NOT_USE flag is false joins the god side from slot 0 upward, and the rest fill from
    /// slot 7 downward. For example, sides [god, other, god] get slots 0, 7 and 1, leaving godIndex
    /// at 1 and devilIndex at 7.
    /// </summary>
    public void Show_Players(PlayerInfo[] playerIDs)
    {
        players = new Dictionary<int, int>();
        locators = new Dictionary<int, int>();
        playerID_List = new List<int>();
        playerSIdes = new Dictionary<int, bool>();
        godIndex = -1;
        devilIndex = 8;


        for (int i = 0; i < playerIDs.Length; i++)
        {
            bool side = !playerIDs[i]._Dark_DO_NOT_USE;
            // The ID string is parsed with en-US rules. A non-integer string makes int.Parse throw
            // before any icon for this entry is made.
            int playerID = int.Parse(playerIDs[i].id, new CultureInfo("en-US"));

            if (side)
            {
                godIndex++;
                GameObject tempPCan = Instantiate(gameObject.transform.GetChild(8).gameObject); //Player Icon
                tempPCan.transform.SetParent(PlayerParent.transform, false);
                tempPCan.GetComponent<RectTransform>().anchoredPosition = gameObject.transform.GetChild(godIndex).GetComponent<RectTransform>().anchoredPosition;
                tempPCan.SetActive(true);
                PlayerParent.transform.GetChild(i).GetComponent<UI_Trial_PlayerIcon>().canDisplayHand = true;
                PlayerParent.transform.GetChild(i).GetComponent<UI_Trial_PlayerIcon>().Init(int.Parse(playerIDs[i].id, new CultureInfo("en-US")), playerIDs[i].name, playerIDs[i].Icon, side, playerIDs[i].EnergyLevel, playerIDs[i].cardCount, playerIDs[i].player);
                PlayerParent.transform.GetChild(i).GetComponent<UI_Trial_PlayerIcon>().Show_Player();
                // A disconnected player still gets a slot and an icon; only the disconnect marker
                // is added on top.
                if (playerIDs[i].disconected)
                {
                    PlayerParent.transform.GetChild(i).GetComponent<UI_Trial_PlayerIcon>().ShowDisconnect();
                }
                players.Add(playerID, godIndex);
                locators.Add(godIndex, playerID);
                playerID_List.Add(playerID);
                playerSIdes.Add(playerID, side);
            }
            else
            {
                // The index is decremented before use, so the first player on this side takes slot
                // 7.
                devilIndex--;
                GameObject tempPCan = Instantiate(gameObject.transform.GetChild(8).gameObject); //Player Icon
                tempPCan.transform.SetParent(PlayerParent.transform, false);
                tempPCan.GetComponent<RectTransform>().anchoredPosition = gameObject.transform.GetChild(devilIndex).GetComponent<RectTransform>().anchoredPosition;
                tempPCan.SetActive(true);
                PlayerParent.transform.GetChild(i).GetComponent<UI_Trial_PlayerIcon>().canDisplayHand = true;
                PlayerParent.transform.GetChild(i).GetComponent<UI_Trial_PlayerIcon>().Init(int.Parse(playerIDs[i].id, new CultureInfo("en-US")), playerIDs[i].name, playerIDs[i].Icon, side, playerIDs[i].EnergyLevel, playerIDs[i].cardCount, playerIDs[i].player);
                // Players on this side switch to the alternate profile before the icon is shown.
                PlayerParent.transform.GetChild(i).GetComponent<UI_Trial_PlayerIcon>().Change_Profile(false);

                PlayerParent.transform.GetChild(i).GetComponent<UI_Trial_PlayerIcon>().Show_Player();
                if (playerIDs[i].disconected)
                {
                    PlayerParent.transform.GetChild(i).GetComponent<UI_Trial_PlayerIcon>().ShowDisconnect();
                }
                players.Add(playerID, devilIndex);
                locators.Add(devilIndex, playerID);
                playerID_List.Add(playerID);
                playerSIdes.Add(playerID, side);
            }
        }

    }
    /// <summary>
    /// Finds the icon by the player's spawn position in playerID_List, not by slot, because icons
    /// keep their child index when they move. It logs an error and returns null for an unknown ID
    /// or for a child that has no UI_Trial_PlayerIcon.
    /// </summary>
    public UI_Trial_PlayerIcon getPlayer(int playerID)
    {
        int index = -1;
        for (int i = 0; i < playerID_List.Count; i ++)
        {
            if (playerID_List[i] == playerID)
            {
                index = i;
                break;
            }
        }

        if (index < 0)
        {
            Debug.LogError("Failed to get playerIcon: PlayerID not found in ID list give " + playerID);
            return null;
        }

        UI_Trial_PlayerIcon player = PlayerParent.transform.GetChild(index).GetComponent<UI_Trial_PlayerIcon>();
            if (player == null)
        {
            Debug.LogError("Failed to get playerIcon");
            return null;
        }

        return player;
    }

    /// <summary>
    /// Moves a player to the other side using 0.5 s tweens. The ID must already be in playerSIdes,
    /// or the lookup throws. Asking for the side the player already holds only logs a warning. Slot
    /// changes are collected in updatedIDs and updatesIndex and written to the maps after the loop,
    /// so the loop keeps reading the pre-swap layout.
    /// </summary>
    public void Swap_Player(int playerID, bool isGod)
    {
        if (playerSIdes[playerID] == isGod)
        {
            Debug.LogWarning("Trying to change a player to the same side they already are.");
            return;
        }
        // Child index of this player's icon under PlayerParent.
        int index = playerID_List.IndexOf(playerID);
        
        List<int> updatedIDs = new List<int>();
        List<int> updatesIndex = new List<int>();

        if (isGod)                                          //midning change what side your moving to
        {
            PlayerParent.transform.GetChild(index).GetComponent<UI_Trial_PlayerIcon>().Change_Side(isGod);
            int playerIndex = players[playerID];
            // Example: other-side slots 7, 6 and 5 are taken (devilIndex 5), godIndex is 1, and
            // the player in slot 6 swaps. At i = 6 the else branch moves that player to god slot
            // 2. At i = 5 the player in slot 5 tweens to slot 6. Afterwards devilIndex becomes 6,
            // so the side is 7, 6 again.
            for (int i = playerIndex; i >= devilIndex; i--)
            {
                
                // This is true on every pass except the first, which is the swapping player's own
                // slot.
                if ((i < playerIndex && i >= 0) || (i < playerIndex && i < PlayerParent.transform.childCount))
                {

                    // The neighbour one slot up still has its pre-swap slot in players. That slot
                    // is where the player at slot i moves, which closes the gap by one.
                    int updatedID = locators[i + 1];

                    int updatedIndex = players[updatedID];
                    int tempID = locators[i];
                    
                    int updatedChildIndex = playerID_List.IndexOf(tempID);
                    LeanTween.cancel(PlayerParent.transform.GetChild(updatedChildIndex).gameObject);
                    Debug.LogWarning("Current player index (devil): " + updatedChildIndex);
                    LeanTween.move(PlayerParent.transform.GetChild(updatedChildIndex).GetComponent<RectTransform>(), gameObject.transform.GetChild(updatedIndex).GetComponent<RectTransform>().anchoredPosition, 0.5f).setEaseOutExpo();
                    updatedIDs.Add(tempID);
                    updatesIndex.Add(updatedIndex);
                }
                else
                {
                    // This only runs while god slot 7 is not taken. godIndex is raised first, so
                    // the player lands on the next free god slot.
                    if (godIndex < 7)
                    {
                        godIndex++;
                        LeanTween.cancel(PlayerParent.transform.GetChild(index).gameObject);
                        LeanTween.move(PlayerParent.transform.GetChild(index).GetComponent<RectTransform>(), gameObject.transform.GetChild(godIndex).GetComponent<RectTransform>().anchoredPosition, 0.5f).setEaseOutExpo();
                    }
                }
            }
            // The other side lost one player, so its lowest taken slot moves up by one.
            devilIndex++;
            updatedIDs.Add(playerID);
            updatesIndex.Add(godIndex);
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_Ability3_Popup", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        else
        {
            
            PlayerParent.transform.GetChild(index).GetComponent<UI_Trial_PlayerIcon>().Change_Side(isGod);
            int playerIndex = players[playerID];
            // Leaving the god side: the loop walks from the player's slot up to godIndex, and each
            // later god player moves down one slot.
            for (int i = playerIndex; i <= godIndex; i++)
            {
                // This skips the first pass, which is the swapping player's own slot.
                if ((i > playerIndex && i >= 0) || (i > playerIndex && i < PlayerParent.transform.childCount))
                {

                    // The player at slot i takes the pre-swap slot of the player below it. Each of
                    // the godIndex - playerIndex players above the swapper therefore moves down by
                    // one.
                    int updatedID = locators[i - 1];
                    int updatedIndex = players[updatedID];

                    int tempID = locators[i];
                    int updatedChildIndex = playerID_List.IndexOf(tempID);
                    Debug.LogWarning("Current player index (god): " + updatedChildIndex);
                    LeanTween.cancel(PlayerParent.transform.GetChild(updatedChildIndex).gameObject);
                    LeanTween.move(PlayerParent.transform.GetChild(updatedChildIndex).GetComponent<RectTransform>(), gameObject.transform.GetChild(updatedIndex).GetComponent<RectTransform>().anchoredPosition, 0.5f).setEaseOutExpo();
                    updatedIDs.Add(tempID);
                    updatesIndex.Add(updatedIndex);
                }
                else
                {
                    // Places the player on the next free slot below devilIndex, as long as slot 0
                    // is not already taken.
                    if (devilIndex > 0)
                    {
                        devilIndex--;
                        LeanTween.cancel(PlayerParent.transform.GetChild(index).gameObject);
                        LeanTween.move(PlayerParent.transform.GetChild(index).GetComponent<RectTransform>(), gameObject.transform.GetChild(devilIndex).GetComponent<RectTransform>().anchoredPosition, 0.5f).setEaseOutExpo();
                    }
                }
            }
            // The god side lost one player, so its highest taken slot drops by one.
            godIndex--;
            updatedIDs.Add(playerID);
            updatesIndex.Add(devilIndex);
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_Ability2_Popup", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        // Each entry is removed and then added again, because Add alone would throw for keys that
        // already exist.
        for (int i = 0; i<updatedIDs.Count; i++)
        {
            players.Remove(updatedIDs[i]);
            players.Add(updatedIDs[i], updatesIndex[i]);

            locators.Remove(updatesIndex[i]);
            locators.Add(updatesIndex[i], updatedIDs[i]);
        }

        playerSIdes[playerID] = isGod;

    }
    /// <summary>
    /// Hides every spawned icon without destroying it. It does nothing if Show_Players has not run
    /// yet.
    /// </summary>
    public void Hide_Players()
    {
        if (playerID_List != null)
        {
            for (int i = 0; i < playerID_List.Count; i++)
            {
                PlayerParent.transform.GetChild(i).GetComponent<UI_Trial_PlayerIcon>().Hide_Player();
            }
        }
    }

    /// <summary>
    /// Flips a player's side flag and icon appearance without moving the icon, so slots, godIndex
    /// and devilIndex keep the old layout.
    /// </summary>
    public void Change_Player_Stationary(int playerID, bool isGod)
    {
        if (playerSIdes[playerID] == isGod)
        {
            Debug.LogWarning("Trying to change a player to the same side they already are.");
            return;
        }
        int index = playerID_List.IndexOf(playerID);
        PlayerParent.transform.GetChild(index).GetComponent<UI_Trial_PlayerIcon>().Change_Side(isGod);
        playerSIdes[playerID] = isGod;
    }

    /// <summary>
    /// Sends an energy trail from a player's icon to target. Child 11 of this object is the trail
    /// template, and child 2 of the player icon is the trail's start point. The clone is destroyed
    /// after 4 s.
    /// </summary>
    public void Player_Use_Energy(int playerID, Transform target, bool give)
    {
        GameObject trail = Instantiate(gameObject.transform.GetChild(11).gameObject); //Energy Trail
        trail.transform.SetParent(this.transform, false);
        trail.SetActive(true);

        GameObject temp = getPlayer(playerID).transform.GetChild(2).gameObject;
        trail.GetComponent<UiFx_TrailTravel>().startTr = temp.transform;
        trail.GetComponent<UiFx_TrailTravel>().endTr = target.transform;

        trail.GetComponent<UiFx_TrailTravel>().PlayTrail();
        LeanTween.delayedCall(4f, () =>
        {
            Destroy(trail);
        });
    }

}
