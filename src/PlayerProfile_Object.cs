using UnityEngine;
using UnityEngine.Events;

public class PlayerProfile_Object : MonoBehaviour
{
    public int id;
    public int imageId;
    public string profileName;
    public UnityEvent profileUpdate;
    public Sydavik_DataBase_System database;
    public Int_Data playerID;

    public Int_Data playerImage;
    public String_Data playerName;

    public void setName(string name)
    {
        Debug.LogError("This function is probably depreciated.");
        profileName = name;
        profileUpdate.Invoke();
    }

    public void setId(int id) 
    {
        Debug.LogError("This function is probably depreciated.");
        this.id = id;
        profileUpdate.Invoke();
    }
    public void setImage(int id)
    {
        Debug.LogError("This function is probably depreciated.");
        imageId = id;
        profileUpdate.Invoke();
    }

    public void getInfoForPlayerProfile()
    {
        Debug.LogError("This function is probably depreciated.");
        // Name and image are fetched by two coroutines that run at the same time, so either may
        // finish first.
        StartCoroutine(database.getUserName(playerID.runtimeValue.ToString(), playerName));
        StartCoroutine(database.getUserProfile(playerID.runtimeValue, playerImage));
    }
};



[System.Serializable]
public class BaseReference<T, T_DATA, T_CPY> where T : DataUnit<T_CPY, T_DATA> where T_CPY : CopyableType<T_DATA>
{
    // If use constant
    public bool UseConstant;

    // Constant Value
    public T_DATA constantValue;

    // Data object
    public T data;

    // Return constant or data
    public T_DATA value
    {
        get
        {
            // With UseConstant off, data must be set or reading throws.
            return UseConstant ? constantValue : data.runtimeValue;
        }
        set
        {
            if (UseConstant)
            {
                constantValue = value;
            }
            else
            {
                data.runtimeValue = value;
            }
        }
    }

};

// Stored player reference for our team so we can easily store it.

/// <summary>
/// Get an Int reference from Scriptable Data
/// 
/// Something odd is that you can create a reference to a constant value.
/// 
/// There is no need to create seperate object for this
/// </summary>
[System.Serializable]
public class Int_Reference : BaseReference<Int_Data, int, CopyableInt> { }

/// <summary>
/// Get a Player reference from Scriptable Data
/// 
/// Something odd is that you can create a reference to a constant value.
/// 
/// There is no need to create seperate object for this
/// </summary>
[System.Serializable]
public class Player_Reference : BaseReference<Player_Data, PlayerInfo, CopyablePlayer> { }

/// <summary>
/// Get a String reference from Scriptable Data
/// 
/// Something odd is that you can create a reference to a constant value.
/// 
/// There is no need to create seperate object for this
/// </summary>
[System.Serializable]
public class String_Reference : BaseReference<String_Data, string, CopyableString> { }
