using UnityEngine;

public interface HeroListener{ // This is an interface for all components that need to listen for a hero switch.

	/// <summary>
	/// Returning false here vetoes the switch, the same way CanPlayerSwitch does for players.
	/// </summary>
	bool CanHeroSwitch(HeroData heroCard); // Answer the question, "Can the hero data switch?"
	bool CanEnergyChange(HeroData heroCard, int amount); // Can one modify the energy by that amount?

	void OnHeroSwitch(HeroData player); // This should basically invert the data of the hero that's switched in.
	/// <summary>
	/// Listeners get the summoned hero itself, not a copy made here.
	/// </summary>
	void OnHeroSummon(HeroData heroCard, bool toDarkSide); // This is when a hero is summoned. The HeroData entered will be the one that is summoned.
	// The toDarkSide boolean represents whether or not it is possible for the hero to be summoned to the DarkSide.
}
