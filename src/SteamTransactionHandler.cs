/*
 * Runs Steam microtransactions through the game server. MakeTransaction sends a SteamInitMTX
 * packet with the player's Steam ID, language and store item ID. Steam's authorization callback
 * then sends SteamConfirmMTX with a 1 or 0 flag and raises the completion or cancel events. On
 * enable the component registers its Steam callbacks, listens for "purchaseIAP" and builds a
 * session ticket, whose hex string SendAuthTicket forwards once Steam reports the ticket ready.
 * IsActive returns true, so TransactionHandler.instance can choose this component.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using Steamworks;
using System;
using System.Globalization;

public class SteamTransactionHandler : TransactionHandler
{
    [SerializeField] protected string SteamMicroTxnURL;
    [SerializeField] protected PacketMaker packetMaker;
    [SerializeField] protected Sydavik_Client_System client;
    /// <summary>
    /// These are kept in fields so the callback objects stay referenced for as long as the
    /// component lives.
    /// </summary>
    protected Callback<MicroTxnAuthorizationResponse_t> onTransactionFinish;
    protected Callback<GetAuthSessionTicketResponse_t> onAuthTicketFinish;
    public static string SessionTicketString;
    public static string playerSteamIDString = "";
    private void OnEnable()
    {
        if(SteamManager.Initialized)
        {
            // The callbacks and the purchaseIAP listener are registered only when Steam is
            // initialized. OnDisable removes the listener but not the callbacks.
            onTransactionFinish = Callback<MicroTxnAuthorizationResponse_t>.Create(AcceptTransaction);
            onAuthTicketFinish = Callback<GetAuthSessionTicketResponse_t>.Create(SendAuthTicket);
            //AcceptTransaction only fires if the item was properly hooked to be authorized
            EventManager.StartListening("purchaseIAP", MakeTransactionFromScriptableObj);

        }

        else
        {
            print("Could not hook acceptTransaction");
        }


        Debug.LogError("steam enabled");
        // Runs whether or not Steam is ready. getSessionTicket checks again and only logs an error
        // if Steam is not initialized.
        getSessionTicket();
    }

    public override bool IsActive()
    {
        return true;
    }

    private void OnDisable()
    {
        EventManager.StopListening("purchaseIAP", MakeTransactionFromScriptableObj);
    }

    public override void MakeTransaction(Transaction toProcess)
    {
        print("Making transaction");

        if (!SteamManager.Initialized)
        {
            Debug.LogError("Player tried to initiate a transaction but Steamworks is not initialized.");
            return;
        }

        packetMaker.makePacket(PacketType.SteamInitMTX,Uri.EscapeDataString(Steamworks.SteamUser.GetSteamID().ToString()) + "&" + Uri.EscapeDataString(GetLanguageCode()) + "&" + Uri.EscapeDataString(toProcess.transactionTypeID));
        client.StartClient();
    }

    protected void AcceptTransaction(MicroTxnAuthorizationResponse_t callback)
    {
        // An m_bAuthorized of 0 means the purchase was not authorized. The server still gets
        // SteamConfirmMTX with a 0 flag, and the UI gets cancel, close-loading and coin-refresh
        // events.
        if(callback.m_bAuthorized == 0)
        {
            packetMaker.makePacket(PacketType.SteamConfirmMTX, Uri.EscapeDataString(Steamworks.SteamUser.GetSteamID().ToString()) + "&0&");
            EventManager.TriggerEvent("purchaseCancelled");
            EventManager.TriggerEvent("purchaseLoadClose");
            EventManager.TriggerEvent("updateCoins");
            return;
        }
        packetMaker.makePacket(PacketType.SteamConfirmMTX, Uri.EscapeDataString(Steamworks.SteamUser.GetSteamID().ToString()) + "&1&");
        EventManager.TriggerEvent("purchaseComplete");
        // After an authorized purchase, a cloud save is requested from the server before
        // TransactionFinishEvent fires.
        packetMaker.makePacket(PacketType.GetCloudSave, "");
        TransactionFinishEvent.Invoke();
    }

    protected void SendAuthTicket(GetAuthSessionTicketResponse_t callback)
    {
        packetMaker.makePacket(PacketType.SteamLinkUserAcount, SessionTicketString);
    }

    private string GetLanguageCode()
    {
        // Falls back to "EN" when no culture's Name equals Steam's language string. Otherwise it
        // uses the two-letter ISO name of the matching culture, so a culture named "fr" gives
        // "fr".
        CultureInfo[] cInfos = CultureInfo.GetCultures(CultureTypes.AllCultures);
        string lang = "EN";
        string steamLang = SteamApps.GetCurrentGameLanguage();
        foreach (CultureInfo cInfo in cInfos)
        {
            if (cInfo.Name == steamLang)
            {
                lang = cInfo.TwoLetterISOLanguageName;
            }
        }
        return lang;
    }

    public override void SayHello()
    {
        print("Steam");
    }

    public void getSessionTicket()
    {
        if (!SteamManager.Initialized)
        {
            Debug.LogError("Tried to create a session ticket but it is not initialized.");
            return;
        }
        playerSteamIDString = Steamworks.SteamUser.GetSteamID().ToString();
        // Steam fills up to 1024 bytes and reports the real length. Only that many bytes are
        // copied into b, so the string carries no unused buffer bytes.
        byte[] ticket = new byte[1024];
        uint ticketLength;
        Steamworks.SteamUser.GetAuthSessionTicket(ticket, 1024, out ticketLength);
        Debug.Log("Auth length: " + ticketLength);
        byte[] b = new byte[ticketLength];
        Array.Copy(ticket, b, (int)ticketLength);
        // BitConverter.ToString gives dash-separated hex, so the bytes 0x0A and 0xFF become
        // "0A-FF".
        SessionTicketString = System.BitConverter.ToString(b);
    }
   
}
