/*
 * On Start, reflection finds a public method named test on the first listed system and calls it
 * with a null argument array.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class System_Tracker : MonoBehaviour
{
    public List<MonoBehaviour> systems;
    // Start is called before the first frame update
    void Start()
    {
        this.InvokeOnSystem(0, "test", null);
    }

    void InvokeOnSystem(int i, string methodName, string[] args)
    {
        MethodInfo method = this.systems[i].GetType().GetMethod(methodName);
        method.Invoke(this.systems[i], args);
    }
}
