/*
 * Binds the main menu to the static MVP_TestConection.mainClientInterface. Once that connection
 * exists, the menu points the connection's web UI and chat at this scene and forwards four of its
 * events to this component's UnityEvents. It also provides button handlers that pass chat, room
 * and game-start requests to the connection. The connection is adopted in Start if it is already
 * there, otherwise on the first Update that finds it. OnDestroy unhooks the forwarders.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MVP_Main : MonoBehaviour
{
    public GameObject loginPage;
    private MVP_WebUI webUI;
    public Image playerIcon;
    public TextMeshProUGUI playerText;

    public InputField chatBox;
    
    public Test_ChatText chatText;

    MVP_TestConection connection;

    public MVP_WebUI UI;
    
    public UnityEvent roomReadyEvent;
    public UnityEvent onHostEvent;
    public UnityEvent onPlayerJoinedEvent;
    public UnityEvent gameStartEvent;

    private void Start()
    {
        Debug.Log("starting MainMenu");
        if (MVP_TestConection.mainClientInterface != null)
        {
            UseConnection();
            Debug.Log("We have a test connection");
            // Both branches do the same work: fill in the web UI's player icon and text, hide the
            // login page and clear inRoom.
            if (MVP_TestConection.mainClientInterface.inRoom)
            {
                Debug.Log("We are still in  a room exiting");
                webUI = GetComponent<MVP_WebUI>();
                webUI.myPlayerIcon = playerIcon;
                webUI.userText = playerText;
                webUI.setUpPlayerInfo();
                loginPage.SetActive(false);
                MVP_TestConection.mainClientInterface.inRoom = false;
            }
            else
            {
                Debug.Log("We are not in room but have a connection");
                webUI = GetComponent<MVP_WebUI>();
                webUI.myPlayerIcon = playerIcon;
                webUI.userText = playerText;
                webUI.setUpPlayerInfo();
                loginPage.SetActive(false);
                MVP_TestConection.mainClientInterface.inRoom = false;
            }
        }
    }

    /// <summary>Takes the kept connection, shows its web replies on this menu's UI and its chat here, and maps its events.</summary>
    private void UseConnection()
    {
        connection = MVP_TestConection.mainClientInterface;
        connection.webUI = UI;
        chatText.con = connection;
        mapEvents();
    }

    public void mapEvents()
    {
        // Each menu UnityEvent's Invoke is added as a listener, so responses wired in the
        // inspector run when the connection raises the matching event. OnDestroy removes these
        // same delegates.
        connection.OnRoomReady.AddListener(roomReadyEvent.Invoke);
        connection.OnHostLeftReceived.AddListener(onHostEvent.Invoke);
        connection.OnPlayerJoined.AddListener(onPlayerJoinedEvent.Invoke);
        connection.OnGameStart.AddListener(gameStartEvent.Invoke);
    }

    /// <summary>
    /// Like the other connection handlers below, this needs connection set by UseConnection first,
    /// since connection is null until then.
    /// </summary>
    public void sendChat()
    {
        connection.SendChatData(chatBox);
    }

    public void findRoom()
    {
        connection.FindFirstRoom();
    }

    public void hostRoom()
    {
        connection.StartNewRoom();
    }

    public void startGame()
    {
        connection.SendGameStart();
    }

    public void ExitRoom()
    {
        connection.ExitRoom();
    }

    public void ExitGame()
    {
        Application.Quit();
    }

    private void Update()
    {
        // Checks each frame until a kept connection appears, then adopts it; once connection is
        // set, this check no longer fires.
        if(connection == null && MVP_TestConection.mainClientInterface != null)
        {
            UseConnection();
        }
    }

    private void OnDestroy()
    {
        // Unhooks the forwarders so the static connection stops calling into this destroyed menu.
        if (connection != null)
        {
            connection.OnRoomReady.RemoveListener(roomReadyEvent.Invoke);
            connection.OnHostLeftReceived.RemoveListener(onHostEvent.Invoke);
            connection.OnPlayerJoined.RemoveListener(onPlayerJoinedEvent.Invoke);
            connection.OnGameStart.RemoveListener(gameStartEvent.Invoke);
        }
    }
}
