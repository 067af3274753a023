/*
 * Drives a toggle for one trial expansion, chosen by the serialized EXP_VAL index. On enable it
 * picks an integer list by mode, checks the player save for an unlock and paints the button from
 * the list entry at EXP_VAL. That entry works as a state flag: 0 is untouched, 1 is on and 2 is
 * off, and clicks flip between 1 and 2 and repaint. Locked buttons show a tooltip on hover instead
 * of scaling up.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;

public class UI_Menu_Trial_Expansion_Button : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
{
    private bool unlocked;

    [SerializeField]
    private int EXP_VAL;
    private IntList_Reference search_data;
    private PlayerSaveObj playerSave;

    public int mode;

    void OnEnable()
    {
        // Mode 0 reads the standard search list and mode 1 the takeover list; any other value
        // leaves search_data as it was.
        if (mode == 0)
        {
            search_data = System_Scriptable_Data_Library.instance.Get_Int_List("Search_Standard_EXP");
        }
        else if (mode == 1)
        {
            search_data = System_Scriptable_Data_Library.instance.Get_Int_List("Search_Takeover_EXP");
        }
        UpdateVisibility();
    }

    private void UpdateVisibility()
    {
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;

        // Unlock keys are "EX" followed by the index, so EXP_VAL 3 checks "EX3".
        if (playerSave.CheckUnlock("EX" + EXP_VAL.ToString()))
        {
            unlocked = true;

            // An unlocked entry still at 0 is set to 2, so it starts in the off state.
            if (search_data.value[EXP_VAL] == 0)
            {
                search_data.value[EXP_VAL] = 2;
            }
        }
        else
        {
            unlocked = false;
        }

        Color color = Color.white;

        if (unlocked)
        {
            if (search_data.value[EXP_VAL] == 1)
            {
                ColorUtility.TryParseHtmlString("#E9C668", out color);
            }
            else if (search_data.value[EXP_VAL] == 2)
            {
                color = Color.white;
                color.a = 0.5f;
            }
        }
        else
        {
            color = Color.black;
            color.a = 0.5f;
            // Locked buttons are drawn half-transparent black and stop taking clicks.
            gameObject.GetComponent<Button>().interactable = false;
        }

        // Child 0 is the image and its first child the label, and both get the same colour.
        gameObject.transform.GetChild(0).GetComponent<Image>().color = color;
        gameObject.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().color = color;
    }

    /// <summary>
    /// Flips the stored entry from 1 to 2 or from 2 to 1, repaints, then plays a press pulse that
    /// shrinks to 0.9 and returns to 1. A locked button returns before anything changes.
    /// </summary>
    public void OnClick()
    {
        if (unlocked)
        {
            if (search_data.value[EXP_VAL] == 1)
            {
                search_data.value[EXP_VAL] = 2;
            }
            else if (search_data.value[EXP_VAL] == 2)
            {
                search_data.value[EXP_VAL] = 1;
            }
        }
        else
        {
            return;
        }

        UpdateVisibility();

        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject.GetComponent<RectTransform>(), new Vector3(0.9f, 0.9f, 1f), 0.2f).setEaseOutExpo().setOnComplete(() => {
            LeanTween.scale(gameObject.GetComponent<RectTransform>(), Vector3.one, 0.2f).setEaseOutExpo();
        });
    }

    public void OnSelect(BaseEventData eventData)
    {
        Show_Anim();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Hide_Anim();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Show_Anim();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Hide_Anim();
    }

    public void Show_Anim()
    {
        // Child 1 holds the tooltip's CanvasGroup, and only its tweens are cancelled here; the
        // scale tweens run on the root object.
        LeanTween.cancel(gameObject.transform.GetChild(1).gameObject);

        if (!unlocked)
        {
            LeanTween.alphaCanvas(gameObject.transform.GetChild(1).GetComponent<CanvasGroup>(), 1f, 0.2f).setEaseOutExpo();
            // The tooltip text is looked up from the string table each time the tooltip is shown.
            gameObject.GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "MENU_TRIAL_EXPANSION_TOOLTIP", transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>(), false);
        }
        else
        {
            LeanTween.scale(gameObject.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.2f).setEaseOutExpo();
        }
    }

    public void Hide_Anim()
    {
        LeanTween.cancel(gameObject.transform.GetChild(1).gameObject);

        if (!unlocked)
        {
            LeanTween.alphaCanvas(gameObject.transform.GetChild(1).GetComponent<CanvasGroup>(), 0f, 0.2f).setEaseOutExpo();
        }
        else
        {
            LeanTween.scale(gameObject.GetComponent<RectTransform>(), Vector3.one, 0.2f).setEaseOutExpo();
        }
    }
}
