/*
 * Shows a popup panel holding one of three texts: licenses paged one row at a time, an agreement
 * title and body read from a named resource, or credits split into pages by separator rows.
 * Open_Menu turns on the matching sub-panel, fills button labels through Text_Resrouces, wires the
 * page and close buttons, then runs Open_Anim. Close_Anim fades the panel out and destroys the
 * whole object. Each Load method fills menuText and sets index, and its Swap method reads both, so
 * a Load must run before any Swap.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using UnityEngine.Purchasing;

public class UI_Text_Display : MonoBehaviour
{
    [SerializeField] private GameObject animationParent;
    [SerializeField] private Button closeButton;
    /// <summary>
    /// Read as menuText[row, column], with column 0 as a title and column 1 as a body; row 0 is
    /// never displayed.
    /// </summary>
    private Csv menuText;
    /// <summary>
    /// For licenses, the row on screen; for credits, the first row of the current page.
    /// </summary>
    private int index = 0;


    [SerializeField] private GameObject licensesParent;
    [SerializeField] private TextMeshProUGUI license_menu_title;
    [SerializeField] private TextMeshProUGUI license_description;
    [SerializeField] private TextMeshProUGUI license_title;
    [SerializeField] private TextMeshProUGUI license_next;
    [SerializeField] private TextMeshProUGUI license_prev;
    [SerializeField] private TextMeshProUGUI license_count;


    [SerializeField] private GameObject agreementsParent;
    [SerializeField] private TextMeshProUGUI agreements_title;
    [SerializeField] private TextMeshProUGUI agreements_description;


    [SerializeField] private GameObject creditsParent;
    [SerializeField] private GameObject credits_listLayout;
    [SerializeField] private GameObject credits_ref;
    [SerializeField] private TextMeshProUGUI credits_next;
    [SerializeField] private TextMeshProUGUI credits_prev;
    [SerializeField] private TextMeshProUGUI credits_count;

    /// <summary>
    /// Lets Close_Anim show the control bar again only if it was visible when the panel opened.
    /// </summary>
    private bool barWasShown = false;

    /// <summary>
    /// countA is the number of credit pages; countB is the 1-based page on screen, and 0 before the
    /// first page is shown.
    /// </summary>
    private int countA;
    private int countB;
    void Start()
    {

    }

    public enum display
    {
        licenses,
        agreements,
        credits
    }

    public void Open_Menu( display type ) {

        switch (type) {
            case display.licenses:
                licensesParent.SetActive(true);
                gameObject.GetComponent<Text_Resrouces>().Get_String("MenuTextTable", "TEXTDIS_LICENSES_TITLE", license_menu_title);
                gameObject.GetComponent<Text_Resrouces>().Get_String("MenuTextTable", "TEXTDIS_LICENSES_BACK", license_prev);
                gameObject.GetComponent<Text_Resrouces>().Get_String("MenuTextTable", "TEXTDIS_LICENSES_NEXT", license_next);
                // Each button is the parent of its label; false pages back and true pages forward.
                license_prev.transform.parent.GetComponent<Button>().onClick.AddListener(delegate { License_Swap_Text(false); } );
                license_next.transform.parent.GetComponent<Button>().onClick.AddListener(delegate { License_Swap_Text(true); });
                License_Load_Text();
            break;

            case display.agreements:
                // Agreements need a resource name, so this path destroys the panel and returns
                // before the close listener and open animation.
                Debug.LogError("Please use the overload Open_Menu(display,string) instead to specify an agreement file to load");
                Close_Anim();
            return;

            case display.credits:
                creditsParent.SetActive(true);
                gameObject.GetComponent<Text_Resrouces>().Get_String("MenuTextTable", "TEXTDIS_LICENSES_BACK", credits_prev);
                gameObject.GetComponent<Text_Resrouces>().Get_String("MenuTextTable", "TEXTDIS_LICENSES_NEXT", credits_next);
                credits_prev.transform.parent.GetComponent<Button>().onClick.AddListener(delegate { Credits_Swap_Text(false); });
                credits_next.transform.parent.GetComponent<Button>().onClick.AddListener(delegate { Credits_Swap_Text(true); });
                Credits_Load_Text();
            break;
        }

        closeButton.onClick.AddListener(Close_Anim);
        Open_Anim();
    }

    /// <summary>
    /// Other types go to the single-argument overload, which does its own wiring and animation,
    /// hence the early return.
    /// </summary>
    public void Open_Menu( display type, string source ) {

        if (type == display.agreements) {
            agreementsParent.SetActive(true);
            Agreement_Load_Text(source);
        } else { Open_Menu(type); return; }

        closeButton.onClick.AddListener(Close_Anim);
        Open_Anim();
    }

    private void Open_Anim() {
        // Cancels earlier tweens, then fades in from zero alpha over 0.3 s while shrinking from
        // 1.1 scale over 0.4 s.
        animationParent.GetComponent<CanvasGroup>().alpha = 0.0f;
        LeanTween.cancel(animationParent);
        LeanTween.alphaCanvas( animationParent.GetComponent<CanvasGroup>(), 1.0f, 0.3f ).setEaseOutExpo();
        animationParent.transform.localScale = new Vector3( 1.1f,1.1f,1f);
        LeanTween.scale( animationParent.GetComponent<RectTransform>(), Vector2.one, 0.4f ).setEaseOutExpo();

        if (TryGetComponent<Canvas>(out Canvas canvas))
            if(canvas != null)
                canvas.worldCamera = Camera.main;

        // The bar state is read before hiding so Close_Anim can restore it.
        if (ControlBarRemaster.instance != null) {
            barWasShown = ControlBarRemaster.instance.GetBarShown();
            ControlBarRemaster.instance.HideBar();
        }
    }

    private void Close_Anim() {
        LeanTween.cancel(animationParent);
        // Disabling input stops clicks during the fade; the object is destroyed when the 0.4 s
        // scale ends, after the 0.3 s fade.
        animationParent.GetComponent<CanvasGroup>().interactable = false;
        animationParent.GetComponent<CanvasGroup>().blocksRaycasts = false;
        LeanTween.alphaCanvas( animationParent.GetComponent<CanvasGroup>(), 0.0f, 0.3f ).setEaseOutExpo();
                               LeanTween.scale( animationParent, new Vector3( 1.05f, 1.05f, 1f), 0.4f ).setEaseOutExpo().setOnComplete( () => Destroy(gameObject) );

        if (ControlBarRemaster.instance != null && barWasShown) {
            ControlBarRemaster.instance.ShowBar();
        }
    }

    private void Agreement_Load_Text( string agreement ) {
        Csv.TryReadFromFile(Resources.Load<TextAsset>(agreement), 2, out menuText);
        agreements_title.text = menuText[1,0];
        agreements_description.text = menuText[1,1];
    }

    private void License_Load_Text()
    {
        Csv.TryReadFromFile(Resources.Load<TextAsset>("License_Text"), 2, out menuText);
        // Starting at 0 makes the forward step below land on row 1.
        index = 0;
        License_Swap_Text(true);
    }

    private void License_Swap_Text(bool next)
    {
        // Cycles over rows 1 to NRow-1. With NRow 4, next from 3 wraps to 1, back from 1 wraps to
        // 3, and the counter reads "3/3".
        if (next)
        {
            if (index + 1 < menuText.NRow)
                index += 1;
            else if (index + 1 >= menuText.NRow)
                index = 1;
        }
        else
        {
            if (index - 1 >= 1)
                index -= 1;
            else
                index = menuText.NRow - 1;
        }

        license_title.text = menuText[index, 0];
        license_description.text = menuText[index, 1];

        license_count.text = index.ToString() + "/" + (menuText.NRow - 1).ToString();
    }

    private void Credits_Load_Text()
    {
        Csv.TryReadFromFile(Resources.Load<TextAsset>("Credits_Text"), 2, out menuText);
        index = 1;
        // countB starts at 0 so the first forward step shows page 1.
        countB = 0;
        countA = 1;
        // Each row whose column 1 is "n" or empty adds a page; the last row is excluded, so a
        // trailing separator adds none. Rows A, B, separator, C, D, E give countA 2.
        for(int i = 1; i < menuText.NRow-1; i++)
        {
            if (menuText[i, 1].Equals("n") || menuText[i,1].Equals("") )
                countA++;
        }

        Credits_Swap_Text(true);
    }

    private void Credits_Swap_Text(bool next)
    {
        // Clears the previous page, keeping child 0 of the layout.
        for(int i = credits_listLayout.transform.childCount - 1; i > 0; i--)
            Destroy(credits_listLayout.transform.GetChild(i).gameObject);
        

        // Wraps between 1 and countA both ways; wrapping forward also resets index to 1.
        if (!next)
        {
            if (countB == 1)
                countB = countA;
            else
                countB--;
        } else {
            if(countB == countA)
            {
                countB = 1;
                index = 1;
            }
            else
                countB++;
        }

        // tempC is one plus the separators seen, so page 1 starts at row 1 and a later page starts
        // after its separator; in the example, page 2 starts at row 4.
        int tempC = 1;
        for( int i = 1; i < menuText.NRow; i++ ) {
            if (menuText[i, 1].Equals("n") || menuText[i,1].Equals(""))
                tempC++;

            if (tempC == countB) {
                if( countB != 1)  index = i + 1;
                else index = i;
                break;
            }

        }

        // Adds an entry per row until the next separator or table end; page 2 lists C, D, E and
        // shows "2/2".
        for ( int i = index; i < menuText.NRow; i++)
        {
            if (menuText[i, 1].Equals("n") || menuText[i, 1].Equals(""))
                    break;

            GameObject mod = Instantiate(credits_ref);
            mod.SetActive(true);
            mod.transform.SetParent(credits_listLayout.transform, false);
            mod.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = menuText[i,0];
            mod.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = menuText[i,1];
        }

        credits_count.text = countB.ToString() + "/" + countA.ToString();
    }
}
