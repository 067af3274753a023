/*
 * Coroutines that swing an object's local scale or local position between start+Min and start+Max
 * for a set number of seconds, updating once per frame. roundTimer grows by deltaTime and gives
 * the interpolation fraction roundTimer*speed/roundTime, so one leg takes roundTime/speed seconds.
 * When the x component reaches the bound it is heading for, the value snaps to that bound, the
 * direction flips and roundTimer restarts. scaleAnimationOn only waits one frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_Animation_System : MonoBehaviour
{

    public IEnumerator scaleAnimationOn(GameObject obj, float scale, float speed)
    {
        yield return null;
    }

    public IEnumerator scaleAnimationTime(GameObject obj, Vector3 MaxScale, Vector3 MinScale, float speed, float time, float roundTime)
    {

        //For animation of biggening gradually and returning to be slightly smaller gradually

        float timer = 0;
        // scale is a direction flag: 1 grows toward MaxScale and -1 shrinks toward MinScale. It
        // starts at 1, so the first frame puts the object close to start plus MinScale.
        float scale = 1;
        float roundTimer = 0f;
        //set init vars
        Vector3 startScale = obj.transform.localScale;

        while (timer < time)
        {
            // Example: with roundTime 1 and speed 2 the fraction rises by 2 per second, so each
            // leg finishes in half a second. Fractions above 1 are clamped by Slerp.
            roundTimer += Time.deltaTime;
            //check if biggest
            if (obj.transform.localScale.x >= startScale.x + MaxScale.x && scale == 1)
            {
                //if so set to biggest
                obj.transform.localScale = startScale + MaxScale;
                //set up to smaller
                scale = -1;
                roundTimer = 0f;
            }
            //check if smallest
            else if (obj.transform.localScale.x <= startScale.x + MinScale.x && scale == -1)
            {
                //if so set to smallest
                scale = 1;
                roundTimer = 0;
                obj.transform.localScale = startScale + MinScale;
            }

            //slerp between scale
            if (scale == 1)
            {
                obj.transform.localScale =  Vector3.Slerp(startScale + MinScale, startScale + MaxScale, roundTimer * speed / roundTime);
            }
            else
            {
                obj.transform.localScale =  Vector3.Slerp(startScale + MaxScale, startScale + MinScale, roundTimer * speed / roundTime);
            }

            // The run ends after time seconds in whatever leg is under way, leaving the object
            // where it stopped.
            timer += Time.deltaTime;
            yield return null;
        }
    }


    /// <summary>
    /// Same back-and-forth as scaleAnimationTime, applied to localPosition with Lerp, which also
    /// clamps its fraction to the range 0 to 1.
    /// </summary>
    public IEnumerator panAnimationTime(GameObject obj, Vector3 Max, Vector3 Min, float speed, float time, float roundTime)
    {
        //For animation of type
        Vector3 startPos = obj.transform.localPosition;
        float timer = 0;
        float scale = 1;
        float roundTimer = 0;

        while (timer < time)
        {
            roundTimer += Time.deltaTime;
            //check if left
            if (obj.transform.localPosition.x >= startPos.x + Max.x && scale == 1)
            {
                obj.transform.localPosition = startPos + Max;
                scale = -1;
                roundTimer = 0;
            }
            else if (obj.transform.localPosition.x <= startPos.x + Min.x && scale == -1)
            {
                scale = 1;
                obj.transform.localPosition = startPos + Min;
                roundTimer = 0;
            }

            //lerp between pos
            if (scale == 1)
            {
                obj.transform.localPosition = Vector3.Lerp(startPos + Min, startPos + Max, roundTimer * speed / roundTime);
            }
            else
            {
                obj.transform.localPosition = Vector3.Lerp(startPos + Max, startPos + Min, roundTimer * speed / roundTime);
            }

            timer += Time.deltaTime;
            yield return null;

        }
    }


}
