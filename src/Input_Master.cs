/*
 * A persistent singleton that answers per-frame keyboard and left-mouse queries for menus and
 * story scenes. The first instance survives scene loads and later copies destroy themselves, so
 * callers reach it through Input_Master.instance.
 */
using UnityEngine;

public class Input_Master : MonoBehaviour
{
    public enum ControlType { AUTO, PC, Touch, ControllerPS, ControllerNX, ControllerXB };

    public static Input_Master instance;
    public ControlType inputType;


    void Awake()
    {
        if (instance == null) {
            instance = this;
            DontDestroyOnLoad(gameObject);
            UpdpateInputType(ControlType.PC); 
        }
        else if (instance != this) {
            Destroy(gameObject);
        }
    }

    public void UpdpateInputType(ControlType type) {
        if (type != ControlType.AUTO) { inputType = ControlType.PC; }
        else { 
            inputType = type; 
        }
    }
    
    public bool GetSelectButton() {
        // Checks that use GetKeyDown are true only on the frame the key is pressed, so holding the
        // key does not repeat them.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Space)) {
            return true;
        }
        return false;
    }

    public bool GetCancelButton() {
        if (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Escape)) {
            return true;
        }
        return false;
    }
    public bool GetMouseDown() {
        if (Input.GetMouseButtonDown(0)) {
            return true;
        }
        return false;
    }
    public bool GetMouseButtonUP() {
        if (Input.GetMouseButtonUp(0)) {
            return true;
        }
        return false;
    }
    public bool GetLeftButton() {
        // A is also read by Story_Auto_Button_Down, so both report true on the same frame.
        if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A)) {
            return true;
        }
        return false;
    }

    public bool GetRightButton() {
        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D)) {
            return true;
        }
        return false;
    }

    public bool GetUpButton() {
        if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W)) {
            return true;
        }
        return false;
    }

    public bool GetDownButton() {
        // S is also read by the three story skip checks, so a press reports in both places.
        if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.S)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Skip offers down, up and held variants, so a caller can act on the press, on the release, or
    /// on every frame while the key is held.
    /// </summary>
    public bool Story_Skip_Button_Down() {
        if (Input.GetKeyDown(KeyCode.S)) {
            return true;
        }
        return false;
    }

    public bool Story_Skip_Button_Up() {
        if (Input.GetKeyUp(KeyCode.S)) {
            return true;
        }
        return false;
    }

    public bool Story_Skip_Button_Held() {
        if (Input.GetKey(KeyCode.S)) {
            return true;
        }
        return false;
    }

    public bool Story_Auto_Button_Down() {
        if (Input.GetKeyDown(KeyCode.A)) {
            return true;
        }
        return false;
    }
}
