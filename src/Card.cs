/*
 * Declares an empty MonoBehaviour component that adds no fields or behavior.
 */
using UnityEngine;

public class Card : MonoBehaviour
{
    
}
