/*
 * Tilts a UI card toward its direction of travel while canWobble is set. Each frame it measures
 * how fast the anchored position moves and aims a short eased local-rotation tween at a clamped
 * tilt.
 */
using UnityEngine;
using UnityEngine.UI;

public class Trial_Mat_Card_Wobble : MonoBehaviour
{
    public bool canWobble;
    private RectTransform currentRect;
    int tweenID;
    Vector2 lastPos;


    // Update is called once per frame
    void Update()
    {
        if (canWobble)
        {
            if(currentRect == null)
            {
                // The RectTransform is cached on the first wobbling frame. lastPos is set to the
                // current position here, so the first measured velocity is zero.
                currentRect = this.gameObject.GetComponent<RectTransform>();

                lastPos = currentRect.anchoredPosition;
            }
            // Velocity is in anchored units per second. It is forced to zero when the frame time
            // is zero, which avoids a division by zero.
            Vector3 velocity = Time.deltaTime > 0f ? (Vector3)((currentRect.anchoredPosition - lastPos) / Time.deltaTime) : Vector3.zero;
            lastPos = currentRect.anchoredPosition;

            Vector3 rotation = Vector3.zero;
            // Example: moving right at 140 units/s gives a y rotation of 10; at 420 units/s it
            // gives 30, which is clamped to 20.
            rotation.x += -velocity.y / 14.0f;
            rotation.y += velocity.x / 14.0f;
            rotation.x = Mathf.Clamp(rotation.x, -20.0f, 20.0f);
            rotation.y = Mathf.Clamp(rotation.y, -20.0f, 20.0f);

            // Cancelling and restarting the tween every frame keeps retargeting the tilt, so the
            // card eases back to zero once it stops moving.
            LeanTween.cancel(tweenID);
            tweenID = LeanTween.rotateLocal(currentRect.gameObject, rotation, 0.5f).setEaseOutExpo().id;
        }
    }
}
