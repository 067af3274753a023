/*
 * Starts the networking client and adds a packet handler that decodes each packet's data as UTF-8,
 * and loads scenes by build index.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ClientTest_Interface : MonoBehaviour
{
    public Sydavik_Client_System s;
    
    public void EstablishConnection()
    {
        s.StartClient();
        s.OnPacketReceived += (sender, e) => {
            var str = System.Text.Encoding.UTF8.GetString(e.Packet.Data.data);
        };
    }

    public void changeScene(int num)
    {
        SceneManager.LoadScene(num);
    }
}
