using UnityEngine;

/// <summary>
/// Holds a render texture and material; Start and Update do nothing.
/// </summary>
public class DepthNoramlFeature : MonoBehaviour
{
    public RenderTexture mainCam;

    public Material mat;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
