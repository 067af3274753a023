/*
 * Logs a user in or signs them up by posting the trimmed text of two TextMeshPro fields to PHP
 * endpoints under webAddress. A login reply is raised through IdFeteched to CheckResponse, which
 * Start subscribes. Any reply other than the failure text is parsed as the user's id and passed to
 * con, which is then told to connect. After that, UserConnected fires and page is hidden. Sign-up
 * replies are only logged.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using TMPro;
using UnityEngine.Events;

public class DataBase_MVP : MonoBehaviour
{
    public TextMeshProUGUI username;
    public TextMeshProUGUI password;
    public int Id;
    public string webAddress = "https://203.0.113.10:8080/";

    //What you will use to determine whare to take the player after the connect screen
    public UnityEvent UserConnected;

    private void Start()
    {
        // getId raises IdFeteched directly, so this subscription must be in place before login
        // runs, or raising the event throws NullReferenceException.
        IdFeteched += new PlayerIdfeteched(CheckResponse);
    }
    private void Update() { }

    public void login()
    {
        StartCoroutine(getId());
    }
    public void signUp()
    {
        StartCoroutine(signUpUser());
    }

    public IEnumerator getId()
    {
        WWWForm form = new WWWForm();
        // Drops the last character of each field's text, so "abc?" is sent as "abc". Empty text
        // gives a length of -1, and Substring throws.
        form.AddField("user", username.text.Substring(0, username.text.Length - 1));
        form.AddField("pwd", password.text.Substring(0, password.text.Length - 1));

        WWW www = new WWW(webAddress + "login.php", form);

        yield return www;
        while (!www.isDone && string.IsNullOrEmpty(www.error)) { yield return null; }

        if (string.IsNullOrEmpty(www.error))
        {
            IdFeteched(www.text);
        }
        else
        {
            Debug.LogWarning(www.error);
        }
    }
    public IEnumerator signUpUser()
    {
        WWWForm form = new WWWForm();
        form.AddField("user", username.text.Substring(0, username.text.Length - 1));
        form.AddField("pwd", password.text.Substring(0, password.text.Length - 1));

        WWW www = new WWW(webAddress + "signUp.php", form);

        yield return www;
        while (!www.isDone && string.IsNullOrEmpty(www.error)) { yield return null; }

        if (string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.text);
        }
        else
        {
            Debug.LogWarning(www.error);
        }
    }

    public void CheckResponse(string s)
    {
        if (!s.Equals("Login Failed"))
        {
            // A reply that is not an integer in en-US form makes Parse throw, which skips the
            // connect and UI steps below.
            Id = int.Parse(s, new CultureInfo("en-US"));
            Debug.Log(Id);
            
            con.myID = Id;
            con.Connect();

            UserConnected.Invoke();
            page.SetActive(false);
        }
    }

    public delegate void PlayerIdfeteched(string id);

    public event PlayerIdfeteched IdFeteched;

    public GameObject page;

    public bool soketWeaver;
    public MVP_TestConection con;
}
