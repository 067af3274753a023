/*
 * Copies the input field's text into the shared string data when setData is called.
 */
using UnityEngine;

public class TextInput_ToData : MonoBehaviour
{
    public TMPro.TMP_InputField f;
    public String_Data data;
    public void setData()
    {
        data.runtimeValue = f.text;
    }
}
