/*
 * Loads the boot scene against a local game server and checks what the boot asks the server for
 * and what it shows. With no stored token it only checks the version and opens the splash. With a
 * stored token that matches an account it signs in and fills the player save from that account.
 * When there is no server, an outdated version or maintenance, it shows a notice with the matching
 * heading and never reaches the splash.
 */
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

public class BootTests : ServerTest
{
    [Fact]
    public void WithoutATokenTheSplashOpens()
    {
        StartServer();
        Scene = BootScene.Load(Address);
        // The server logs what it reads on its own thread: wait for the whitelist request too.
        Assert.True(RunUntil(() => BootScene.OpenSplash() != null && Server.Received.Any(p => p.Type == PacketKind.GetWhitelists)));
        Assert.False(Scene.Library.UI_PlayerSave.isLoggedIn);
        var asked = Server.Received.Select(p => p.Type).ToList();
        Assert.Contains(PacketKind.CheckVersion, asked);
        Assert.DoesNotContain(PacketKind.SignIn, asked);
    }

    [Fact]
    public void AStoredTokenSignsInAndLoadsTheSave()
    {
        StartServer(s =>
        {
            // The account's token must equal the one written into the stored save so that the
            // boot's sign-in matches this account.
            Account account = s.AddAccount("ann", "ann@example.com", "Password1", "token-1");
            account.Coins = 30;
            account.Unlocks.Add("PIC_1");
        });
        var stored = ScriptableObject.CreateInstance<PlayerSaveObj>();
        stored.loginToken.value = "token-1";
        stored.WriteFile();

        Scene = BootScene.Load(Address);
        Assert.True(RunUntil(() => BootScene.OpenSplash() != null));
        PlayerSaveObj save = Scene.Library.UI_PlayerSave;
        Assert.True(save.isLoggedIn);
        Assert.Equal("ann", save.playerName.value);
        Assert.Equal(30, save.GetCoins());
        Assert.True(save.CheckUnlock("PIC_1"));
    }

    [Theory]
    [InlineData("no server", "NO CONNECTION")]
    [InlineData("old version", "UPDATE NEEDED")]
    [InlineData("maintenance", "MAINTENANCE")]
    public void ABootThatCannotGoOnShowsItsNotice(string trouble, string heading)
    {
        // For the "no server" case nothing is started, so the connection fails; the other cases
        // set either an older version or the maintenance flag.
        if (trouble != "no server")
            StartServer(s => { s.Version = trouble == "old version" ? "0.9" : s.Version; s.Maintenance = trouble == "maintenance"; });
        Scene = BootScene.Load(Address);
        Assert.True(RunUntil(() => BootScene.ShownNotice() != null));
        Assert.StartsWith(heading + ":", BootScene.ShownNotice());
        // After six seconds the splash still has not opened, so the notice stops the boot.
        Engine.RunFor(6);
        Assert.Null(BootScene.OpenSplash());
    }
}
