using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using GameServer;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

// The engine stand-in is global state: tests run one at a time and each starts from a reset engine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
    protected EngineTest()
    {
        Engine.Reset();
        // The game's own statics that outlive a scene: the core prefabs loaded by the first cursor,
        // the notice texts loaded by the first notice.
        ((System.Collections.IDictionary)typeof(Resource_Master).GetField("coreObjects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        typeof(NotificationMaster).GetField("notificationText", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        ShopMaster.storeLocale = -1;  // the store text read by the first store tab
        Resource_Master.objectCache.Clear(); Resource_Master.trialCaching = false;  // the trial scene's menu cache
        // The story save kept in StorySave's statics (slots, flags, bookmarks, online state).
        story.StorySave.ClearData();
        foreach (string f in new[] { "online", "slotIDReceivedByServer" }) typeof(story.StorySave).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        Engine.PersistentDataPath = Directory.CreateTempSubdirectory().FullName;
    }

    public virtual void Dispose()
    {
        Engine.Reset();
    }
}

/// <summary>A test that runs the boot scene against the stand-in server on this machine.</summary>
public abstract class ServerTest : EngineTest
{
    protected static readonly string Address = Environment.GetEnvironmentVariable("GAME_SERVER_ADDRESS") ?? "127.0.0.1";
    protected StandInServer Server;
    protected BootScene Scene;

    protected StandInServer StartServer(Action<StandInServer> set = null)
    {
        Server = new StandInServer(new ServerOptions { Address = Address });
        set?.Invoke(Server);
        Server.Start();
        return Server;
    }

    /// <summary>Runs frames, a little slower than real time so the server's replies keep up, until done or the time is out.</summary>
    protected static bool RunUntil(Func<bool> done, float seconds = 20)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            if (clock.Elapsed.TotalSeconds > seconds) return false;
            Engine.Step();
            Thread.Sleep(1);
        }
        return true;
    }

    public override void Dispose()
    {
        // Let a reply still on its way be read first: the client's receive callback reads again
        // after each packet, and on a stream closed in between that throws on a pool thread.
        Thread.Sleep(300);
        // The client closes first: a server that closes first makes the client's receive callback
        // read its closed connection again and again, until the stack overflows.
        if (Scene?.Client?.stream != null) Scene.Client.Shutdown();
        Server?.Dispose();
        base.Dispose();
    }
}

/// <summary>A test that starts from the program: signed in with a stored token, the splash's start
/// pressed, and the main menu that MainMenuScene built once the code has loaded it.</summary>
public abstract class MenuTest : ServerTest
{
    protected Account Player;
    protected MainMenuScene Menu => MainMenuScene.Current;
    protected PlayerSaveObj Save => Scene.Library.UI_PlayerSave;

    /// <summary>Starts the server with ann (and what set adds), boots signed in as ann and presses start.</summary>
    protected MainMenuScene OpenMenu(Action<StandInServer> set = null)
    {
        StartServer(s => { Player = s.AddAccount("ann", "ann@example.com", "Password1", "token-1"); set?.Invoke(s); });
        var stored = ScriptableObject.CreateInstance<PlayerSaveObj>();
        stored.loginToken.value = "token-1";
        stored.WriteFile();
        Scene = BootScene.Load(Address);
        Xunit.Assert.True(RunUntil(() => BootScene.OpenSplash() != null && Save.isLoggedIn));
        BootScene.PressStart();
        Xunit.Assert.True(RunUntil(() => MainMenu_Interface.instance != null && Object.FindObjectOfType<LoadingCanvasComponent>() == null));
        return Menu;
    }
}
