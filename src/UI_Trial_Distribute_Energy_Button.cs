/*
 * Drives one player button on an energy-distribution screen. One of two Init overloads fills the
 * icon on the second child with either fixed values or a PlayerInfo's data, marks the player as
 * king when its id matches the "DataBaseId" library value, and turns the button active. While the
 * button is active, selecting it enlarges that icon and fades in the first child's CanvasGroup,
 * and deselecting it reverses both. A click on an active button plays a sound and raises
 * "EnergySpent". SetActive(false) undoes the selected look at once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Globalization;

public class UI_Trial_Distribute_Energy_Button : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler 
{
    private bool isMoused = false;
    public bool isSelected = false;

    /// <summary>
    /// Starts false and becomes true only in Init or SetActive(true), so the selection animations
    /// and OnClick do nothing before then.
    /// </summary>
    private bool isActive = false;

    private int PlayerID;

    [SerializeField] private Int_Reference DataBaseId;

    public int position;

    public bool isSpell = false;

    // Start is called before the first frame update
    void Start()
    {
        // The PlayerInfo overload of Init adds a further listener, so a click then runs both
        // OnClick and that action.
        gameObject.GetComponent<Button>().onClick.AddListener(OnClick);
    }
    public void Init(int PlayerID, bool isGod)
    {
        DataBaseId = System_Scriptable_Data_Library.instance.Get_Int("DataBaseId");

        bool isKing = false;

        // Both sides are ints here, while the other overload compares strings.
        if(PlayerID == DataBaseId.value)
        {
            isKing = true;
        }

        string pname = "Compymono";

        string icon = "Profile_9_2";

        int etokens = 5;

        int CardCount = 5;

        this.PlayerID = PlayerID;

        transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().gameObject.SetActive(true);
        transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Init(PlayerID, pname, icon, isGod, etokens, CardCount, isKing);

        if(isKing)
        {
            transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Show_King();
        }
        transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Show_Player();

        isActive = true;
    }
    public void Init(PlayerInfo Player, bool isGod, UnityAction action)
    {
        Debug.Log("starting init for: " + Player.id);

        DataBaseId = System_Scriptable_Data_Library.instance.Get_Int("DataBaseId");

        bool isKing = false;

        // Compares text, so an id of "42" matches a value of 42 but "042" does not.
        if(Player.id == DataBaseId.value.ToString())
        {
            isKing = true;
        }

        string pname = Player.name;

        string icon = Player.Icon;

        int etokens = Player.EnergyLevel;

        int CardCount = Player.cardCount;

        // A non-numeric id throws FormatException before the icon or isActive is set.
        this.PlayerID = int.Parse(Player.id, new CultureInfo("en-US"));

        transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().gameObject.SetActive(true);
        transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Init(PlayerID, pname, icon, isGod, etokens, CardCount, isKing);

        if(isKing)
        {
            transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Show_King();
        }
        transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Show_Player();

        isActive = true;

        Debug.Log("trying to remove listen");
        // Removing first keeps a repeated Init with the same action from registering it twice, and
        // the empty catch swallows any failure from the removal.
        try
        {
            gameObject.GetComponent<Button>().onClick.RemoveListener(action);
        }
        catch
        {
        }
        gameObject.GetComponent<Button>().onClick.AddListener(action);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isMoused = true;
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        isMoused = false;
    }

    public void OnSelect(BaseEventData eventData)
    {
        // The sound plays only on the change from unselected, and isSelected is updated even while
        // inactive.
        if(!isSelected)
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Menu_ProfileIcon_Select_Play");
        }
        isSelected = true;
        if(isActive)
        {
            transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Highlight_Energy(true);
            
            // Cancels any running shrink from a deselect so it does not fight this scale-up to
            // 1.1.
            LeanTween.cancel(transform.GetChild(1).gameObject);
            transform.GetChild(1).gameObject.SetActive(true);
            LeanTween.scale(transform.GetChild(1).gameObject, new Vector3(1.1f, 1.1f, 1f), .5f).setEaseOutExpo();
            LeanTween.alphaCanvas(transform.GetChild(0).GetComponent<CanvasGroup>(), 1f, 0.2f).setEaseOutExpo();
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        isSelected = false;
        if(isActive)
        {
            transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Highlight_Energy(false);

            LeanTween.cancel(transform.GetChild(1).gameObject);
            LeanTween.scale(transform.GetChild(1).gameObject, Vector3.one, .5f).setEaseOutExpo();
            LeanTween.alphaCanvas(transform.GetChild(0).GetComponent<CanvasGroup>(), 0f, 0.2f).setEaseOutExpo();
        }
    }

    public void SetActive(bool value)
    {
        isActive = value;

        // Only deactivation has an effect. Reactivating does not restore the selected look, and
        // isSelected keeps its value.
        if(!isActive)
        {
            if(isSelected)
            {
                transform.GetChild(1).GetComponent<UI_Trial_PlayerIcon>().Highlight_Energy(false);

                LeanTween.cancel(transform.GetChild(1).gameObject);
                LeanTween.scale(transform.GetChild(1).gameObject, Vector3.one, .5f).setEaseOutExpo();
                LeanTween.alphaCanvas(transform.GetChild(0).GetComponent<CanvasGroup>(), 0f, 0.2f).setEaseOutExpo();
            }
        }
    }

    public bool GetActive()
    {
        return isActive;
    }
    
    public void OnClick()
    {
        // Inactive buttons ignore clicks, but the Init action listener still fires.
        if(isActive)
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_EnergyDistribute");

            Add_Energy();
        }
    }
    public void Add_Energy()
    {
        // Makes no isActive check of its own, so a direct call always raises the event.
        EventManager.TriggerEvent("EnergySpent");
    }
}
