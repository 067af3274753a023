/*
 * Connects Unity IAP purchases to the game server. OnInitialized stores the store controller, and
 * MakeTransaction starts a purchase. ProcessPurchase keeps the bought product by its transaction
 * ID, sends its ID, transaction ID and receipt in a packet, and leaves the purchase pending.
 * FinishPurchase later takes the server's answer and either confirms the kept product or reports a
 * cancel through EventManager. The component disables itself when enabled and reports itself
 * inactive, so TransactionHandler.instance passes over it.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine;
using System;
using Newtonsoft.Json.Linq;

public class GooglePlayTransactionHandler : TransactionHandler, IStoreListener
{
    [SerializeField] protected PacketMaker packetMaker;
    [SerializeField] protected Sydavik_Client_System client;
    private IStoreController controller; // The Unity Purchasing system.
    private IExtensionProvider extensions; // The store-specific Purchasing subsystems.
    /// <summary>
    /// Products whose purchase is waiting on the server's answer, keyed by store transaction ID.
    /// ProcessPurchase fills it and FinishPurchase reads it.
    /// </summary>
    private Dictionary<string, Product> pendingResults = new Dictionary<string, Product>();

    private void OnEnable()
    {
        enabled = false;
    }

    public override bool IsActive()
    {
        return false;
    }

    public override void MakeTransactionFromScriptableObj()
    {
        Transaction transaction = new Transaction();
        transaction.transactionTypeID = itemBeingPurchased.Value.storeID;
        Debug.LogError(itemBeingPurchased.Value.unityIAPID);
        // controller stays null until OnInitialized has run, so calling this before the store
        // finishes initializing throws a NullReferenceException.
        Product temp = controller.products.WithID(itemBeingPurchased.Value.unityIAPID);
        transaction.thirdPartyTransactionID = temp.definition.storeSpecificId;
        MakeTransaction(transaction);
    }

    public override void MakeTransaction(Transaction toProcess)
    {
        print("Initializing purchase:");
        print(controller.products.WithID(toProcess.thirdPartyTransactionID));
        controller.InitiatePurchase(controller.products.WithID(toProcess.thirdPartyTransactionID));
    }

    public override void SayHello()
    {
        print("Google play");
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogError(error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent)
    {
        pendingResults[purchaseEvent.purchasedProduct.transactionID] = purchaseEvent.purchasedProduct;
        // Each field is URI-escaped before the fields are joined with '&', so an '&' inside the
        // receipt cannot be read as a separator.
        packetMaker.makePacket(PacketType.GooglePlayInitMTX, Uri.EscapeDataString(purchaseEvent.purchasedProduct.definition.id) + "&" + Uri.EscapeDataString(purchaseEvent.purchasedProduct.transactionID) + "&"+Uri.EscapeDataString(purchaseEvent.purchasedProduct.receipt)); ;
        if(client.tcpClient == null)
        {
            client.StartClient();
        }
        // Pending tells Unity IAP not to finish the purchase yet. It stays open until
        // FinishPurchase calls ConfirmPendingPurchase with the same product.
        return PurchaseProcessingResult.Pending;
    }

    public void FinishPurchase(object o)
    {
        // Expects text such as "transactionID&CONFIRM", and any second field other than CONFIRM
        // counts as a cancel. A confirmed ID that is not in pendingResults makes the dictionary
        // lookup throw KeyNotFoundException.
        string[] items = ((string)o).Split('&');
        string transactionID = items[0];
        if (items[1] == "CONFIRM")
        {
            EventManager.TriggerEvent("purchaseComplete");
            controller.ConfirmPendingPurchase(pendingResults[transactionID]);
        }
        else
        {
            EventManager.TriggerEvent("purchaseCancelled");
        }

    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
        EventManager.TriggerEvent("purchaseComplete");
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.controller = controller;
        this.extensions = extensions;
    }

}
