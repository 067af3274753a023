/*
 * Shows toast messages on a singleton, stacked downward from startingIndex, with at most five
 * shown at once and any extra ones queued. popupOrder keeps every toast in arrival order, whether
 * shown or queued. popupStack maps the key of each shown toast to its GameObject. Display_Popup
 * builds, localizes and animates one toast. The hide methods fade toasts out, drop them from both
 * collections and call Restack, which moves the remaining toasts into slots by list order and
 * shows queued entries as room frees up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.Localization;
using TMPro;

public class UI_Trial_Popup : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake. Any later copy destroys its own GameObject.
    /// </summary>
    public static UI_Trial_Popup instance;
    [SerializeField] private GameObject PopupSource;
    /// <summary>
    /// Y position of the top slot. Each further slot is 100 units lower.
    /// </summary>
    [SerializeField] private int startingIndex = -320;
    /// <summary>
    /// Seconds before an auto-dismiss toast hides itself.
    /// </summary>
    int autoFadeTime = 3;

    /// <summary>
    /// Toasts in arrival order, both shown and queued. Contains and Remove on this list compare
    /// popup_content by value across all five fields.
    /// </summary>
    private List<popup_content> popupOrder;

    /// <summary>
    /// Maps key to shown toast GameObject. Its Count is the number of toasts on screen.
    /// </summary>
    private Dictionary<string, GameObject> popupStack;

    public enum loggingType
    {
        normal,
        spell,
        ability
    }

    /// <summary>
    /// The part of textKey before its first '*' is the lookup key. A set nameA or nameB turns the
    /// toast into a log toast.
    /// </summary>
    public struct popup_content
    {
        public string textKey { get; set; }
        public bool autoDismiss { get; set; }
        public loggingType type { get; set; }

        public string nameA { get; set; }

        public string nameB { get; set; }



    }

    /// <summary>
    /// Counter appended to a repeated auto-dismiss key, so each copy gets its own popupStack key.
    /// </summary>
    int uniqueIndex = 0;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this.gameObject);
        }

        popupOrder = new List<popup_content>();
        popupStack = new Dictionary<string, GameObject>();
    }
    void Update()
    {

    }

    /// <summary>
    /// Shows a toast, or queues it if five are already shown. A repeat of a key that is still on
    /// screen is dropped when it does not auto-dismiss. A repeat that auto-dismisses is stored
    /// under the key plus a counter so that both can be on screen at once.
    /// </summary>
    public void Display_Popup(UI_Trial_Popup.popup_content data)
    {
        if (popupStack.ContainsKey(data.textKey))
        {
            if (!data.autoDismiss)
                return;
            uniqueIndex++;
        }

        Debug.Log(popupOrder.Count.ToString() + "COUNTT");
        // With five toasts on screen, a new toast is queued for Restack. An already queued
        // auto-dismiss toast is dropped, while one that does not auto-dismiss goes on to be shown.
        if (popupStack.Count >= 5)
        {
            if (!popupOrder.Contains(data))
            {
                popupOrder.Add(data);
                return;
            }
            else
            {
                if (data.autoDismiss)
                    return;
            }
        }
        GameObject temp = Instantiate(PopupSource);
        temp.SetActive(true);
        temp.transform.SetParent(gameObject.transform, false);

        bool isLoggingType = false;
        string nameA = "";
        string nameB = "";

        if (!string.IsNullOrEmpty(data.nameA))
        {
            // Enum.TryParse also accepts numeric strings such as "42", so IsDefined is checked as
            // well. Any name that is not a defined hero is shown as given.
            if (System.Enum.TryParse<MainMenuHeroScoll.Heroes>(data.nameA, out var parsedHero) &&
                System.Enum.IsDefined(typeof(MainMenuHeroScoll.Heroes), parsedHero))
            {
                nameA = GetLocalizedHeroName(parsedHero);
            }
            else
            {
                nameA = data.nameA;
            }
            isLoggingType = true;
        }

        if (!string.IsNullOrEmpty(data.nameB))
        {
            if (System.Enum.TryParse<MainMenuHeroScoll.Heroes>(data.nameB, out var parsedHero) &&
                System.Enum.IsDefined(typeof(MainMenuHeroScoll.Heroes), parsedHero))
            {
                nameB = GetLocalizedHeroName(parsedHero);
            }
            else
            {
                nameB = data.nameB;
            }
            isLoggingType = true;
        }

        // Both names are passed in one dictionary under the keys nameA and nameB. An unset name is
        // passed as an empty string.
        var replacements = new object[] { new Dictionary<string, string> { { "nameA", nameA }, { "nameB", nameB } } };


        if (!isLoggingType)

        {
            // Only the text before the first '*' is used, so keys that differ only after a '*' get
            // the same lookup key.
            gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", data.textKey.Split('*')[0], temp.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
        }

        else
        {
            gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", data.textKey.Split('*')[0], replacements, temp.transform.GetChild(2).GetComponent<TextMeshProUGUI>());
            temp.transform.GetChild(2).gameObject.SetActive(true);

            // Log toasts put the message in child 2 and a header in child 0. Any type other than
            // ability, including normal, gets the LOG_SPELL header.
            if (data.type == UI_Trial_Popup.loggingType.ability)
            {
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "LOG_ABILITY", temp.transform.GetChild(0).GetComponent<TextMeshProUGUI>());

            }
            else
            {
                gameObject.GetComponent<Text_Resrouces>().Get_String("TrialText", "LOG_SPELL", temp.transform.GetChild(0).GetComponent<TextMeshProUGUI>());

            }
        }


        // With the default startingIndex of -320 and two toasts already shown, the new toast goes
        // to y = -320 - 200 = -520.
        int popupPositionIndex = startingIndex + -100 * popupStack.Count;

        temp.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, popupPositionIndex);

        // The toast starts 20% larger and transparent, then settles to full size and opacity over
        // 0.5 s.
        temp.GetComponent<RectTransform>().localScale = new Vector3(1.2f, 1.2f, 1);
        temp.GetComponent<CanvasGroup>().alpha = 0;

        LeanTween.scale(temp.GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();
        LeanTween.alphaCanvas(temp.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();

        if (data.autoDismiss)
        {
            // The lambda captures the variable data, not a copy. If the key gets the counter
            // suffix below, the call 3 s later hides the suffixed entry.
            LeanTween.delayedCall(temp.transform.GetChild(0).gameObject, autoFadeTime, () =>
            {
                Hide_Popup(data.textKey);
            });
        }

        if (!popupStack.ContainsKey(data.textKey))
        {
            popupStack.Add(data.textKey, temp);
        }
        else
        {
            if (data.autoDismiss)
            {
                // Example: a second "KEY" shown while the first is still up, with uniqueIndex at
                // 3, is stored as "KEY3". Its text was already fetched with the unsuffixed key.
                data.textKey += uniqueIndex.ToString();

                popupStack.Add(data.textKey, temp);
            }
            else
            {
                Debug.LogWarning("Called multiples of the same non-auto dismiss popup to display at the same time.");
            }
        }

        // Queued entries that Restack displays are already in the list, so they are not added
        // twice.
        if (!popupOrder.Contains(data))
        {
            popupOrder.Add(data);
        }

        if (isLoggingType)
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_ToastLog", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        else
        {
            AudioControlSystem.PlayClip("event:/SFX_Trial/Astatos_Sfx_Trial_Toast", 0, -1, FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    /// <summary>
    /// A key that is not on screen is only removed from the queue, and every queued entry with that
    /// key goes. A shown toast fades and grows back to 1.2 scale over 0.3 s and is destroyed after
    /// 0.5 s. Its first matching entry then leaves popupOrder, and Restack closes the gap.
    /// </summary>
    public void Hide_Popup(string key)
    {
        GameObject pop;
        popupStack.TryGetValue(key, out pop);

        if (pop == null)
        {
            popupOrder.RemoveAll(content => content.textKey == key);
            return;
        }
        // Stops entrance or restack tweens on the toast so they do not override the fade-out.
        LeanTween.cancel(pop);
        LeanTween.alphaCanvas(pop.GetComponent<CanvasGroup>(), 0, .3f).setEaseOutExpo();
        LeanTween.scale(pop.GetComponent<RectTransform>(), new Vector3(1.2f, 1.2f, 1), .3f).setEaseOutExpo();

        LeanTween.delayedCall(pop, 0.5f, () =>
        {
            Destroy(pop);
        });
     
        int i = 0;
        for (; i < popupOrder.Count; i++)
        {
            if (popupOrder[i].textKey == key)
            {
                popupOrder.RemoveAt(i);
                break;
            }
        }
        popupStack.Remove(key);

        Restack();
    }

    /// <summary>
    /// Fades and destroys every shown toast and empties both collections, so queued toasts are
    /// dropped as well.
    /// </summary>
    public void Hide_All_Popups()
    {
        for (int i = 0; i < popupOrder.Count; i++)
        {
            if (popupStack.ContainsKey(popupOrder[i].textKey))
            {
                var pop = popupStack[popupOrder[i].textKey];

                LeanTween.cancel(pop);
                LeanTween.alphaCanvas(pop.GetComponent<CanvasGroup>(), 0, .3f).setEaseOutExpo();
                LeanTween.scale(pop.GetComponent<RectTransform>(), new Vector3(1.2f, 1.2f, 1), .3f).setEaseOutExpo();

                LeanTween.delayedCall(pop, 0.5f, () =>
                {
                    Destroy(pop);
                });
            }
        }
        popupStack.Clear();
        popupOrder.Clear();
        // Cancels any tween or delayed call attached to this object itself.
        LeanTween.cancel(gameObject);
    }

    /// <summary>
    /// Hides only toasts that do not auto-dismiss. Timed toasts and queued entries stay in place.
    /// </summary>
    public void Hide_Static_Popups()
    {

        // The loop walks backwards, so removing entry i does not shift the entries still to be
        // checked.
        for (int i = popupOrder.Count - 1; i >= 0; --i)
        {
            if (popupStack.ContainsKey(popupOrder[i].textKey))
            {
                if (!popupOrder[i].autoDismiss)
                {
                    var pop = popupStack[popupOrder[i].textKey];

                    LeanTween.cancel(pop);
                    LeanTween.alphaCanvas(pop.GetComponent<CanvasGroup>(), 0, .3f).setEaseOutExpo();
                    LeanTween.scale(pop.GetComponent<RectTransform>(), new Vector3(1.2f, 1.2f, 1), .3f).setEaseOutExpo();

                    LeanTween.delayedCall(pop, 0.5f, () =>
                    {
                        Destroy(pop);
                    });
                    popupStack.Remove(popupOrder[i].textKey);
                    popupOrder.Remove(popupOrder[i]);
                }
            }
        }
        Restack();
        LeanTween.cancel(gameObject);
    }

    /// <summary>
    /// Moves each toast on screen to its slot in list order, and shows queued toasts while fewer
    /// than five are on screen.
    /// </summary>
    void Restack()
    {
        // slot counts only shown toasts, so queued entries between them leave no gap.
        int slot = 0;
        for(int j = 0; j < popupOrder.Count; j++)
        {
            var KEY =  popupOrder[j].textKey;
            if (popupStack.ContainsKey(KEY))
            {
                var pop2 = popupStack[KEY];

                LeanTween.cancel(pop2);
                LeanTween.alphaCanvas(pop2.GetComponent<CanvasGroup>(), 1, 0.5f).setEaseOutExpo();
                LeanTween.scale(pop2.GetComponent<RectTransform>(), Vector3.one, 0.5f).setEaseOutExpo();
                LeanTween.moveY(pop2.GetComponent<RectTransform>(), startingIndex + -100 * slot, 0.5f).setEaseOutExpo();
                slot++;
            }
            else if ( popupStack.Count < 5)
            {
                Display_Popup(popupOrder[j]);
            }
        }
    }

    /// <summary>
    /// The cancel and Hide_All_Popups run before the delayed destroy is scheduled, because both
    /// cancel tweens on this object and would otherwise remove that call. The 0.6 s delay outlasts
    /// the toasts' own 0.5 s destroys.
    /// </summary>
    public void QuitPopup()
    {
        LeanTween.cancel(gameObject);
        Hide_All_Popups();

        LeanTween.delayedCall(gameObject, 0.6f, () =>
        {
            Destroy(gameObject);
        });
    }

    /// <summary>
    /// Reads the hero's name key from its hero data and returns the result of looking that key up
    /// in the HeroTextStrings table.
    /// </summary>
    private string GetLocalizedHeroName(MainMenuHeroScoll.Heroes result)
    {
        ExpansionPackObject expObj = Resource_Master.Get_Hero_Data(result);
        var heroLocalizedString = new LocalizedString("HeroTextStrings", expObj.heroNameKey);
        return heroLocalizedString.GetLocalizedString().Result;
    }
}
