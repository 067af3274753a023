using UnityEngine;

public class Sprite_HoverOver_MouseOverActivate : MonoBehaviour
{
    // Activates the objects while the mouse is over this sprite and deactivates them when it leaves
    public GameObject[] HoverOver;

    void OnMouseEnter()
    {
        // Mouse events on a sprite need a collider on this object.
        foreach(GameObject obj in HoverOver)
        {
            obj.SetActive(true);
        }
    }

    void OnMouseExit()
    {
        foreach (GameObject obj in HoverOver)
        {
            obj.SetActive(false);
        }
    }
}
