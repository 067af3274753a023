using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Test_PHP : MonoBehaviour
{
    public string webAddress = "https://203.0.113.10/";
    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(getUserName("1")); // For testing only
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    IEnumerator getUserName(string Id) //for debug only
    {
        WWWForm form = new WWWForm();
        form.AddField("id", Id);

        // WWW is a legacy Unity API. The request posts the form with the given id.
        WWW www = new WWW(webAddress + "GetUserByID.php", form);

        yield return www;

        // Keeps waiting until the request finishes or reports an error.
        while (!www.isDone && string.IsNullOrEmpty(www.error))
        {
            yield return null;
        }
        if (string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.text);
        }
        else
        {
            Debug.LogWarning(www.error);
        }
    }
}
