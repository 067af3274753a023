using UnityEngine;

/// <summary>
/// Holds only a client reference, and Start and Update are empty.
/// </summary>
public class Web_Core_Interface : MonoBehaviour
{
    public Sydavik_Client_System webClient;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
