/*
 * Declares a MonoBehaviour whose Start and Update methods are both empty.
 */
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class DataProcessing_System : MonoBehaviour
{
    
    
    void Start()
    {

    }

    void Update()
    {

    }
}
