using UnityEngine;

/// <summary>
/// Plain value type, so assigning it copies every field rather than sharing one record.
/// </summary>
public struct Transaction { // Summary of information about a transaction.

	public int playerID;
	public string transactionID;
	public string transactionTypeID;
	public string thirdPartyTransactionID;
	public string otherMetadata;
	public int amount;
}
