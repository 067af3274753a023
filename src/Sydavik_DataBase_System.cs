/*
 * Posts HTTP forms to PHP scripts on two servers to check usernames, register and sign in users,
 * fetch user details and update a user's icon. Each request method is a coroutine, so it does
 * nothing unless run through StartCoroutine. It posts a WWWForm and waits for the reply. On
 * success it fires one of the UnityEvent pairs or writes the reply text into a shared data asset;
 * on a network error it only logs a warning and fires nothing. signIn keeps the credentials in
 * savedUser and savedPass and the resulting id in dataBaseID, and UpdateIcon later sends those
 * saved credentials, so a sign-in has to run before an icon update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class Sydavik_DataBase_System : MonoBehaviour
{
    /// <summary>
    /// Each success/failed pair is raised exclusively by the request methods below, and only when
    /// the request itself returned without a network error.
    /// </summary>
    [Header("Log in Process")]
    public UnityEngine.Events.UnityEvent LoginSuccess;
    public UnityEngine.Events.UnityEvent LoginFailed;

    [Header("Sign Up Process")]
    public UnityEngine.Events.UnityEvent CheckUsernameSuccess;
    public UnityEngine.Events.UnityEvent CheckUsernameFailed;
    public UnityEngine.Events.UnityEvent SignUpSucccess;
    public UnityEngine.Events.UnityEvent SignUpFailed;


    /// <summary>
    /// Holds the id parsed from a login reply; 0 is read as a failed login by both signIn and
    /// getId.
    /// </summary>
    public Int_Reference dataBaseID;

    /// <summary>
    /// Filled by signIn and read back by UpdateIcon, which has no credential parameters of its own.
    /// </summary>
    public String_Data savedPass;
    public String_Data savedUser;

    /// <summary>
    /// Receives raw reply text, through .value in the username and sign-up methods and through
    /// .data.runtimeValue in signIn and the first getUser overload.
    /// </summary>
    public String_Reference lastDataString;
    public string webAddress = "https://203.0.113.10/";
    public string profileAddress = "https://203.0.113.20:8080/";



    #region Check Username

    //checks inputed username if it exists 
    public IEnumerator CheckUsername(string username)
    {
        //uses php to connect to a database and checkk inputed username
        WWWForm form = new WWWForm();
        form.AddField("username", username);
        WWW www = new WWW(webAddress + "NewUser.php", form);

        // Yielding the request suspends the coroutine; the loop after it keeps yielding one frame
        // at a time while the request is unfinished and has no error.
        yield return www;

        while (www.isDone == false && string.IsNullOrEmpty(www.error) == true)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.text);
            // Any reply without the "User Already Exists" phrase counts as success, including an
            // empty reply.
            if (textDecipher(www.text) == "UserExists")
            {
                CheckUsernameFailed.Invoke();
            }
            else
            {
                CheckUsernameSuccess.Invoke();
            }
            // The reply is stored after the event fires, so listeners of either event do not yet
            // see this reply in lastDataString.
            lastDataString.value = www.text;
        }
        else
        {
            Debug.LogWarning(www.error);
        }
    }

    #endregion

    #region SignUp

    //signsUp user, returns string from database
    public IEnumerator signUpUser(string username, string password)
    {
        // uses php script to adds infromation to database
        WWWForm form = new WWWForm();
        form.AddField("username", username);
        form.AddField("password", password);
        // Uses the same script as CheckUsername, with the password field added.
        WWW www = new WWW(webAddress + "NewUser.php", form);
        yield return www;

        while (www.isDone == false && string.IsNullOrEmpty(www.error) == true)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.text);
            if (textDecipher(www.text) == "UserExists")
            {
                SignUpFailed.Invoke();
            }
            else
            {
                SignUpSucccess.Invoke();
            }
            lastDataString.value = www.text;
        }
        else
        {
            Debug.LogWarning(www.error);
        }
    }
    #endregion

    #region Login

    //get user info by id
    //returns string that has username,iconName, iconUnlocked Count
    public IEnumerator getUser(int id)
    {
        //calls php  getUserByID.php for infromation
        WWWForm form = new WWWForm();
        form.AddField("id", id);
        WWW www = new WWW(webAddress + "GetUserByID.php", form);
        yield return www;

        while (www.isDone == false && string.IsNullOrEmpty(www.error) == true)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.text);
            // Whatever text the server sends is stored unparsed, including an empty reply.
            lastDataString.data.runtimeValue = www.text;
        }
        else
        {
            Debug.LogWarning(www.error);
        }
    }
    /// <summary>
    /// Same request as the overload above, but the reply goes into the caller's String_Data instead
    /// of lastDataString.
    /// </summary>
    public IEnumerator getUser(int id,String_Data outPut)
    {
        //calls php  getUserByID.php for infromation
        WWWForm form = new WWWForm();
        form.AddField("id", id);
        WWW www = new WWW(webAddress + "GetUserByID.php", form);
        yield return www;

        while (www.isDone == false && string.IsNullOrEmpty(www.error) == true)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.text);
            outPut.runtimeValue = www.text;
        }
        else
        {
            Debug.LogWarning(www.error);
        }
    }



    // connects to php script "LoginUser.php" to see if user and pass is correct returns id  as a int as a string
    public IEnumerator signIn(string username, string password)
    {
        // Saved before the request is sent, so the credentials stay stored even when the login
        // fails.
        savedUser.runtimeValue = username;
        savedPass.runtimeValue = password;
        //connects respected php file to return a string infromation
        WWWForm form = new WWWForm();
        form.AddField("username", username);
        form.AddField("password", password);
        WWW www = new WWW(webAddress + "LoginUser.php", form);
        yield return www;

        while (www.isDone == false && string.IsNullOrEmpty(www.error) == true)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(www.error))
        {
            lastDataString.data.runtimeValue = www.text;
            // Only the text before the first comma is parsed: a reply of "42,..." sets the id to
            // 42, while a non-numeric reply makes TryParse write 0.
            int.TryParse(www.text.Split(',')[0], out dataBaseID.data.runtimeValue);

            // A zero id, whether sent by the server or produced by a failed parse, takes the
            // failure path.
            if (dataBaseID.data.runtimeValue == 0)
            {
                Debug.Log("Login Failed");
                LoginFailed.Invoke();
            }
            else
            {
                Debug.Log("Login Success");
                LoginSuccess.Invoke();
            }
        }
        else
        {
            Debug.LogWarning(www.error);
        }
    }
    #endregion



    public IEnumerator UpdateIcon(string IconName)
    {
        WWWForm form = new WWWForm();
        // The credentials come from the last signIn call; without one, these fields carry whatever
        // the data assets already hold.
        form.AddField("username", savedUser.runtimeValue);
        form.AddField("password", savedPass.runtimeValue);
        Debug.Log("Send Icon of: " + IconName);
        form.AddField("NewICON", IconName);
        WWW www = new WWW(webAddress + "UpdateIcon.php", form);
        yield return www;

        while (www.isDone == false && string.IsNullOrEmpty(www.error) == true)
        {
            yield return null;
        }
        if (string.IsNullOrEmpty(www.error))
        {
            Debug.Log("Icon Updated on Database");
            Debug.Log(www.text);
        }
        else
        {
            Debug.LogWarning(www.error);
        }


    }

    public void updateIconCall(String_Data data)
    {
        Debug.Log("Start update to database of Icon");
        // A void method that can be called where a coroutine cannot be started directly; it passes
        // the current runtime value of the given data.
        StartCoroutine(UpdateIcon(data.runtimeValue));
    }
    public IEnumerator getUserName(string Id, String_Data output)
    {
        //calls php  getUsername.php for infromation
        WWWForm form = new WWWForm();
        form.AddField("id", Id);
        // This and the next two methods go to profileAddress, not webAddress.
        WWW www = new WWW(profileAddress + "getUsername.php", form);
        yield return www;

        while (www.isDone == false && string.IsNullOrEmpty(www.error) == true)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.text);
            output.runtimeValue = www.text;
        }
        else
        {
            Debug.LogWarning(www.error);
        }
    }

    //gets uset profile with Id
    public IEnumerator getUserProfile(int i, Int_Data output)
    {

        //calls php  file "getUserIcon.php" for user info

        WWWForm form = new WWWForm();
        form.AddField("id", i);
        WWW www = new WWW(profileAddress + "getUserIcon.php", form);
        yield return www;

        while (www.isDone == false && string.IsNullOrEmpty(www.error) == true)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.text);
            // Parsed with en-US number rules; a reply that is not a whole number makes int.Parse
            // throw, which ends the coroutine without setting the output.
            output.runtimeValue = int.Parse(www.text, new System.Globalization.CultureInfo("en-US"));
        }
        else
        {
            Debug.LogWarning(www.error);
        }
    }

    //gets user id using user and password
    public IEnumerator getId(string username, string password)
    {
        //calls php "login.php" gettin a int as a string
        WWWForm form = new WWWForm();
        // This script expects the field names "user" and "pwd", unlike LoginUser.php.
        form.AddField("user", username);
        form.AddField("pwd", password);
        WWW www = new WWW(profileAddress + "login.php", form);
        yield return www;

        while (www.isDone == false && string.IsNullOrEmpty(www.error) == true)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(www.error))
        {
            // The whole reply is parsed, not a comma-separated first field; a non-numeric reply
            // gives 0 and so fires LoginFailed.
            int.TryParse(www.text, out dataBaseID.data.runtimeValue);

            if (dataBaseID.data.runtimeValue == 0)
            {
                LoginFailed.Invoke();
            }
            else
            {
                LoginSuccess.Invoke();
            }
        }
        else
        {
            Debug.LogWarning(www.error);
        }
    }

    //deciphers text
    public string textDecipher(string text)
    {
        // Maps a reply containing "User Already Exists" to "UserExists" and every other reply to
        // "N/A", so callers compare only against "UserExists".
        string output = "N/A";

        if (text.Contains("User Already Exists"))
        {
            output = "UserExists";
        }

        return output;
    }
}
