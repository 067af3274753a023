/*
 * Gives the store's game pass button hover and selection feedback, a skin-dependent background and
 * a click that opens the info panel in game pass mode. Start reads the player save, shows a
 * localized tooltip while the pass is locked and subscribes to "accountBound" to hide it;
 * OnDisable unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class UI_Store_GP_Button : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    private PlayerSaveObj playerSave;
    public TextMeshProUGUI gamePassTooltip;
    /// <summary>
    /// Set in Start: mainCol is the resting background, and subCol is both the highlight background
    /// and the icon tint at rest.
    /// </summary>
    private Color mainCol;
    private Color subCol;

    public void OnPointerExit(PointerEventData eventData)
    {
        Unhighlight();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Highlight();
    }

    public void OnSelect(BaseEventData eventData)
    {
        Highlight();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        Unhighlight();
    }

    /// <summary>
    /// Pointer enter and select share this path, as pointer exit and deselect share Unhighlight, so
    /// mouse and controller navigation look the same. Child 0 is the icon, scaled to 1.2 and
    /// blackened; child 1 is the label.
    /// </summary>
    private void Highlight()
    {
        LeanTween.cancel(transform.GetChild(0).gameObject);
        LeanTween.scale(gameObject.transform.GetChild(0).GetComponent<RectTransform>(), new Vector3(1.2f, 1.2f, 1f), 0.5f).setEaseOutExpo();
        gameObject.transform.GetChild(0).GetComponent<Image>().color = Color.black;
        gameObject.transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = Color.black;
        GetComponent<Image>().color = subCol;
    }

    private void Unhighlight()
    {
        LeanTween.cancel(transform.GetChild(0).gameObject);
        LeanTween.scale(gameObject.transform.GetChild(0).GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();
        gameObject.transform.GetChild(0).GetComponent<Image>().color = subCol;
        gameObject.transform.GetChild(1).GetComponent<TextMeshProUGUI>().color = Color.white;
        GetComponent<Image>().color = mainCol;
    }

    void Start()
    {
        playerSave = System_Scriptable_Data_Library.instance.UI_PlayerSave;

        EventManager.StartListening("accountBound", hideTooltip);

        if (playerSave.gpState == PlayerSaveObj.GamePass.Locked)
        {
            gamePassTooltip.gameObject.SetActive(true);
            GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "GP_TOOLTIP", gamePassTooltip);
        }

        if (playerSave.lightSkin)
        {
            ColorUtility.TryParseHtmlString("#230000", out mainCol);
        }
        else
        {
            ColorUtility.TryParseHtmlString("#301D36", out mainCol);
        }

        ColorUtility.TryParseHtmlString("#E9C668", out subCol);

        GetComponent<Image>().color = mainCol;
        GetComponent<Button>().onClick.AddListener(OnClick);

        GetComponent<Text_Resrouces>().Get_String("MenuStringTable", "STORE_BUTTON_GP", transform.GetChild(1).GetComponent<TextMeshProUGUI>());
    }

    public void hideTooltip()
    {
        gamePassTooltip.gameObject.SetActive(false);
    }

    public void OnDisable()
    {
        EventManager.StopListening("accountBound", hideTooltip);
    }

    /// <summary>
    /// Declared async void to match the button's void listener signature; it awaits the prefab load
    /// before instantiating and passes null as Init's second argument.
    /// </summary>
    async void OnClick()
    {
        GameObject infoPrefab = await Resource_Master.Get_GameObject("UI_Info_Panel");
        Instantiate(infoPrefab).GetComponent<UI_Info_Panel>().Init(UI_Info_Panel.menu.GamePass, null);
    }
}
