/*
 * Represents one skin choice for a hero in the deck hero panel. Initalise must be called before
 * use: it stores the hero, variation and owning panel, sets the equipped tick's visibility,
 * subscribes to "SkinSelected", and wires the button to OnClick or LockClick. Clicking an
 * unequipped skin saves it, refreshes the parent panel, then raises "SkinSelected" so subscribed
 * buttons that are equipped but not currently selected fade their tick and clear equipped.
 * OnDestroy removes the subscription.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

public class UI_Deck_Skin_Button : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI artist;
    [SerializeField] private Image selectedIcon;
    [SerializeField] private PlayerSaveObj playerSave;

   
    MainMenuHeroScoll.Heroes hero;
    int variation;

    bool equipped;
    bool unlocked;

    bool isMoused;
    bool isSelected;

    UI_Deck_Hero_Panel parent;

    public void Initalise(UI_Deck_Hero_Panel parent, MainMenuHeroScoll.Heroes hero, int variation, bool equipped, bool unlocked)
    {
        this.parent = parent;
        this.hero = hero;
        this.variation = variation;
        this.equipped = equipped;

        // The icon object stays active; its visibility is carried only by the CanvasGroup alpha,
        // which the tweens in OnClick and Clear_Selection animate.
        selectedIcon.gameObject.SetActive(true);

        if (equipped)
        {
            selectedIcon.GetComponent<CanvasGroup>().alpha = 1.0f;
        }
        else
        {
            selectedIcon.GetComponent<CanvasGroup>().alpha = 0.0f;
        }

        EventManager.StartListening("SkinSelected", Clear_Selection);

        if (unlocked)
        {
            gameObject.GetComponent<Button>().onClick.AddListener(OnClick);
        }
        else
        {
            gameObject.GetComponent<Button>().onClick.AddListener(LockClick);
            // Locked skins show at half opacity and only play the refusal sound.
            GetComponent<CanvasGroup>().alpha = 0.5f;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isMoused = true;
        Highlight();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isMoused = false;
        Unhighlight();
    }

    public void OnSelect(BaseEventData eventData)
    {
        isSelected = true;
        Highlight();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        isSelected = false;
        Unhighlight();
    }

    private void Highlight()
    {
        title.color = Color.black;
        artist.color = Color.black;
        selectedIcon.color = Color.black;

        Color col;
        ColorUtility.TryParseHtmlString("#E9C668", out col);
        gameObject.GetComponent<Image>().color = col;
    }

    private void Unhighlight()
    {
        title.color = Color.white;
        artist.color = Color.white;
        selectedIcon.color = Color.white;

        gameObject.GetComponent<Image>().color = Color.black;
    }

    public void OnClick()
    {
        if (!equipped)
        {
            // Converts variation to the save index as (variation+1)/2-1 with integer division:
            // variations 1 and 2 give 0, 3 and 4 give 1, and 0 gives -1.
            int var = variation;

            if (variation % 2 != 0)
            {
                var++;
                var = var / 2;
                var--;
            }
            else
            {
                var /= 2;
                var--;
            }

            playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;
            playerSave.UpdateHeroSkinUnlockKey(hero, var);

            LeanTween.cancel(selectedIcon.gameObject);
            LeanTween.alphaCanvas(selectedIcon.GetComponent<CanvasGroup>(), 1.0f, 0.3f).setEaseOutExpo();

            // The tick starts slightly enlarged and tweens back to normal size while it fades in.
            selectedIcon.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
            LeanTween.scale(selectedIcon.GetComponent<RectTransform>(), Vector3.one, 0.3f).setEaseOutExpo();

            // Set before the event fires; this button then keeps equipped only if isSelected is
            // true when Clear_Selection runs on it.
            equipped = true;

            parent.OpenMenu(hero, parent.currentSide, variation);
            parent.ChangeSkin(variation);
            EventManager.TriggerEvent("SkinSelected");

            AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_Valid_Play");
        }
        else
        {
            AudioControlSystem.PlayClip("event:/SFX_Menu/Astatos_Sfx_Menu_Valid_Play");
        }
    }

    void LockClick()
    {
        AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_HeroCantUse_3");
    }

    private void Clear_Selection()
    {
        if (!isSelected && equipped)
        {
            LeanTween.cancel(selectedIcon.gameObject);
            LeanTween.alphaCanvas(selectedIcon.GetComponent<CanvasGroup>(), 0.0f, 0.3f).setEaseOutExpo();
            equipped = false;
        }
    }

    private void OnDestroy()
    {
        EventManager.StopListening("SkinSelected", Clear_Selection);
    }
}
