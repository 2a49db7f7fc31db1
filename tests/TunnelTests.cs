/*
 * End-to-end tests for the tunnel trip, the fuel canisters and the generator, driven through the
 * scripted Host. Each test feeds timed key holds, presses and waits, then checks the rendered
 * screen text, the active scene, object positions and the static state in OxygenSystem,
 * FuelInventory and GeneratorRefueling. Most tests start with NewGame and walk north into the
 * tunnel. The timings only pass while fades and pickups finish inside the waits given. One test
 * removes TunnelScene from Host's private scene table and then registers it again through
 * AddScene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class TunnelTests : Play
{
    /// <summary>
    /// The lookup by the "Player" tag runs on every access, so it finds the player object in
    /// whichever scene is loaded.
    /// </summary>
    private static GameObject Player => GameObject.FindGameObjectWithTag("Player");

    // Puts the player beside an object, setting body and transform as the game's transition code does.
    private static void MoveBeside(string name, float dx)
    {
        // The offset is along x only. The pickup test relies on this: at 1.5 units no prompt
        // shows, and at 1.2 units one does.
        Vector3 at = Position(name) + new Vector3(dx, 0f, 0f);
        Player.GetComponent<Rigidbody2D>().position = at;
        Player.transform.position = at;
        // The short wait gives the game time to update the interaction prompt before the screen is
        // read.
        Host.Wait(0.1f);
    }

    private static void ToTunnel()
    {
        // A two-second hold reaches the north trigger, and the next 1.5 seconds cover the fade.
        // The first test shows the scene is still SampleScene 0.3 seconds after the hold and
        // TunnelScene after 1.2 seconds more.
        Host.Hold("w", 2f);
        Host.Wait(1.5f);
    }

    [Fact]
    public void WalkingNorthFadesToTheBuiltTunnelWhereTheMaskIsOnAndAirDrains()
    {
        NewGame();
        Assert.Null(GameObject.Find("Gas Mask Visual"));
        Host.Hold("w", 2f);
        Host.Wait(0.3f);
        Assert.Equal("SampleScene", SceneManager.GetActiveScene().name);
        // An alpha of 1 to three decimals means the screen is fully black before the scene
        // changes.
        Assert.Equal(1f, GameObject.Find("Black Fade Panel").GetComponent<RawImage>().color.a, 3);

        Host.Wait(1.2f);
        string screen = Host.Screen();
        Assert.Contains("== TunnelScene ==", screen);
        Assert.DoesNotContain("ВОССТАНОВЛЕНИЕ", screen);
        Assert.Equal(Position("TunnelPlayerSpawn"), Position("Player"));
        Assert.Equal(new Vector3(-42.54f, 0.12f, 0f), Position("Player"));
        Assert.NotNull(GameObject.Find("West Outer Wall Upper").GetComponent<BoxCollider2D>());
        Assert.NotNull(GameObject.Find("Tunnel Ambient Darkness").GetComponent<Light2D>());
        Assert.NotNull(GameObject.Find("TunnelReturnPoint"));
        // Host.Find returns one line per match, and empty entries are dropped, so the line count
        // is the number of canisters.
        Assert.Equal(9, Host.Find("Fuel Canister").Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
        for (int i = 1; i <= 9; i++)
            Assert.Equal(Position("FuelSpawn_0" + i), Position("Fuel Canister 0" + i));
        Assert.NotNull(GameObject.Find("Gas Mask Visual"));
        // The south-west maintenance room opens between its door jambs onto its exit sign.
        Assert.Null(Physics2D.CircleCast(new Vector2(-19f, -5f), 0.3f, Vector2.down, 11.8f).collider);

        float air = OxygenSystem.CurrentOxygenPercent;
        Host.Hold("d", 1f);
        // One second of walking must lower the air, which shows the mask drains oxygen in the
        // tunnel.
        Assert.True(OxygenSystem.CurrentOxygenPercent < air);
        Assert.True(Position("Player").x > -41f);
        Assert.True(Vector2.Distance(Position("Player Flashlight"), Position("Player")) < 0.3f);
    }

    [Fact]
    public void WalkingWestIntoTheReturnZoneFadesBackToTheStationWhereAirRecovers()
    {
        NewGame();
        ToTunnel();
        // The extra time in the tunnel lets air fall below 100, so the recovery check after the
        // return can see a rise.
        Host.Wait(3f);
        Host.Hold("a", 1f);
        Host.Wait(1f);
        string screen = Host.Screen();
        Assert.Contains("== SampleScene ==", screen);
        Assert.Contains("ВОССТАНОВЛЕНИЕ", screen);
        Assert.Equal(Position("StationReturnPoint"), Position("Player"));
        Assert.Null(GameObject.Find("Gas Mask Visual"));
        float air = OxygenSystem.CurrentOxygenPercent;
        Assert.True(air < 100f);
        Host.Wait(1f);
        Assert.True(OxygenSystem.CurrentOxygenPercent > air);
    }

    [Fact]
    public void PressingEBesideACanisterTakesItUntilThreeAreCarried()
    {
        NewGame();
        ToTunnel();
        MoveBeside("Fuel Canister 04", 1.5f);
        // Outside pickup range, no prompt appears.
        Assert.DoesNotContain("E — подобрать", Host.Screen());

        // The counter shows i+1 of 3 after the i-th pickup, and each taken canister is destroyed.
        string[] canisters = { "04", "08", "01" };
        for (int i = 0; i < canisters.Length; i++)
        {
            MoveBeside("Fuel Canister " + canisters[i], 1.2f);
            Assert.Contains("E — подобрать", Host.Screen());
            Host.Press("e");
            Host.Wait(0.1f);
            Assert.Contains("КАНИСТРЫ: " + (i + 1) + "/3", Host.Screen());
            Assert.Null(GameObject.Find("Fuel Canister " + canisters[i]));
        }

        // A fourth pickup is refused: the full-storage message shows, the count stays 3/3, and the
        // canister remains.
        MoveBeside("Fuel Canister 07", 1.2f);
        Host.Press("e");
        Host.Wait(0.1f);
        string screen = Host.Screen();
        Assert.Contains("ХРАНИЛИЩЕ ЗАПОЛНЕНО (МАКС. 3 КАНИСТРЫ)", screen);
        Assert.Contains("КАНИСТРЫ: 3/3", screen);
        Assert.NotNull(GameObject.Find("Fuel Canister 07"));
    }

    [Fact]
    public void PressingEAtTheGeneratorSpendsACanisterForTenFuel()
    {
        NewGame();
        // Holding east for 0.6 seconds from the start brings the player to the generator prompt.
        Host.Hold("d", 0.6f);
        Host.Wait(0.2f);
        Assert.Contains("E — заправить генератор", Host.Screen());
        Host.Press("e");
        // With no canisters carried, the refuel attempt fails with a message.
        Assert.Contains("Недостаточно топлива", Host.Screen());

        // This gives one carried canister without a trip to the tunnel.
        FuelInventory.Restore(1, 1);
        float fuel = GeneratorRefueling.CurrentFuelPercent;
        Host.Press("e");
        Host.Wait(0.1f);
        string screen = Host.Screen();
        Assert.Contains("Генератор заправлен", screen);
        Assert.Contains("КАНИСТРЫ: 0/3", screen);
        // One canister adds 10 to the fuel percent, checked to one decimal. The HUD shows the
        // rounded value.
        Assert.Equal(fuel + 10f, GeneratorRefueling.CurrentFuelPercent, 1);
        Assert.Contains("ГЕНЕРАТОР: " + Mathf.RoundToInt(GeneratorRefueling.CurrentFuelPercent) + "%", screen);
    }

    [Fact]
    public void FuelInventoryAddsAndSpendsAllOrNothingAndRestoreClamps()
    {
        FuelInventory.ResetForNewRun();
        // Adding zero or a negative amount is rejected. With 2 carried, adding 2 would make 4, so
        // the whole add fails and the count stays 2.
        Assert.False(FuelInventory.TryAdd(0));
        Assert.False(FuelInventory.TryAdd(-1));
        Assert.True(FuelInventory.TryAdd(2));
        Assert.False(FuelInventory.TryAdd(2));
        Assert.Equal(2, FuelInventory.Count);
        Assert.True(FuelInventory.TryAdd(1));
        Assert.Equal(3, FuelInventory.Count);

        Assert.False(FuelInventory.TrySpend(0));
        // Spending 4 with only 3 carried fails outright and leaves the count unchanged.
        Assert.False(FuelInventory.TrySpend(4));
        Assert.Equal(3, FuelInventory.Count);
        Assert.True(FuelInventory.TrySpend(2));
        Assert.Equal(1, FuelInventory.Count);
        // Spending does not lower TotalCollected, so it stays 3 after 2 are spent.
        Assert.Equal(3, FuelInventory.TotalCollected);

        // Restore clamps the count to 0..3 and keeps the total at least the count: (5,1) becomes
        // (3,3) and (-2,0) becomes (0,0).
        FuelInventory.Restore(5, 1);
        Assert.Equal((3, 3), (FuelInventory.Count, FuelInventory.TotalCollected));
        FuelInventory.Restore(-2, 0);
        Assert.Equal((0, 0), (FuelInventory.Count, FuelInventory.TotalCollected));
    }

    [Fact]
    public void ARefuelAt95EndsAt100AndAFullTankSpendsNothing()
    {
        NewGame();
        // From 95, a 10-unit refuel would reach 105. The amount stops at 100, and one canister is
        // still spent.
        GeneratorRefueling.RestoreFuel(95f, 100f);
        FuelInventory.Restore(2, 2);
        Host.Hold("d", 0.6f);
        Host.Press("e");
        Assert.InRange(GeneratorRefueling.CurrentFuelAmount, 99.9f, 100f);
        Assert.Equal(1, FuelInventory.Count);

        // When the tank is full, pressing E only shows a message and spends nothing.
        Host.Press("e");
        Assert.Contains("Генератор уже заправлен", Host.Screen());
        Assert.Equal(1, FuelInventory.Count);
    }

    [Fact]
    public void AMissingSceneOnlyLogsAndOneTransitionRunsAtATime()
    {
        // Removing the entry makes the northward walk ask for a scene that is not registered.
        var scenes = (Dictionary<string, Action>)typeof(Host).GetField("Scenes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Action tunnel = scenes["TunnelScene"];
        scenes.Remove("TunnelScene");
        NewGame();

        // Standard error is redirected to capture the log and restored in finally, so later output
        // is unaffected.
        TextWriter stderr = Console.Error;
        var log = new StringWriter();
        Console.SetError(log);
        try { Host.Hold("w", 2f); Host.Wait(1f); }
        finally { Console.SetError(stderr); }
        Assert.Contains("Scene 'TunnelScene' is not enabled in Build Settings.", log.ToString());
        Assert.Equal("SampleScene", SceneManager.GetActiveScene().name);
        // A y above 7.9 shows the player reached the north trigger but stayed in SampleScene.
        Assert.True(Position("Player").y > 7.9f);

        int loads = 0;
        UnityEngine.Events.UnityAction<Scene, LoadSceneMode> count = (scene, mode) => loads++;
        SceneManager.sceneLoaded += count;
        try
        {
            // After the scene is registered again, the tunnel loads with no further input, and
            // exactly one sceneLoaded event fires, so no second transition overlaps the first.
            Host.AddScene("TunnelScene", tunnel);
            Host.Wait(2f);
        }
        finally { SceneManager.sceneLoaded -= count; }
        Assert.Equal("TunnelScene", SceneManager.GetActiveScene().name);
        Assert.Equal(1, loads);
    }
}
