/*
 * Appends chat lines to a text field as entries arrive in con.words, each shaped "id:text" and
 * shown with the sender's name from con.usernames. When that lookup throws, a coroutine posts the
 * id to the server, caches the returned name and appends the line then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class Test_ChatText : MonoBehaviour
{
    public MVP_TestConection con;

    public int count;
    public string webAddress = "https://203.0.113.10:8080/";
    public TextMeshProUGUI chatText;
    
    public void Update()
    {
        if (con.words.Count != count)
        {
            // With count 3 and 5 entries this starts at 3 and adds entries 3 and 4; if the list
            // shrank, only its last entry is added again, and an empty list adds nothing.
            int first = count < con.words.Count ? count : con.words.Count - 1;
            count = con.words.Count;
            for (int i = Math.Max(first, 0); i < count; i++)
            {
                // Only the text between the first and second colons reaches message[1].
                string[] message = con.words[i].Split(':');
                try
                {
                    chatText.text += con.usernames[int.Parse(message[0], CultureInfo.GetCultureInfo("en-US"))] + ":" + message[1] + "\n";
                }
                catch 
                {
                    StartCoroutine(getUserName(int.Parse(message[0], CultureInfo.GetCultureInfo("en-US")), message[1]));
                }
            }
       }
    }
    /// <summary>
    /// On a request error the line is not appended and only a warning is logged.
    /// </summary>
    IEnumerator getUserName(int Id, string text)
    {
        WWWForm form = new WWWForm();
        form.AddField("id", Id );
        WWW www = new WWW(webAddress + "getUsername.php", form);
        yield return www;
        while (!www.isDone && string.IsNullOrEmpty(www.error))
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(www.error))
        {
            con.usernames[Id] = www.text;
            chatText.text += con.usernames[Id] + ":" + text + "\n";
        }
        else
        {
            Debug.LogWarning(www.error);
        }
    }
}
