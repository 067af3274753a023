/*
 * Looks up localized strings by table and key through Unity Localization and writes each one into
 * a TextMeshPro label once the asynchronous lookup finishes. Both Get_String overloads build a
 * LocalizedString and pass it to the Wait_For_String coroutine; the second overload attaches
 * format arguments first. When fade is set, the label's CanvasGroup is tweened to full opacity.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

public class Text_Resrouces : MonoBehaviour
{
    public void Get_String(string table, string key, TextMeshProUGUI text, bool fade = false)
    {
        LocalizedString m_string = new LocalizedString();
        m_string.TableReference = table;
        m_string.TableEntryReference = key;
        // A coroutine cannot run on an inactive GameObject, so the request is dropped and the
        // label keeps its old text.
        if (this.gameObject.activeInHierarchy)
        {
            StartCoroutine(Wait_For_String(m_string, text, fade));
        }
    }

    public void Get_String(string table, string key, object[] argumentDicts, TextMeshProUGUI text, bool fade = false)
    {
        LocalizedString m_string = GetLocalizedStringWithArguments(table, key, argumentDicts);
        if (this.gameObject.activeInHierarchy)
        {
            StartCoroutine(Wait_For_String(m_string, text, fade));
        }
    }

    public LocalizedString GetLocalizedStringWithArguments(string table, string key, object[] argumentDicts)
    {
        LocalizedString localizedStringWithArguments = new LocalizedString(table, key) { Arguments = argumentDicts};
        return localizedStringWithArguments;
    }

    IEnumerator Wait_For_String(LocalizedString m_string, TextMeshProUGUI text, bool fade)
    {
        // GetLocalizedString returns an asynchronous operation, and it is polled once per frame
        // until it is done, so the label changes only when the result is ready.
        var localizedText = m_string.GetLocalizedString();
        while (!localizedText.IsDone)
            yield return null;
        text.text = localizedText.Result;
        // The fade needs a CanvasGroup on the label itself; without one, the text is set and no
        // tween runs.
        if (fade)
        {
            CanvasGroup m_CanvasGroup;
            text.TryGetComponent<CanvasGroup>(out m_CanvasGroup);
            if (m_CanvasGroup != null)
            {
                LeanTween.alphaCanvas(m_CanvasGroup, 1.0f, 0.2f).setEaseOutExpo();
            }
        }
    }
    public class StringUnityEvent : UnityEvent<string>
    {
    }
}
