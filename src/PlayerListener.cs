using PlayerName = Player.PlayerName;

public interface PlayerListener{ // Interface for all components that need to be updated/modified when a player is switched.

	/// <summary>
	/// Any listener returning false here can stop the switch.
	/// </summary>
	bool CanPlayerSwitch(int player); // Some components should be able to hold up phase switching, and this is how they'll do that.
	bool CanEnergyChange(int player, int amount); // Can one modify the energy by that amount?

	/// <summary>
	/// Called after the switch is allowed; energy checks go through CanEnergyChange first.
	/// </summary>
	void OnPlayerSwitch(int player); // Keep in mind that enemy/opponent cannot be a valid PlayerName to change to.
}
