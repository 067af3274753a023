/*
 * Slides its object between two world positions. Start snaps it to OffPos, and TurnOn or TurnOff
 * sets On and restarts a coroutine that eases toward the matching point, while setPosA and setPosB
 * record the current position as OnPos or OffPos.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Slideing_UI : MonoBehaviour
{
    public Vector3 OnPos;
    public Vector3 OffPos;

    public bool On;
    public float animationDistance;
    public float animationSpeed;
    // Start is called before the first frame update
    void Start()
    {
        this.transform.position = OffPos;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void TurnOn()
    {
        On = true;
        // Stopping first leaves only one slide running, so reversing midway starts from wherever
        // the object currently is.
        StopAllCoroutines();
        StartCoroutine(moveing());
    }

    public void TurnOff()
    {
        On = false;
        StopAllCoroutines();
        StartCoroutine(moveing());
    }

    IEnumerator moveing()
    {
        Debug.Log("starting animation");
        float timepassed = 0;
        if (On)
        {
            while (Vector3.Distance(transform.position,OnPos) > animationDistance)
            {
                // Lerp starts from the current position with a growing factor, so each frame
                // covers a larger share of the remaining gap. With animationSpeed 1, after 0.5 s
                // every frame moves half of what remains, and at 1 s the object reaches the
                // target. The loop ends once it is within animationDistance, and the line after it
                // snaps the object exactly into place.
                transform.position = Vector3.Lerp(transform.position, OnPos, timepassed/animationSpeed);
                timepassed += Time.deltaTime;
                yield return null;
            }
            transform.position = OnPos;
        }
        else
        {
            while (Vector3.Distance(transform.position,OffPos) > animationDistance)
            {
                transform.position = Vector3.Lerp(transform.position, OffPos, timepassed/animationSpeed);
                timepassed += Time.deltaTime;
                yield return null;
            }
            transform.position = OffPos;

        }  

    }

    public void setPosA()
    {
        OnPos = this.transform.position;
    }

    public void setPosB()
    {
        OffPos = this.transform.position;
    }
}
