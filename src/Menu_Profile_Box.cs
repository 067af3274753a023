/*
 * Keeps the menu profile box in step with the player save: name, coins, rank, level bar, title,
 * colours and profile picture. OnEnable pulls the save and rank from the shared data library,
 * subscribes to update events and starts a loop that alternates the rank and level displays;
 * OnDisable unsubscribes and ends the loop. Picture changes run as coroutines that load a sprite
 * by key and fade it in over a temporary copy of the old image.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Menu_Profile_Box : MonoBehaviour
{
    public Image mainBG;
    public Image ProfileImage;
    public Image CoinImage;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Rank;
    public TextMeshProUGUI Coin;
    public TextMeshProUGUI Level;
    public TextMeshProUGUI Title;
    public GameObject levelBar;
    [SerializeField]
    PlayerSaveObj playerSave;
    [SerializeField]
    Int_Reference PlayerRank;
    /// <summary>
    /// The coin value last shown, used as the starting point of the next count animation.
    /// </summary>
    int currentCoins;
    /// <summary>
    /// Starts at -1, so the first UpdateTitle differs from any non-negative title and fades the
    /// title in.
    /// </summary>
    int currentTitle = -1;

    /// <summary>
    /// Keeps SwapProgress looping; OnDisable clears it.
    /// </summary>
    bool run;
    Coroutine swapProfile;
    /// <summary>
    /// The icon key last applied; ImageUpdate compares it with the save to skip reloading the same
    /// picture.
    /// </summary>
    public string CurrentImage;
    /// <summary>
    /// The skin side that goes with CurrentImage, because the dark skin loads a different variant.
    /// </summary>
    bool lastSide;
    bool tweenDone;
    /// <summary>
    /// A copy of the old picture kept behind the new one during a swap, then destroyed in
    /// TweenOver.
    /// </summary>
    GameObject swapImg;

    /// <summary>
    /// Starts loading the sprite by name without waiting; UpdateImageAsync assigns it and fades the
    /// image in from black.
    /// </summary>
    public void updateProfileImage(string Img)
    {
        UpdateImageAsync(Resource_Master.Get_Graphic(Img), ProfileImage);
    }
    public void updateProfileImage(Sprite Img)
    {
        ProfileImage.sprite = Img;
    }

    public void updateBackgroundColor(Color color)
    {
        mainBG.color = color;
    }

    public void updateNameText(string name)
    {
        Name.text = (name);
    }

    public void updateRankText()
    {
        // Puts TMP sprite 20 before the rank string as an icon.
        Rank.text = ("<sprite=20> " + GetComponent<System_Rewards>().Get_Rank_String(System_Rewards.GetRank(PlayerRank.
            value),false));
    }

    public void UpdateLevelBar()
    {
        Level.text = ("<sprite=21> " + GetComponent<System_Rewards>().Get_Level_String
            (System_Rewards.Get_Level(playerSave.playerEXP.value)));

        float percentage = System_Rewards.Get_Level_Percentage(playerSave.playerEXP.value);
        // For example, 0.25 of a level gives a percent of 25 and a right offset of 75.
        float percent = 100 * percentage;

        //Inverts the percent value so the bar's right offset shrinks as the level fills.
        levelBar.transform.GetChild(0).GetComponent<RectTransform>().
            SetRight((100 - percent));
    }

    public void updateCoinText(int CoinCount)
    {
        currentCoins = CoinCount;
        // "n0" adds group separators and drops decimals, so 12345 shows as "12,345" under an en-US
        // culture; the result follows the current culture.
        Coin.text = string.Format("{0:n0}", CoinCount);
    }
    int oldCoinValue;
    /// <summary>
    /// Both skins use the same name and coin colours; only the background colour differs.
    /// ImageUpdate runs afterwards because the skin decides which picture variant is loaded.
    /// </summary>
    public void UpdateCol()
    {
        Color col;

        if (playerSave.lightSkin)
        {
            ColorUtility.TryParseHtmlString("#E9C668", out col);
            Name.color = col;
            Coin.color = Color.white;
            ColorUtility.TryParseHtmlString("#230000", out col);
        }
        else
        {
            ColorUtility.TryParseHtmlString("#E9C668", out col);
            Name.color = col;
            Coin.color = Color.white;
            ColorUtility.TryParseHtmlString("#301D36", out col);
        }

        // Keeps the background slightly see-through.
        col.a = 0.95f;
        updateBackgroundColor(col);

        ImageUpdate();
    }

    public void OnEnable()
    {
        // Replaces the inspector values from the data library on each enable, so the library
        // instance must already exist or this throws.
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
        PlayerRank = System_Scriptable_Data_Library.instance.Get_Int("PlayerRank");
   
        UpdateCol();
        updateCoinText(playerSave.GetCoins());

        EventManager.StartListening("updateIcon", ImageUpdate);
        EventManager.StartListening("updateCoins", UpdateCoins);
        EventManager.StartListening("updateSkin", UpdateCol);
        EventManager.StartListening("updateTitle", UpdateTitle);
        ImageUpdate();
        updateRankText();
        UpdateLevelBar();
        UpdateTitle();
        updateNameText(playerSave.playerName.value);
        // run must be true before the loop starts, or it would exit on its first check.
        run = true;
        StartCoroutine(SwapProgress());
    }
    /// <summary>
    /// Waits one frame, then applies the colours and picture again.
    /// </summary>
    private IEnumerator WaitToUpdateAssets()
    {
        
        yield return null;
 
        UpdateCol();
    }

    /// <summary>
    /// Every 5 seconds, swaps between showing the rank and showing the level with its bar, using
    /// 0.5 second fades; the first pass shows the rank. Pending fades are cancelled first so the
    /// toggles do not stack. The loop ends at its next check once run is false.
    /// </summary>
    public IEnumerator SwapProgress()
    {
        bool rankShown = false;
        while (run)
        {
            LeanTween.cancel(Rank.gameObject);
            LeanTween.cancel(Level.gameObject);
            LeanTween.cancel(levelBar.gameObject);

            if (rankShown)
            {
                rankShown = false;
                LeanTween.alphaCanvas(Rank.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
                LeanTween.alphaCanvas(Level.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
                LeanTween.alphaCanvas(levelBar.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
            }
            else
            {
                rankShown = true;
                LeanTween.alphaCanvas(Rank.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
                LeanTween.alphaCanvas(Level.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
                LeanTween.alphaCanvas(levelBar.GetComponent<CanvasGroup>(), 0, 0.5f).setEaseOutExpo();
            }

            yield return new WaitForSeconds(5);
        }
    }

    /// <summary>
    /// Returns early when both the icon key and the skin are unchanged. Any swap in progress is
    /// stopped so only the latest picture lands. SetImage fades in when there is no sprite yet;
    /// otherwise SwapProfile crossfades over the old sprite.
    /// </summary>
    public void ImageUpdate()
    {
        if (CurrentImage.Equals(playerSave.GetSaveIcon()) && lastSide == playerSave.lightSkin)
            return;

        CurrentImage = playerSave.GetSaveIcon();
        lastSide = playerSave.lightSkin;

        if (swapProfile!=null)
        {
            StopCoroutine(swapProfile);
        }

        if (ProfileImage.sprite==null)
        {
            swapProfile = StartCoroutine(SetImage(CurrentImage));
        }
        else
            swapProfile = StartCoroutine(SwapProfile(CurrentImage));
    }

    private IEnumerator SwapProfile(string imgToLoad)
    {
        // The dark skin uses the next-numbered variant, so "a_3_b" loads "a_4_b". The key needs at
        // least three parts with a numeric second part, and any parts after the third are dropped.
        if (playerSave.lightSkin==false)
        {
            string[] keys = imgToLoad.Split('_');
            keys[1] = (int.Parse(keys[1], new CultureInfo("en-US"))+1).ToString();
            imgToLoad = keys[0] + "_" + keys[1] + "_" + keys[2];
        }

        var imgReq = Resource_Master.Get_Graphic(imgToLoad);

        tweenDone = false;

        LeanTween.cancel(ProfileImage.gameObject);

        // Reused if an earlier swap was stopped before TweenOver destroyed it.
        if (swapImg==null)
        {
            swapImg = Instantiate(ProfileImage.gameObject);
        }

        // Hides the real image and shows the copy holding the old sprite as the first sibling, so
        // it draws behind; the new picture then scales down from 1.1 while fading in over it.
        ProfileImage.GetComponent<CanvasGroup>().alpha = 0;

        swapImg.GetComponent<CanvasGroup>().alpha = 1;
        swapImg.GetComponent<RectTransform>().SetParent(ProfileImage.transform.parent,false);
        swapImg.transform.SetAsFirstSibling();
        swapImg.GetComponent<Image>().sprite = ProfileImage.sprite;

        // Checks the load once per frame until the task completes.
        while (!(imgReq.IsCompleted))
            yield return null;

        updateProfileImage(imgReq.Result);
        ProfileImage.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
        LeanTween.scale(ProfileImage.gameObject, Vector3.one, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(ProfileImage.GetComponent<CanvasGroup>(),1,0.5f).setEaseOutExpo().setOnComplete(TweenOver);
    }

    private IEnumerator SetImage(string imgToLoad)
    {
        // Applies the same dark-skin key adjustment as SwapProfile.
        if (playerSave.lightSkin == false)
        {
            string[] keys = imgToLoad.Split('_');
            keys[1] = (int.Parse(keys[1], new CultureInfo("en-US")) + 1).ToString();
            imgToLoad = keys[0] + "_" + keys[1] + "_" + keys[2];
        }
        var imgReq = Resource_Master.Get_Graphic(imgToLoad);

        ProfileImage.GetComponent<CanvasGroup>().alpha = 0;

        LeanTween.cancel(ProfileImage.gameObject);

        while (!(imgReq.IsCompleted))
            yield return null;

        updateProfileImage(imgReq.Result);
        // Uses a short 0.1 second fade, since no old picture sits underneath.
        LeanTween.alphaCanvas(ProfileImage.GetComponent<CanvasGroup>(), 1, 0.1f).setEaseOutExpo().setOnComplete(TweenOver);
    }

    /// <summary>
    /// Called when the fade-in completes, and removes the copy of the old picture.
    /// </summary>
    public void TweenOver()
    {
        tweenDone = true;   
        Destroy(swapImg);
    }

    void UpdateCoins()
    {
        // Counts from the last shown value to the saved value over 0.5 seconds; for example, 100
        // to 250 shows the values in between, truncated to whole numbers by UpdateValue.
        // Cancelling first stops any earlier count that is still running.
        oldCoinValue = currentCoins;
        currentCoins = playerSave.GetCoins();

        LeanTween.cancel(Coin.gameObject);
        LeanTween.value(Coin.gameObject,(val)=> { UpdateValue(val); }, oldCoinValue, currentCoins,0.5f).setEase
            (LeanTweenType.easeOutSine);
    }

    void UpdateValue(float val)
    {
        updateCoinText((int)val);
    }

    public void UpdateTitle()
    {

        // When the title has changed, it fades out over 0.25 seconds and fetches the new text at
        // 0.26 seconds, just after the fade, with the flag set to true; otherwise it refreshes the
        // text at once with the flag set to false.
        if (currentTitle!=playerSave.playerTitle.value)
        {
            LeanTween.cancel(Title.gameObject);
            LeanTween.alphaCanvas(Title.GetComponent<CanvasGroup>(),0,0.25f).setEaseOutExpo();
            LeanTween.delayedCall(Title.gameObject, 0.26f, delegate() {
                    this.GetComponent<Text_Resrouces>().Get_String("TitleText",
             playerSave.playerTitle.value.ToString(), Title, true);
            });
            currentTitle = playerSave.playerTitle.value;
        }
        else
        {
            this.GetComponent<Text_Resrouces>().Get_String("TitleText", 
                playerSave.playerTitle.value.ToString(), Title,false);
            currentTitle = playerSave.playerTitle.value;
        }
    }

    void OnDisable()
    {
        EventManager.StopListening("updateIcon", ImageUpdate);
        EventManager.StopListening("updateCoins", UpdateCoins);
        EventManager.StopListening("updateSkin", UpdateCol);
        EventManager.StopListening("updateTitle", UpdateTitle);
        // Stops SwapProgress at its next loop check.
        run = false;
    }

    /// <summary>
    /// Blackens an empty image until the sprite arrives, then lerps its colour from black to white
    /// over 0.1 seconds. An image that already has a sprite skips the blackening but still lerps
    /// from black.
    /// </summary>
    async void UpdateImageAsync(Task<Sprite> task,Image img)
    {
        if (img.sprite == null)
        {
            img.color = Color.black;
        }

        img.sprite = await task;

        LeanTween.value(img.gameObject, 0, 1, 0.1f).setOnUpdate((float val) =>
        {
           img.color = Color.Lerp(Color.black, Color.white, val);
        }).setEaseOutExpo();
    }
}
