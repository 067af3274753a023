using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hero card asset. The five method_Call lists are meant to run in step order 0 to 4 while a hero
/// is used.
/// </summary>
[CreateAssetMenu(menuName = "System/Hero Card")]
public class HeroData : ScriptableObject, ISerializationCallbackReceiver
{

	public bool passiveHero;
	public bool lightOnly;
	public bool darkOnly;
	public int extraCost;
	public int heroId;

	[Header("Step 0")]
	public List<method_Call> onActivate;//called when the hero is activated before targetting. (ex. heros that change criteria for what is a legal target)
	[Header("Step 1")]
	public List<method_Call> onTargeting;//called when there is a target() method (ex. select target) <- called after targetting system is finished
	[Header("Step 2")]
	public List<method_Call> onCast;//after cast system has fired or in place of (ex. do when hero selected and target chosen.
	[Header("Step 3")]
	public List<method_Call> onFinish;//fires after the move has been resolved due to there being latency between players. (ex. new, fire when finished and previous ability has finished.
	[Header("Step 4")]
	public List<method_Call> onDeactivate;//called after everything for dealing with situations like (resetting things that are left over after hero used). (also for reset when dragging)

	public Int_Reference energy;
	public bool oneOff;
	bool runtimeCast = false;
	public List<method_Call> onBuy;

	/// <summary>
	/// Runs each time the asset is loaded, so runtimeCast always starts false and no earlier value
	/// carries over.
	/// </summary>
	public void OnAfterDeserialize()
	{
		runtimeCast = false;
	}

	public void OnBeforeSerialize()
	{
	}
}
