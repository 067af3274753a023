using UnityEngine;

public class SlowSpin : MonoBehaviour {
    public Vector3 spin;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // spin is degrees per second on each axis, independent of frame rate.
        this.transform.Rotate(spin*Time.deltaTime);
    }
}
