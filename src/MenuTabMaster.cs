/*
 * Runs one tab in a tab strip: it lights up while the pointer is over it and stays lit after a
 * click, until TabClicked is called with another tab's name. The clicked flag joins the handlers,
 * because OnPointerExit restores the base colours only while no click is recorded. On enable,
 * TabName chooses which string-table key is requested for the label.
 */
using BTween;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuTabMaster : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public Image CoreImage, ContentImage;
    public TextMeshProUGUI CoreText;
    public Color BaseColor, BaseSecond, AlternativecColor, AlternativeSecond;
    public GameObject prevTab, nextTab;
    public string TabName;
    /// <summary>
    /// Set by OnClick and cleared only by TabClicked with a different name. While it is true, the
    /// tab keeps its highlight when the pointer leaves.
    /// </summary>
    bool clicked;

    public void OnEnable()
    {
        // Each known TabName maps to one key in "MenuStringTable", for example "IconPacks" to
        // "ICON_PACKS". Any other name leaves CoreText as it is. The Text_Resrouces is searched
        // for from this object upward.
        switch (TabName)
        {
            case "HeroSkins":
                gameObject.GetComponentInParent<Text_Resrouces>().Get_String("MenuStringTable", "HERO_SKINS", CoreText, false);
                break;
            case "HeroPacks":
                gameObject.GetComponentInParent<Text_Resrouces>().Get_String("MenuStringTable", "HERO_PACKS", CoreText, false);
                break;
            case "IconPacks":
                gameObject.GetComponentInParent<Text_Resrouces>().Get_String("MenuStringTable", "ICON_PACKS", CoreText, false);
                break;
            case "TrialSkins":
                gameObject.GetComponentInParent<Text_Resrouces>().Get_String("MenuStringTable", "TRIAL_SKINS", CoreText, false);
                break;
            case "PawprintPress":
                gameObject.GetComponentInParent<Text_Resrouces>().Get_String("MenuStringTable", "PAWPRINT_PRESS", CoreText, false);
                break;
            default:
                break;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // A clicked tab keeps its hover colours, so moving the pointer away does not drop the
        // selection look.
        if (!clicked)
        {
            if (CoreText != null)
                CoreText.color = BaseSecond;
            if (ContentImage != null)
                ContentImage.color = BaseSecond;
            if (CoreImage != null)
                CoreImage.color = BaseColor;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (CoreImage != null)
            CoreImage.color = AlternativecColor;
        if (CoreText != null)
            CoreText.color = AlternativeSecond;
        if (ContentImage != null)
            ContentImage.color = AlternativeSecond;

    }

    public void OnPointerClick(PointerEventData eventData)
    {
        OnClick();
    }

    public void OnClick()
    {
        clicked = true;
        
        if (CoreImage != null)
            CoreImage.color = AlternativecColor;
        if (CoreText != null)
            CoreText.color = AlternativeSecond;
        if (ContentImage != null)
            ContentImage.color = AlternativeSecond;
    }

    /// <summary>
    /// A tab whose TabName equals name keeps its state. Every other tab clears clicked and goes
    /// back to BaseColor and BaseSecond, so only the named tab stays lit.
    /// </summary>
    public void TabClicked(string name)
    {
        if (name != TabName)
        {
            clicked = false;
            if (CoreText != null)
                CoreText.color = BaseSecond;
            if (ContentImage != null)
                ContentImage.color = BaseSecond;
            if (CoreImage != null)
                CoreImage.color = BaseColor;
        }
    }
}
