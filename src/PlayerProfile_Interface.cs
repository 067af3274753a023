/*
 * Hides every listed submenu when the profile is disabled, and opens the account canvas by
 * instantiating its prefab, loaded by name.
 */
using UnityEngine;

public class PlayerProfile_Interface : MonoBehaviour
{
    public GameObject[] MenuList;

    private void OnDisable()
    {
        disableAll();
    }

    public void disableAll()
    {
        foreach (GameObject i in MenuList)
        {
            i.SetActive(false);
        }
    }

    public async void OpenAccountCanvas()
    {
        Instantiate(await Resource_Master.Get_GameObject("AccountCanvas"));
    }
}
