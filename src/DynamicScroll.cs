/*
 * Resizes a scroll content panel's width to fit its active children and keeps the panel's height.
 */
using UnityEngine;
using TMPro;

public class DynamicScroll : MonoBehaviour
{
    public GameObject content;

    public float gapSpace;

    private void Start()
    {
        updateContentSpace();
    }

    private void Update() { }

    //Called when ever adding or removing objects from display
    public void updateContentSpace()
    {
        // Only children active in the hierarchy count. Each adds its width plus one gap, and one
        // more gap is added at the end. For example, two 100-wide children with gap 10 give
        // 100+10+100+10+10 = 230.
        float xValue = 0;

        foreach (Transform child in content.transform)
        {
            if (child.gameObject.activeInHierarchy)
            {
                xValue += child.GetComponent<RectTransform>().sizeDelta.x;
                xValue += gapSpace;
            }
        }
        xValue += gapSpace;

        content.GetComponent<RectTransform>().sizeDelta = new Vector2(xValue, content.GetComponent<RectTransform>().sizeDelta.y);
    }
}
