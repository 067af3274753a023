using UnityEngine;
using UnityEngine.UI;

// Created for the sole purpose of having a button that links to the world wide web.
public class UI_Button_Web : MonoBehaviour
{
    [SerializeField]
    private string URL;

    void Start()
    {
        // Requires a Button on the same object; the listener is added once, at Start.
        GetComponent<Button>().onClick.AddListener(VisitPaage);
    }

    private void VisitPaage()
    {
        Application.OpenURL(URL);
    }
}
