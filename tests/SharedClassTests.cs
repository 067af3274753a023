/*
 * Checks two shared services on their own. The first is EventManager's string-named events. A
 * plain listener and an object-argument listener on one name are triggered separately.
 * StopListening removes one listener, and StopListeningString clears every listener on the name.
 * The second is the player save: values written through one PlayerSaveObj are read back by a fresh
 * one after Init, from a new temporary persistent path.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class EventManagerTests : EngineTest
{
    [Fact]
    public void ListenersHearTheirEventUntilStopped()
    {
        int plain = 0; object heard = null;
        UnityEngine.Events.UnityAction onPlain = () => plain++;
        UnityEngine.Events.UnityAction<object> onArg = o => heard = o;
        EventManager.StartListening("ping", onPlain);
        EventManager.StartListening("ping", onArg);

        // A plain trigger reaches only onPlain and an argument trigger only onArg, so plain ends
        // at 1 and heard ends at the payload.
        EventManager.TriggerEvent("ping");
        EventManager.TriggerEvent("ping", "payload");
        Assert.Equal(1, plain);
        Assert.Equal("payload", heard);

        EventManager.StopListening("ping", onPlain);
        EventManager.TriggerEvent("ping");
        Assert.Equal(1, plain);

        EventManager.StartListening("ping", onPlain);
        EventManager.StopListeningString("ping");
        heard = null;
        EventManager.TriggerEvent("ping");
        EventManager.TriggerEvent("ping", "again");
        Assert.Equal(1, plain);
        Assert.Null(heard);
    }
}

public class DataLibraryTests : EngineTest
{
    static System_Scriptable_Data_Library NewLibrary() =>
        new GameObject("Library").AddComponent<System_Scriptable_Data_Library>();

    [Fact]
    public void PlayerSaveReadsBackWhatWasWritten()
    {
        // A fresh temporary folder gives the save an empty starting point, so SKIN_A is not yet
        // unlocked.
        Engine.PersistentDataPath = Directory.CreateTempSubdirectory().FullName;
        var save = NewLibrary().UI_PlayerSave;
        save.Init();
        Assert.False(save.CheckUnlock("SKIN_A"));
        save.playerName.value = "Ann";
        save.AddCoins(25);
        save.AddUnlock("SKIN_A");
        Assert.True(save.CheckUnlock("SKIN_A"));

        // The second instance has no shared state with the first; Init must load what was written
        // to disk.
        var fresh = ScriptableObject.CreateInstance<PlayerSaveObj>();
        fresh.Init();
        Assert.Equal("Ann", fresh.playerName.value);
        Assert.Equal(25, fresh.GetCoins());
        Assert.True(fresh.CheckUnlock("SKIN_A"));
        Assert.False(fresh.CheckUnlock("SKIN_B"));
    }
}
