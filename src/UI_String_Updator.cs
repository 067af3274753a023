/*
 * Copies the runtimeValue of a String_Data asset into a TextMeshPro label, and finds the label on
 * the same GameObject if none is assigned.
 */
using UnityEngine;
using TMPro;

public class UI_String_Updator : MonoBehaviour
{
    public String_Data stringData;
    public TextMeshProUGUI textObj;
    public bool liveCheck = true;

     public void Start()
    {
        if (textObj == null)
        {
            textObj = GetComponent<TextMeshProUGUI>();
        }
    }
    public void updateText()
    {       
        textObj.text = stringData.runtimeValue;
    }


    // Update is called once per frame
    public void Update()
    {
        // With liveCheck off, the text only changes when updateText is called.
        if (liveCheck && textObj.text != stringData.runtimeValue)
        {
            textObj.text = stringData.runtimeValue;
        }
    }
}
