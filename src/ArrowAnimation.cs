/*
 * Loops a UI element back and forth along one local axis. Out tweens it away from its starting
 * local position by magnitude, and In tweens it back; each tween's completion starts the other, so
 * the loop runs until the tweens are cancelled.
 */
using UnityEngine;

public class ArrowAnimation : MonoBehaviour
{
    /// <summary>
    /// Captured once in Awake. Both the outward target and the return point are measured from it.
    /// </summary>
    private Vector3 position;
    public enum direction { x_pos, x_neg, y_pos, y_neg }
    public direction dir;
    public float magnitude;

    private void Awake()
    {
        position = gameObject.GetComponent<RectTransform>().localPosition;
    }
    void OnEnable()
    {
        Out();
    }

    private void Out()
    {
        // Clears any tween still running on this object, such as one from an earlier enable, so
        // two loops don't fight over the position.
        LeanTween.cancel(gameObject);
        switch (dir)
        {
            case direction.x_pos:
                LeanTween.moveLocalX(gameObject, position.x + magnitude, 1.0f).setEaseInOutSine().setOnComplete(In);
                break;
            case direction.x_neg:
                LeanTween.moveLocalX(gameObject, position.x - magnitude, 1.0f).setEaseInOutSine().setOnComplete(In);
                break;
            case direction.y_pos:
                LeanTween.moveLocalY(gameObject, position.y + magnitude, 1.0f).setEaseInOutSine().setOnComplete(In);
                break;
            case direction.y_neg:
                LeanTween.moveLocalY(gameObject, position.y - magnitude, 1.0f).setEaseInOutSine().setOnComplete(In);
                break;
        }
    }

    private void In()
    {
        LeanTween.moveLocal(gameObject, position, 1.0f).setEaseInOutSine().setOnComplete(Out);
    }

    void OnDisable()
    {
        // Snaps back to the captured position so the next enable starts the cycle from the rest
        // point.
        gameObject.GetComponent<RectTransform>().localPosition = position;
    }
}
