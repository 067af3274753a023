/*
 * Loads a sprite from Resources/PlayerPortraits named by an Int_Data value, and reloads it
 * whenever that value changes while liveCheck is on.
 */
using UnityEngine;
using UnityEngine.UI;

public class Ui_Image_Updator : MonoBehaviour
{
    public Int_Data imageId;
    public Image imageObject;
    public bool liveCheck = true;
    /// <summary>
    /// Starts at -1 so it differs from any non-negative ID and the first Update loads the sprite.
    /// For example, a value of 3 loads PlayerPortraits/3.
    /// </summary>
    private int loaded = -1;

    public void loadImage()
    {
        loaded = imageId.runtimeValue;
        imageObject.sprite = Resources.Load<Sprite>("PlayerPortraits/" + imageId.runtimeValue);
        print("Img Loaded: " + loaded);
    }

    // Update is called once per frame
    public void Update()
    {
        if (liveCheck && loaded != imageId.runtimeValue)
        {
            loadImage();
        }
    }
}
