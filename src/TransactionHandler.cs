using UnityEngine;
using UnityEngine.Events;

/*
 * This class acts as both a singleton and an interface for transaction handling
 * */
public abstract class TransactionHandler : MonoBehaviour
{
    [SerializeField] protected StoreItem_Reference itemBeingPurchased;
    private StoreItem itemBeingPurchasedLocal;
    public UnityEvent OnTransactionFinish; //called when an in app purchase is completed
    public UnityEvent TransactionFinishEvent; //called after OnTransactionFinish, but used for further in-game purposes like updating the crystal count
    /// <summary>
    /// Static on the base class, so all subclasses share a single instance.
    /// </summary>
    protected static TransactionHandler _instance; // There can only be one transaction handler script running at one time

    public abstract void MakeTransaction(Transaction toProcess);

    public abstract bool IsActive();

    public abstract void SayHello();

    /// <summary>
    /// Reads the item from UISystemMessageCanvas.me.currentItem, not from itemBeingPurchased.
    /// </summary>
    public virtual void MakeTransactionFromScriptableObj()
    {
        itemBeingPurchasedLocal = UISystemMessageCanvas.me.currentItem;
        Transaction transaction = new Transaction();
        transaction.transactionTypeID = itemBeingPurchasedLocal.storeID;
        print("trying to buy: " + transaction.transactionTypeID);
        MakeTransaction(transaction);
    }

    /// <summary>
    /// The first Start claims _instance. Later handlers destroy their whole GameObject, including
    /// any other components on it.
    /// </summary>
    void Start()
    {
        if(_instance == null)
        {
            _instance = this;
        }
        else
        {
            if(_instance != this)
            {
                Destroy(gameObject);
                return;
            }
        }

    }

    /* Syntax for retrieving the transaction handler singleton:
     * TransactionHandler.instance.function()
     * Removed all instance instantiation except for the first call, all instances that are not that instance will be destroyed.
     * */
    public static TransactionHandler instance
    {
        // Loads the "TransactionHandler" prefab on first use and picks the first component whose
        // IsActive returns true. Returns null if none does.
        get
        {
            if (_instance != null)
            {
                return _instance;
            }

            GameObject THManager = Instantiate(Resources.Load<GameObject>("TransactionHandler"));
                TransactionHandler[] ths = THManager.GetComponents<TransactionHandler>();
            foreach(TransactionHandler th in ths)
            {
                if (th.IsActive())
                {
                    _instance = th;
                    return _instance; 
                }
            }

            // we can likely safely assume getting here means no components are active
            return null;
            
        }
    }
   
}
