using UnityEngine;
using UnityEngine.U2D;


namespace story
{
    //An alternative location for functions that can be invoked using events (described in event documentation)
    public class Story_Sprite_Helper : MonoBehaviour
    {
        /// <summary>
        /// Sprite object kept as a field for use by event-driven helpers.
        /// </summary>
        public GameObject tempFadeSprite;

    }
}
