/*
 * Builds the story save-slot panel when it starts. It creates one UI_Story_Save_Button for each
 * entry in story.StorySave.slotIDs, passing the slot index and that slot's bookmark data, then
 * scales and fades the panel in. The close button and the "ResetSave" and "CloseOpen" events all
 * lead to CloseAnim. CloseAnim unsubscribes, disables input, animates out and destroys the panel
 * once the scale tween finishes.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UI_Story_Save : MonoBehaviour
{
    //Shared Refs
    public GameObject CloseButton;
    public TextMeshProUGUI Tooltip;
    public GameObject animationParent;

    //Slots
    public GameObject slotParent;
    public GameObject slotRef;

    // Start is called before the first frame update
    void Start()
    {
        // Slots are built during Start, so the panel fills itself as soon as it is instantiated.
        Init();

        //When a save slot is bookmarked by a delete, the panel needs to close as the functionality is no longer accessable
        EventManager.StartListening("ResetSave", CloseAnim);
        // Both events are removed again in CloseAnim.
        EventManager.StartListening("CloseOpen", CloseAnim);
    }

    //Init
    public void Init()
    {
        // Init adds this listener on every call.
        CloseButton.GetComponent<Button>().onClick.AddListener(CloseAnim);

        GetComponent<Text_Resrouces>().Get_String("StoryText", "SAVE_TOOLTIP", Tooltip);


        // The slot count comes from slotIDs, and i is passed as both the slot index and the
        // bookmark lookup.
        for (int i = 0; i < story.StorySave.slotIDs.Length; i++)
        {
            //Init obj
            GameObject btnObj = GameObject.Instantiate(slotRef);
            btnObj.SetActive(true);
            btnObj.transform.SetParent(slotParent.transform, false);

            //Init behaviour with reference data
            btnObj.GetComponent<UI_Story_Save_Button>().Init(i, story.StorySave.GetBookmarkData(i));
        }

        OpenAnim();
    }

    //Animation Settings
    private void OpenAnim()
    {
        //Active
        animationParent.transform.GetComponent<CanvasGroup>().interactable = true;
        animationParent.transform.GetComponent<CanvasGroup>().blocksRaycasts = true;
        animationParent.transform.GetComponent<CanvasGroup>().alpha = 0;

        //Sort Layering
        if (GetComponent<Canvas>().worldCamera == null)
        {
            // Falls back to the main camera only when the canvas has no camera assigned.
            GetComponent<Canvas>().worldCamera = Camera.main;
        }

        //Animation
        animationParent.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1f);
        animationParent.GetComponent<CanvasGroup>().alpha = 0;
        // Scale settles over 0.3s while alpha reaches 1 over 0.2s.
        LeanTween.scale(animationParent.GetComponent<RectTransform>(), Vector3.one, 0.3f).setEaseOutExpo();
        LeanTween.alphaCanvas(animationParent.GetComponent<CanvasGroup>(), 1, 0.2f).setEaseOutExpo();
    }

    private void CloseAnim()
    {
        //Cancel event ref
        EventManager.StopListening("ResetSave", CloseAnim);
        // Unsubscribing first stops a later event from running CloseAnim again on a panel that is
        // already closing.
        EventManager.StopListening("CloseOpen", CloseAnim);

        //Inactive
        animationParent.transform.GetComponent<CanvasGroup>().interactable = false;
        // Input is disabled at once, before the out animation finishes.
        animationParent.transform.GetComponent<CanvasGroup>().blocksRaycasts = false;


        //Animation
        LeanTween.scale(animationParent.GetComponent<RectTransform>(), new Vector3(1.1f, 1.1f, 1f), 0.3f).setEaseOutExpo().setOnComplete(() =>
        {
            // Destroyed when the 0.3s scale tween ends, after the 0.2s fade has already completed.
            Destroy(gameObject);
        });
        LeanTween.alphaCanvas(animationParent.GetComponent<CanvasGroup>(), 0, 0.2f).setEaseOutExpo();


    }
}
