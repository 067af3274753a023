using UnityEngine;

public class Int_Sprite : MonoBehaviour
{
    public Int_Reference myInt;
    public SpriteRenderer mySpriteRenderer;
    public Sprite[] numbers;
    /// <summary>
    /// Starts at -1 so the first valid value always sets a sprite.
    /// </summary>
    int activeInt = -1;
    // Start is called before the first frame update
    void Start()
    {
        mySpriteRenderer = GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        // Changes the sprite only when the value changes. Values at or above numbers.Length are
        // skipped, and the last sprite stays shown.
        if (activeInt != myInt.value && myInt.value < numbers.Length)
        {
            mySpriteRenderer.sprite = numbers[myInt.value]; activeInt = myInt.value;
        }
    }
}
