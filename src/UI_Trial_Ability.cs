/*
 * Shows a centred pop-up for a spell or hero ability with the summoning player's name, a video, a
 * sound and in and out animations, then closes it by itself. Display_Ability resets and fills the
 * pop-up by ability type and sets CanClose after 3 s; Update then calls Hide_Ability, which fades
 * out, fires eventDone and clears AbilityActive 0.5 s later. While AbilityActive is set, a new
 * Display_Ability call retries every 0.5 s instead of overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class UI_Trial_Ability : MonoBehaviour // Manages spell/hero powers prompt pop-up animation
{
    #region Public Bindings
    [SerializeField] private GameObject SpellParent;
    [SerializeField] private GameObject HeroParent;

    [SerializeField] private TextMeshProUGUI PlayerName;

    [SerializeField] private TextMeshProUGUI heroName;
    [SerializeField] private TextMeshProUGUI heroName2;
    [SerializeField] private TextMeshProUGUI heroDescription;
    [SerializeField] private CanvasGroup heroGradient;
    [SerializeField] private GameObject heroImageParent;
    public UnityEngine.Events.UnityEvent eventDone;
    #endregion

    /// <summary>
    /// Refreshed on each display and compared with summonPlayerID to mark the player's own pop-ups.
    /// </summary>
    [SerializeField] private Int_Reference DataBaseId;

    /// <summary>
    /// True from the start of a display until 0.5 s after the fade-out begins.
    /// </summary>
    private bool AbilityActive = false;
    private bool CanClose = false;
    public enum AbilityType { spell_god, hero_god, hero_devil, spell_devil };
    /// <summary>
    /// The running description animation, stopped before a new one starts.
    /// </summary>
    private Coroutine textFadeIn;
    public String_Reference modeString;

    /// <summary>
    /// Polling CanClose each frame makes every pop-up close about 3 s after it opens.
    /// </summary>
    private void Update()
    {
        if (CanClose)
        {
            Hide_Ability();
            CanClose = false;
        }
    }

    /**
     * <summary> 
     * Shows a pop-up on the center of the screen with information regarding current activated skill, with respect to team and character
     * </summary>
     */

    public void Display_Ability(AbilityType type, MainMenuHeroScoll.Heroes hero, string descriptionID, string userName, string summonPlayerID)
    {
        DataBaseId = System_Scriptable_Data_Library.instance.Get_Int("DataBaseId");

        CanClose = false;
        // waitingToClose is cleared here, not in Hide_Ability, so each display permits one close.
        waitingToClose = false;

        if (AbilityActive)
        {
            Debug.LogWarning("UI_Trial_Ability.cs / DisplayAbility() called while notice is currently active, please clear the previous notice first.");
            // The retry is scheduled on this object, not child 0, so the cancel below does not
            // drop it.
            LeanTween.delayedCall(gameObject, 0.5f, () => Display_Ability(type, hero, descriptionID, userName, summonPlayerID));
            return;
        }

        AbilityActive = true;

        // Cancelling child 0 removes any close timer or pending Hide_Ability poll from an earlier
        // display; other tweens restart from reset values.
        LeanTween.cancel(gameObject.transform.GetChild(0).gameObject);
        LeanTween.cancel(heroGradient.gameObject);
        LeanTween.cancel(heroImageParent);
        heroGradient.alpha = 0; 

        gameObject.transform.GetComponent<CanvasGroup>().alpha = 0;
        gameObject.transform.GetChild(1).GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1);
        heroImageParent.GetComponent<RectTransform>().localScale = new Vector3(1.1f,1.1f,1f);
        heroDescription.text = "";

        // Fades in over 0.5 s while the panel, image and gradient settle over 1, 2 and 3 s.
        LeanTween.alphaCanvas(gameObject.transform.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
        LeanTween.scale(gameObject.transform.GetChild(1).GetComponent<RectTransform>(), Vector3.one, 1f).setEaseOutExpo();
        LeanTween.scale(heroImageParent.GetComponent<RectTransform>(), Vector3.one, 2f).setEaseOutExpo();
        LeanTween.alphaCanvas(heroGradient, 1f, 3f).setEaseOutQuad();

        GetComponent<VideoPlayer>().Play();

        Color color = Color.black;
        ExpansionPackObject pack = Resource_Master.Get_Hero_Data(hero);

        if (type == AbilityType.spell_god || type == AbilityType.spell_devil)
        {
            SpellParent.SetActive(true);
            HeroParent.SetActive(false);

            if (type == AbilityType.spell_god)
            {
                ColorUtility.TryParseHtmlString("#230000", out color);
            }
            else
            {
                ColorUtility.TryParseHtmlString("#301D36", out color);
            }

            Resource_Master.EnergyElement pathway = Resource_Master.EnergyElement.blue;
            // The first character picks the element, '1' to '4', with any other leaving blue; the
            // second is the spell number, so "23" gives red spell 3.
            switch (descriptionID[0])
            {
                case '1':
                    pathway = Resource_Master.EnergyElement.blue;
                    break;

                case '2':
                    pathway = Resource_Master.EnergyElement.red;
                    break;

                case '3':
                    pathway = Resource_Master.EnergyElement.yellow;
                    break;

                case '4':
                    pathway = Resource_Master.EnergyElement.green;
                    break;
            }
            UpdateImageAsync( Resource_Master.Get_Spell_File( pathway, (int)Char.GetNumericValue(descriptionID[1]) ), SpellParent.transform.GetChild(0).GetChild(0).GetComponent<Image>() );

            int spellNum = (int)Char.GetNumericValue(descriptionID[1]);

            gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "SPELL_TITLE_" + spellNum.ToString(), SpellParent.transform.GetChild(3).GetComponent<TextMeshProUGUI>());
            gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", "SPELL_TEXT_" + spellNum.ToString(), SpellParent.transform.GetChild(4).GetComponent<TextMeshProUGUI>());
            gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "POPUP_SPELL", SpellParent.transform.GetChild(2).GetComponent<TextMeshProUGUI>());

            // Resets hero text colours although that panel is hidden for spells.
            HeroParent.transform.GetChild(3).GetComponent<TextMeshProUGUI>().color = Color.white;
            HeroParent.transform.GetChild(4).GetComponent<TextMeshProUGUI>().color = Color.white;
            HeroParent.transform.GetChild(5).GetComponent<TextMeshProUGUI>().color = Color.white;

            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_Ability3_Popup", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

        }

        // God and devil heroes differ only in background colour, which of children 2 and 3 shows,
        // the description key and the sound.
        switch (type)
        {
            case AbilityType.hero_god:

                SpellParent.SetActive(false);
                HeroParent.SetActive(true);
                ColorUtility.TryParseHtmlString("#230000", out color);

                Color highlight;
                ColorUtility.TryParseHtmlString("#E9C668", out highlight);

                HeroParent.transform.GetChild(2).gameObject.SetActive(false);
                HeroParent.transform.GetChild(3).gameObject.SetActive(true);

                // The description's table is named by the HeroModeText string.
                modeString = System_Scriptable_Data_Library.instance.Get_String("HeroModeText");

                gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", pack.heroNameKey, heroName );
                gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", pack.heroNameKey, heroName2 );
                gameObject.GetComponent<Text_Resrouces>().Get_String( modeString.value, pack.heroGodDescriptionKey, heroDescription );

                // The whole descriptionID is parsed as an integer with en-US rules to pick the
                // hero image.
                UpdateImageAsync( Resource_Master.Get_Hero_File( hero, int.Parse(descriptionID, new CultureInfo("en-US") ) ), HeroParent.transform.GetChild(1).GetChild(0).GetComponent<Image>() );

                AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_Ability1_Popup", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

                break;

            case AbilityType.hero_devil:
                SpellParent.SetActive(false);
                HeroParent.SetActive(true);
                ColorUtility.TryParseHtmlString("#301D36", out color);

                Color highlight2;
                ColorUtility.TryParseHtmlString("#E9C668", out highlight2);

                HeroParent.transform.GetChild(2).gameObject.SetActive(true);
                HeroParent.transform.GetChild(3).gameObject.SetActive(false);

                modeString = System_Scriptable_Data_Library.instance.Get_String("HeroModeText");

                gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", pack.heroNameKey, heroName);
                gameObject.GetComponent<Text_Resrouces>().Get_String("HeroTextStrings", pack.heroNameKey, heroName2);
                gameObject.GetComponent<Text_Resrouces>().Get_String( modeString.value, pack.heroDevilDescriptionKey, heroDescription);

                UpdateImageAsync(Resource_Master.Get_Hero_File( hero, int.Parse(descriptionID, new CultureInfo("en-US"))), HeroParent.transform.GetChild(1).GetChild(0).GetComponent<Image>());

                AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_Ability2_Popup", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                break;
        }

        // Keeps the description hidden until its text arrives.
        StartCoroutine(WaitForHeroText());

        if (type == AbilityType.hero_god || type == AbilityType.hero_devil ) {

            // Computes slot ceil(n / 2) - 1: abilities 1 and 2 share slot 0, 3 and 4 slot 1; for
            // 5, (5 + 1) / 2 - 1 = 2.
            int x = int.Parse(descriptionID, new CultureInfo("en-US"));
            if (int.Parse(descriptionID, new CultureInfo("en-US")) % 2 != 0) {
                x++;
                x = x/2;
                x--;
            } else {
                x = x /2;
                x--;
            }

            // The slot sets the image's left offset and anchored y.
            HeroParent.transform.GetChild(1).GetChild(0).GetComponent<RectTransform>().SetLeft( pack.abilityPopupPos[x].x );

            Vector2 value = HeroParent.transform.GetChild(1).GetChild(0).GetComponent<RectTransform>().anchoredPosition;
            value.y = pack.abilityPopupPos[x].y;
            HeroParent.transform.GetChild(1).GetChild(0).GetComponent<RectTransform>().anchoredPosition = value;
        }

        gameObject.transform.GetChild(1).GetComponent<Image>().color = color;
        PlayerName.text = userName;

        // The player's own summons show black text on gold; others show white on 80% opaque black.
        if( summonPlayerID == DataBaseId.value.ToString() ) {
            Color playerColor; ColorUtility.TryParseHtmlString("#E9C668", out playerColor);
            PlayerName.color = Color.black;
            PlayerName.transform.parent.GetComponent<Image>().color = playerColor;
        } else {
            Color seatColor = Color.black; seatColor.a = 0.8f;
            PlayerName.color = Color.white;
            PlayerName.transform.parent.GetComponent<Image>().color = seatColor;
        }

        CanClose = false;
        // The timer sits on child 0 so Hide_Ability and the next display can cancel it.
        LeanTween.delayedCall(gameObject.transform.GetChild(0).gameObject, 3f, () => { CanClose = true; });
    }

    /// <summary>
    /// Set when fade-out starts; further Hide_Ability calls do nothing until the next display.
    /// </summary>
    bool waitingToClose = false;
    /// <summary>
    /// Safe to call any time: returns if nothing is shown or closing has begun, and before CanClose
    /// it retries every 0.1 s.
    /// </summary>
    public void Hide_Ability()
    {
        // Are we displaying ability?
        if (!AbilityActive)
        {
            return;
        }
        // Is ability hide call pending?
        if (waitingToClose)
        {
            return;
        }
        if (!CanClose)
        {
            LeanTween.delayedCall(gameObject.transform.GetChild(0).gameObject, 0.1f, Hide_Ability);
            return;
        }

        waitingToClose = true;

        LeanTween.cancel(gameObject.transform.GetChild(0).gameObject);

        LeanTween.alphaCanvas(gameObject.transform.GetComponent<CanvasGroup>(), 0.0f, 0.5f).setEaseOutExpo();
        LeanTween.scale(gameObject.transform.GetChild(1).GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1), 0.5f).setEaseOutExpo();
        // Scheduled on child 1, which Display_Ability does not cancel, so AbilityActive is still
        // cleared and the video stopped.
        LeanTween.delayedCall(gameObject.transform.GetChild(1).gameObject, 0.5f, () => {
            AbilityActive = false;
            GetComponent<VideoPlayer>().Stop();
        });
        // eventDone fires when the fade starts, and its listeners are removed so each runs once.
        eventDone.Invoke();
        eventDone.RemoveAllListeners();
    }

    /// <summary>
    /// Display_Ability empties the text first, so this waits with the description transparent until
    /// Get_String fills it, then starts the vertex animation.
    /// </summary>
    IEnumerator WaitForHeroText() {
        if( textFadeIn != null ) { StopCoroutine( textFadeIn ); }
        Color color = Color.white;
        color.a = 0;
        heroDescription.color = color;
        while( string.IsNullOrEmpty( heroDescription.text ) ) {
            yield return null;
        }
        color.a = 1;
        heroDescription.color = color;
        textFadeIn = StartCoroutine( heroDescription.GetComponent<UI_Story_FullscreenText>().AnimateVertexColors( heroDescription ) );
    }

    /// <summary>
    /// A cached sprite is used at once without a fade; otherwise an empty image turns black, the
    /// sprite is awaited and the image fades to white over 0.1 s.
    /// </summary>
    private async void UpdateImageAsync( string sprite, Image img ) {

        if( Resource_Master.trialCaching == true ) {
            if( Resource_Master.imageCache.ContainsKey( sprite ) == true ) {
                img.sprite = Resource_Master.imageCache[ sprite ];
                return;
            }
        }

        var loadSprite = Resource_Master.Get_Graphic( sprite );

        if( img.sprite == null ) {
            img.color = Color.black;
        }

        img.sprite = await loadSprite;

        // Animate transition

        LeanTween.value( img.gameObject, 0f, 1f, 0.1f )
                .setOnUpdate( ( float val ) => { img.color = Color.Lerp( Color.black, Color.white, val ); } )
                .setEaseOutExpo();
    }
}
