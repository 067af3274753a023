/*
 * Keeps one game value in sync with other players as "id$value" text. Setting data locally sends
 * the value through packetMaker as ReceiveGameData. Incoming text arrives through reciveData and
 * setData, is ignored unless its ID matches dataID, and is parsed by dataType. outsideChange is
 * set during that assignment so the value is not sent back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class New_SOLTERIO_WebData : MonoBehaviour
{
    public PacketMaker packetMaker;
    public DataTypes dataType;
    public int dataID;
    
    private System.Object _data;

    /// <summary>
    /// True only while setData assigns a value from the server, so the setter doesn't send it
    /// again.
    /// </summary>
    private bool outsideChange = false;
    
    public UnityEvent OnDataRecived, OnDataUpdated;
    
    /// <summary>
    /// The setter stores the value, raises OnDataUpdated, then sends it unless outsideChange is
    /// set.
    /// </summary>
    public object data
    {
        get {return _data;}
        set
        {
            _data = value;
            OnDataUpdated?.Invoke();
            if (!outsideChange)//if the data was changed local, then we should send to the server
            {
                Debug.Log("I am sending data to other players.");
                sendData(); 
            }
            else//if the data was changed from server then do nothing
            {
                Debug.Log("I am receiving data from other players.");
            }
        }
    }

    public void reciveData(System.Object o)
    {
        setData(o);
    }

    public void setInt(int i)
    {
        this.data = i;
    }

    public void SendIntRef(Int_Data i)
    {
        this.data = i.runtimeValue;
    }

    /// <summary>
    /// For example "2$3.5" with dataID 2 and Float stores 3.5; for IntLists "4$1$x$3" gives [1, 3],
    /// skipping items that aren't integers.
    /// </summary>
    public void setData(System.Object o)
    {
        outsideChange = true;
        string[] innerData = ((string)o).Split('$');
        if (int.Parse(innerData[0], CultureInfo.GetCultureInfo("en-US")) == dataID)
        {
            if (dataType == DataTypes.Int)
            {
                this.data = int.Parse(innerData[1], CultureInfo.GetCultureInfo("en-US"));
            }else if (this.dataType == DataTypes.Float)
            {
                this.data = float.Parse(innerData[1], CultureInfo.GetCultureInfo("en-US"));
            }else if (dataType == DataTypes.String)
            {
                this.data = innerData[1];
            }else if (dataType == DataTypes.IntLists)
            {
                List<int> p = new List<int>();
                int x = 0;
                for (int i = 1; i < innerData.Length; i++)
                {
                    if (int.TryParse(innerData[i], out x))
                    {
                        p.Add(x);
                    }
                }
                data = p;
            }
            // Cleared before OnDataRecived so that a listener's changes are sent to the server.
            outsideChange = false;
            OnDataRecived.Invoke();
        }

        // Also cleared when the ID doesn't match.
        outsideChange = false;
    }

    /// <summary>
    /// T must match the stored type, for example int for Int data.
    /// </summary>
    public T getData<T>()
    {
        return (T)data;
    }
    
    /// <summary>
    /// Packs data into a string and uses the packet maker to store the data to send to the server.
    /// </summary>
    public void sendData()
    {
        string tempString = dataID + "$";
        if (this.dataType == DataTypes.Float)
        {
            tempString += ((float) data).ToString();
        }else if (this.dataType == DataTypes.Int)
        {
            tempString += ((int) data).ToString();
        }else if (this.dataType == DataTypes.String)
        {
            tempString += ((String) data);
        }else if (dataType == DataTypes.IntLists)
        {
            // IntLists drops the trailing "$" and adds "$"+item for each item, so ID 4 with [1, 3]
            // gives "4$1$3" and an empty list gives "4".
            tempString = tempString.Substring(0, tempString.Length-1);
            foreach (var x in (List<int>) data)
            {
                tempString += "$" + x;
            }
        }

        if (packetMaker != null)
        {
            packetMaker.makePacket(PacketType.ReceiveGameData, tempString);
        }
        else
        {
            Debug.LogError("WebData not linked to any packet makeing System");
        }
    }


  
}
