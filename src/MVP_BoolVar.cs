/*
 * Component holding a single public bool, VarBool, with no behavior.
 */
using UnityEngine;

public class MVP_BoolVar : MonoBehaviour
{
    public bool VarBool;
}
