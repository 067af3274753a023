/*
 * Keeps one value in sync with the server through MVP_TestConection game-data messages, identified
 * by dataID and written as text such as "5$12", or "5$1$2$3" for int lists. Assigning data raises
 * OnDataUpdated and sends the value. Incoming messages go through setData, which ignores other IDs
 * and sets outsideChange so a received value is not sent back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ink.Parsed;
using UnityEngine;
using UnityEngine.Events;

public class SOLTERIO_WebData : MonoBehaviour
{
    public MVP_TestConection connection;
    public DataTypes dataType;
    public int dataID;
    /// <summary>
    /// True only while setData is assigning data. This stops the setter from echoing a received
    /// value back to the server.
    /// </summary>
    private bool outsideChange = false;
    private object _data;
    public object data
    {
        get { return _data; }
        set
        {
            _data = value;
            OnDataUpdated?.Invoke();
            if (!outsideChange)
            {
                sendData();
            }

        }
    }

    public UnityEvent OnDataRecived;
    public UnityEvent OnDataUpdated;

    // Start is called before the first frame update
    void Start()
    {
        connection = MVP_TestConection.mainClientInterface;
        if(connection != null)
        {
            connection.OnDataRecived.AddListener(reciveData);
        }
    
    }

    void reciveData(object o)
    {
        setData(o);
    }

    void setData(object o)
    {
        outsideChange = true;
        string sMessage = (string)o;
        string[] cut = sMessage.Split('$');
        // A message for another dataID leaves data untouched and raises no event. A non-numeric
        // first field makes int.Parse throw a FormatException.
        if (int.Parse(cut[0], new CultureInfo("en-US"))==dataID)
        {
            if (dataType ==DataTypes.Int)
            {
                data = int.Parse(cut[1], new CultureInfo("en-US"));
            }
            else if (dataType == DataTypes.Float)
            {
                data = float.Parse(cut[1], new CultureInfo("en-US"));
            }
            else if (dataType == DataTypes.String)
            {
                data = cut[1];
            }
            else if(dataType == DataTypes.IntLists)
            {
                Debug.Log("data processing begins" + sMessage);
                List<int> intList = new List<int>();
                int carry = 0;
                // Every field after the ID is tried as an int, and fields that are not numbers are
                // skipped. For example, "5$3$x$7" gives [3, 7].
                for(int i = 1; i < cut.Length; i++)
                {
                    if(int.TryParse(cut[i], out carry))
                    {
                        intList.Add(carry);
                    }
                }
                Debug.Log("Cards: " + intList.Count);

                data = intList;
            }

            OnDataRecived.Invoke();
        }
        outsideChange = false;
    }

    /// <summary>
    /// The cast unboxes, so T must be the exact stored type. An Int field holds a boxed int, so
    /// getData&lt;float&gt;() throws InvalidCastException.
    /// </summary>
    public T getData<T>()
    {
        return (T)data;
    }

    public void sendData()
    {
        Debug.Log("Web data sending: " + dataID);
        string toSend = dataID.ToString() + "$"; 
        if (dataType == DataTypes.Float)
        {
            toSend += ((float)data).ToString();
        }
        else if (dataType == DataTypes.Int)
        {
            toSend += ((int)data).ToString();
        }
        else if(dataType == DataTypes.String)
        {
            toSend += ((string)data);
        }
        else if (dataType == DataTypes.IntLists)
        {
            // The trailing "$" is dropped because each element adds its own. For example, ID 7
            // with [3, 5] sends "7$3$5", and an empty list sends just "7".
            toSend = toSend.Substring(0,toSend.Length-1);
            List<int> newData = (List<int>)data;
            foreach (int temp in newData)
            {
                toSend += "$" + temp;
            }
        }

        if (connection == null)
        {
            connection = MVP_TestConection.mainClientInterface;
        }
        connection.SendGameData(toSend);
    }
}
