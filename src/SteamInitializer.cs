/*
 * Logs a message at start when SteamManager reports Steamworks as initialized.
 */
using UnityEngine;
using Steamworks;

public class SteamInitializer : MonoBehaviour
{

    void Start()
    {
        if (SteamManager.Initialized) {

            Debug.Log("Steamworks initialized");
        }
    }

}
