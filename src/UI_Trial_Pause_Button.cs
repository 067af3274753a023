/*
 * Opens the pause menu from a button. On Start it registers its click handler and fades itself in.
 * A click clears the UI selection and asks UI_Trial_Manager to create the pause menu
 * asynchronously from its address.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.EventSystems;

public class UI_Trial_Pause_Button : MonoBehaviour
{
    #region Unity Functions
    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
        gameObject.GetComponent<CanvasGroup>().LeanAlpha(1f, .5f).setEaseOutExpo();

    }


    #endregion

    #region Public Function

    void OnClick()
    {
        // Clearing the selection first stops this button from staying highlighted behind the menu.
        EventSystem.current.GetComponent<EventSystem>().SetSelectedGameObject(null);
        UI_Trial_Manager.me.Instantiate_GameObject_Async(UI_Trial_Manager.Get_Trial_Menu_Address(UI_Trial_Manager.Trial_Menus.UI_Trial_Pause), UI_Trial_Manager.Trial_Menus.UI_Trial_Pause);
        
    }
    #endregion
}
