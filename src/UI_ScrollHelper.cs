using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class UI_ScrollHelper : MonoBehaviour
{
    /// <summary>
    /// Fixed scroll values per platform; Start does not apply them.
    /// </summary>
    public const float win = 500f;
    public const float mac = 5f;
    public const float mobile = 1f;

    // Start is called before the first frame update
    void Start()
    {
    }
}
