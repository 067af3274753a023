/*
 * Drives a lobby screen from PHP endpoints under webAddress. Each request posts a form, waits for
 * the reply, and on success either writes a username into a text element or turns a numeric icon
 * reply into a sprite from Resources/PlayerPortraits. reDrawRoomUIElements rebuilds one profile
 * card per id in MVP_TestConection.mainClientInterface.playersInRoom, and it shows startButton
 * only to the host once more than one player is present. The local player's name and icon are
 * looked up by mainClientInterface.myID. PlayerInfo holds per-player values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[System.Serializable]
public class PlayerInfo 
{
    public string id;
    public string name;
    public string Icon;
    public string title;
    public int Rank;
    public int EXP;
    public int cardCount;
    public bool player;
    public bool _Dark_DO_NOT_USE;
    public int cardsPlayed;
    public bool disconected;

    public int cardsToDraw;
    public int playerEnergyUsed;
    public int trailsPassed;
    public int ZermesStage;
    public int ZermesStartCount;
    public int cardsToDiscard;
    public int EnergyLevel = 1;
    public bool InitialSideGod = true;
    public int cardMax = 1;
    public int trialPower = 1;
    public int heroPower = 1;

    [Header("Bot Info")]
    public bool bot;
    public int botCardOffset;

    public PlayerInfo(string Id, string name)
    {
        id = Id;
        this.name = name;
    }

    /// <summary>
    /// Copies only some fields. The rest, such as title, cardsToDraw or trialPower, keep their
    /// declared defaults (trialPower and heroPower 1, InitialSideGod true) instead of the source's
    /// values.
    /// </summary>
    public PlayerInfo(PlayerInfo p)
    {
        id = p.id;
        name = p.name;
        Icon = p.Icon;
        Rank = p.Rank;
        EXP = p.EXP;
        cardCount = p.cardCount;
        EnergyLevel = p.EnergyLevel;
        player = p.player;
        _Dark_DO_NOT_USE = p._Dark_DO_NOT_USE;
        cardsPlayed = p.cardsPlayed;
        cardMax = p.cardMax;
    }

    /// <summary>
    /// Reads a '|'-separated record and ignores field 0, so "7|x|3|12|450|0" gives name "x", Icon
    /// "3", Rank 12, EXP 450 and _Dark_DO_NOT_USE true. A non-numeric Rank or EXP leaves 0, and any
    /// field 5 other than "0" gives false. Fewer than six fields throws IndexOutOfRangeException,
    /// and id is never set.
    /// </summary>
    public PlayerInfo(string infoString)
    {
        string[] split = infoString.Split('|');
        name = split[1];
        Icon = split[2];
        int.TryParse(split[3], out Rank);
        int.TryParse(split[4], out EXP);
        _Dark_DO_NOT_USE = split[5] == "0" ? true : false;
    }
}

public class MVP_WebUI : MonoBehaviour
{
    public List<PlayerInfo> playerInfo = new List<PlayerInfo>();

    public GameObject playerProfileDisplayBox;
    public GameObject playerProfilePrefab;
    public GameObject startButton;
    public DynamicScroll scroll;
    public MVP_TestConection web;
    public Image myPlayerIcon;
    public TextMeshProUGUI userText;
    public string webAddress = "https://203.0.113.10:8080/";
    private void Start()
    {
        // Picks the Image named "YourName" from those FindObjectsOfType returns, which leaves out
        // inactive objects. If several match, the last one found wins; if none does, myPlayerIcon
        // keeps its Inspector value.
        Image[] ImageObjects = FindObjectsOfType<Image>();

        foreach (Image im in ImageObjects)
        {
            if(im.name == "YourName")
            {
                myPlayerIcon = im;
            }
        }
    }

    private void Update() { }

    public void loadGameScene(int i)
    {
        SceneManager.LoadScene(i);
    }

    public void loadIcon(int i)
    {
        // Resources.Load returns null when no sprite exists at that path, which leaves the Image
        // with no sprite.
        Sprite newImage = Resources.Load<Sprite>("PlayerPortraits/" + (i));
        myPlayerIcon.sprite = newImage;
    }

    public void reDrawRoomUIElements()
    {
        List<int> players = MVP_TestConection.mainClientInterface.playersInRoom;

        Debug.Log("Starting Redraw of Room UI");
        // Destroy takes effect at the end of the frame, so the old cards still exist while the new
        // ones are added below.
        foreach (Transform child in playerProfileDisplayBox.transform)
        {
            Destroy(child.gameObject);
        }
        Debug.Log("Player Count is: " + players.Count);
        for (int x = 0; x < players.Count; x++)
        {
            GameObject sP = Instantiate(playerProfilePrefab, playerProfileDisplayBox.transform);
            RectTransform rt = sP.GetComponent<RectTransform>();
            // Lays the cards out in a row. With a card 150 wide, index 0 sits at x 185 and index 1
            // at 185 + 180 = 365, all at y -168.
            rt.localPosition = new Vector3(185 + ((rt.rect.width + 30) * x), -168, 0);
            sP.GetComponentInChildren<TextMeshProUGUI>().text = "";
            
            StartCoroutine(getUserName(players[x].ToString(), sP.GetComponentInChildren<TextMeshProUGUI>()));
            // Uses the second Image found in the card's hierarchy, counting the card's own Image,
            // as the portrait slot.
            StartCoroutine(getUserProfile(players[x], sP.GetComponentsInChildren<Image>()[1]));
        }

        if (players.Count > 1)
        {
            Debug.Log("Enough Players have joined to start");
            if (MVP_TestConection.isHost)
            {
                startButton.SetActive(true);
            }
            else
            {
                startButton.SetActive(false);
            }
        }
        else
        {
            startButton.SetActive(false);
        }
    }

    private IEnumerator getUserName(string Id, TextMeshProUGUI text)
    {
        WWWForm form = new WWWForm();
        form.AddField("id", Id.ToString());
        WWW www = new WWW(webAddress + "getUsername.php", form);
        yield return www;
        while (!www.isDone && string.IsNullOrEmpty(www.error)) { yield return null; }

        if (string.IsNullOrEmpty(www.error))
        {
            // Each successful reply appends an entry, and nothing here clears the list, so every
            // redraw adds another PlayerInfo for the same id.
            PlayerInfo i = new PlayerInfo(Id, www.text);
            playerInfo.Add(i);
            text.text = www.text;
        }
        else
        {
            Debug.LogWarning(www.error);
        }
    }

    private IEnumerator getMyUserNameSetString(TextMeshProUGUI text)
    {
        
        WWWForm form = new WWWForm();
        form.AddField("id", MVP_TestConection.mainClientInterface.myID);
        WWW www = new WWW(webAddress + "getUsername.php", form);
        yield return www;
        while (!www.isDone && string.IsNullOrEmpty(www.error)) { yield return null; }

        if (string.IsNullOrEmpty(www.error))
        {
            text.text = www.text;
        }
        else
        {
            Debug.LogWarning(www.error);
        }
    }
    

    public void setUpPlayerInfo()
    {
        // The name goes to userText and the icon to myPlayerIcon, both looked up by myID. The two
        // requests run independently and may finish in either order.
        getMyUsernameSetText(userText);
        StartCoroutine(getUserProfile(MVP_TestConection.mainClientInterface.myID));
    }

    public void getMyUsernameSetText(TextMeshProUGUI text)
    {
        StartCoroutine(getMyUserNameSetString(text));
    }

    public void loadIcon()
    {
        Debug.Log("loading my Id: " + MVP_TestConection.mainClientInterface.myID);
        StartCoroutine(getUserProfile(MVP_TestConection.mainClientInterface.myID));
    }

    public void loadIcon(int i, Image image)
    {
        Sprite newImage = Resources.Load<Sprite>("PlayerPortraits/" + (i));
        image.sprite = newImage;
    }

    private IEnumerator getUserProfile(int i, Image image)
    {
        WWWForm form = new WWWForm();
        form.AddField("id", i);
        WWW www = new WWW(webAddress + "getUserIcon.php", form);
        yield return www;
        while (!www.isDone && string.IsNullOrEmpty(www.error)) { yield return null; }

        if (string.IsNullOrEmpty(www.error))
        {
            // The reply must be an integer in en-US form, such as "4", which loads
            // PlayerPortraits/4. Anything else makes Parse throw, and no icon is set.
            loadIcon(int.Parse(www.text, new CultureInfo("en-US")), image);
        }
        else
        {
            Debug.LogWarning(www.error);
        }
    }

    private IEnumerator getUserProfile(int i)
    {
        WWWForm form = new WWWForm();
        form.AddField("id", i);
        WWW www = new WWW(webAddress + "getUserIcon.php", form);
        yield return www;
        while (!www.isDone && string.IsNullOrEmpty(www.error)) { yield return null; }

        if (string.IsNullOrEmpty(www.error))
        {
            loadIcon(int.Parse(www.text, new CultureInfo("en-US")));
        }
        else
        {
            Debug.LogWarning(www.error);
        }
    }

    public void setIcon(int i)
    {
        Debug.Log("my id is: " + MVP_TestConection.mainClientInterface.myID);
        StartCoroutine(setUserProfile(MVP_TestConection.mainClientInterface.myID, i));
    }

    private IEnumerator setUserProfile(int id, int profile)
    {
        // Shows the chosen icon before the request is sent, so the local display changes even when
        // saving fails.
        loadIcon(profile);
        WWWForm form = new WWWForm();
        form.AddField("id", id);
        form.AddField("icon", profile);
        WWW www = new WWW(webAddress + "setUserIcon.php", form);
        yield return www;
        while (!www.isDone && string.IsNullOrEmpty(www.error)) { yield return null; }

        if (string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.text);
        }
        else
        {
            Debug.LogWarning(www.error);
        }
    }
}
