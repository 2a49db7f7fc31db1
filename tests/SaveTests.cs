/*
 * Checks when a run is saved to PlayerPrefs, what a saved run restores, and when nothing is saved
 * or a save is ignored. The tests read the save back by parsing the per-test PlayerPrefs file and
 * write saves shaped like the game's own with WriteSave. They restart the program with NewProgram
 * so the menu picks up a save before continue is clicked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Xunit;

public class SaveTests : Play
{
    // The PlayerPrefs key that MetroSaveSystem saves the run under.
    private const string SaveKey = "METRO2050_RUN_SAVE_V1";

    [Fact]
    public void ARunSavesAtItsStartEvery30SecondsAfterATransitionOnQuitAndOnReturnToTheMenu()
    {
        NewGame();
        Assert.Equal("SampleScene", Saved().GetProperty("sceneName").GetString());
        // The first save comes as the run starts, with the full 900 s. None follows at 28 s; the
        // next comes about 30 s in, which the 868 to 872 range allows for.
        Assert.Equal(900f, Saved().GetProperty("remainingSeconds").GetSingle());
        Host.Wait(28f);
        Assert.Equal(900f, Saved().GetProperty("remainingSeconds").GetSingle());
        Host.Wait(2f);
        Assert.InRange(Saved().GetProperty("remainingSeconds").GetSingle(), 868f, 872f);

        // Walking up for 2 s crosses into the tunnel, which saves at once with the tunnel's
        // arrival point.
        Host.Hold("w", 2f);
        Host.Wait(1f);
        Assert.Equal("TunnelScene", Saved().GetProperty("sceneName").GetString());
        Assert.Equal(-42.54f, Saved().GetProperty("playerX").GetSingle(), 2);
        Assert.Equal(0.12f, Saved().GetProperty("playerY").GetSingle(), 2);

        Host.Hold("s", 0.5f);
        float quitY = Position("Player").y;
        Assert.True(quitY < -1f);
        // Quitting saves the player's exact position, and continuing restores it.
        Host.Quit();
        Assert.Equal(quitY, Saved().GetProperty("playerY").GetSingle(), 3);

        Host.Start("MainMenu");
        Assert.Null(Host.Click("ПРОДОЛЖИТЬ"));
        Host.Wait(0.5f);
        Assert.Equal(quitY, Position("Player").y, 3);
        // Walking left back into the station saves again at the station's arrival point, y 6.5.
        // Leaving for the menu from the pause menu then saves the moved position.
        Host.Hold("a", 1.5f);
        Host.Wait(1.5f);
        Assert.Equal("SampleScene", Saved().GetProperty("sceneName").GetString());
        Assert.Equal(6.5f, Saved().GetProperty("playerY").GetSingle(), 2);

        Host.Hold("s", 0.5f);
        Host.Press("esc");
        float menuY = Position("Player").y;
        Assert.Null(Host.Click("В ГЛАВНОЕ МЕНЮ"));
        Assert.Contains("== MainMenu ==", Host.Screen());
        Assert.True(menuY < 5.5f);
        Assert.Equal(menuY, Saved().GetProperty("playerY").GetSingle(), 3);
    }

    [Fact]
    public void ContinueInANewRunShowsTheSavedRunAndNewGameDeletesItAndStartsFresh()
    {
        // A mid-run save with every field changed. Its clock reads 22:08: 900 − 554 = 346 s
        // elapsed falls in day 2 (180 to 359 s), and 166 s into the day at 8 game minutes a second
        // is 1328 minutes.
        WriteSave("SampleScene", ("playerX", 1.5f), ("playerY", -2f), ("oxygen", 37f), ("remainingSeconds", 554f),
            ("health", 64f), ("mutantKills", 5), ("fuelCount", 2), ("totalFuelCollected", 4), ("generatorFuel", 73f),
            ("warnedWaveDay", 2), ("scheduledWaveDay", 2), ("completedWaveDay", 1), ("activeWaveDay", 2), ("activeWaveRemaining", 2));
        NewProgram();
        Assert.Contains("[button] ПРОДОЛЖИТЬ Hit Area\n", Host.Screen());

        Assert.Null(Host.Click("ПРОДОЛЖИТЬ"));
        Host.Wait(0.05f);
        string hud = Host.Screen();
        foreach (string shown in new[] { "== SampleScene ==", "ВОЗДУХ: 37%", "\n22:0", "Day 2", "ЗДОРОВЬЕ: 64 / 100", "УБИТО МУТАНТОВ: 5", "КАНИСТРЫ: 2/3", "ГЕНЕРАТОР: 73%" })
            Assert.Contains(shown, hud);
        Assert.Equal(1.5f, Position("Player").x, 3);
        Assert.Equal(-2f, Position("Player").y, 3);
        // Day 2's wave, one of three mutants already killed, sends the two that are left.
        Assert.Equal(2, Host.Find("Station Mutant - Day 2").Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);

        Host.Press("esc");
        Assert.Null(Host.Click("В ГЛАВНОЕ МЕНЮ"));
        // New Game deletes the save from the prefs file at once, before the intro ends. The fresh
        // run that follows saves 900 s again and has no wave.
        Assert.Null(Host.Click("НОВАЯ ИГРА"));
        Assert.DoesNotContain(SaveKey, File.ReadAllText(prefsPath));
        Host.Wait(41f);
        string fresh = Host.Screen();
        foreach (string shown in new[] { "== SampleScene ==", "ВОЗДУХ: 100%", "\n00:0", "Day 1", "ЗДОРОВЬЕ: 100 / 100", "УБИТО МУТАНТОВ: 0", "КАНИСТРЫ: 0/3", "ГЕНЕРАТОР: 50%" })
            Assert.Contains(shown, fresh);
        Assert.Equal(Vector3.zero, Position("Player"));
        Assert.Equal(0, NightWaveManager.ActiveWaveDay);
        Assert.Equal(900f, Saved().GetProperty("remainingSeconds").GetSingle());
    }

    [Fact]
    public void NothingIsSavedWithoutAnActiveRunOrFromAnotherScene()
    {
        // A continued run with its air at an end is over at once: from then on nothing is saved.
        WriteSave("SampleScene", ("oxygen", 0.5f), ("remainingSeconds", 500f));
        NewProgram();
        Assert.Null(Host.Click("ПРОДОЛЖИТЬ"));
        Host.Wait(0.5f);
        Assert.True(OxygenSystem.IsGameOver);
        string before = File.ReadAllText(prefsPath);
        // Once the continued run is over, neither an explicit save nor the save on quit rewrites
        // the file.
        MetroSaveSystem.SaveNow();
        Host.Quit();
        Assert.Equal(before, File.ReadAllText(prefsPath));

        // A run still going while the menu is up: a player there is not saved.
        Host.Start("MainMenu");
        NewGame();
        Host.Press("esc");
        Assert.Null(Host.Click("В ГЛАВНОЕ МЕНЮ"));
        Assert.True(OxygenSystem.HasActiveRun);
        before = File.ReadAllText(prefsPath);
        // A tagged player object in the menu scene is not saved, even though a run is active.
        new GameObject("Player") { tag = "Player" };
        MetroSaveSystem.SaveNow();
        Assert.Equal(before, File.ReadAllText(prefsPath));
    }

    [Fact]
    public void ASaveNamingAnotherSceneIsNoSave()
    {
        // Neither scene name counts as a save, so continue stays off and ContinueFromMenu does
        // nothing.
        foreach (string scene in new[] { "MainMenu", "" })
        {
            WriteSave(scene);
            NewProgram();
            Assert.False(MetroSaveSystem.HasSave);
            Assert.Contains("[button] ПРОДОЛЖИТЬ Hit Area (off)", Host.Screen());
            GameObject menu = GameObject.Find("Main Menu");
            MetroSaveSystem.ContinueFromMenu();
            Host.Wait(0.5f);
            // Unity's overloaded comparison reports a destroyed object as null, so a reloaded menu
            // would fail this check.
            Assert.True(menu != null, "the menu was reloaded for a save of scene '" + scene + "'");
        }
    }

    [Fact]
    public void ARestoreIsAppliedOnce()
    {
        WriteSave("SampleScene", ("playerX", 1f), ("playerY", 6f), ("oxygen", 50f), ("remainingSeconds", 600f));
        NewProgram();
        Assert.Null(Host.Click("ПРОДОЛЖИТЬ"));
        Host.Wait(0.1f);
        Assert.Equal(6f, Position("Player").y, 3);

        // Into the tunnel: the air recovered in the station is kept, not set back to the save's.
        Host.Hold("w", 1f);
        Host.Wait(0.5f);
        Assert.Equal("== TunnelScene ==", Host.Screen().Split('\n')[0]);
        // Station air recovers 5 a second, so after well over half a second it is above 52.5.
        // Reapplying the save's 50 on entering the tunnel would fail this.
        Assert.True(OxygenSystem.CurrentOxygenAmount > 52.5f, "air " + OxygenSystem.CurrentOxygenAmount);
    }

    [Fact]
    public void RestoredValuesAreClampedAsTheCodeSays()
    {
        // Negative air and time become 0, health is capped at 100, a negative kill count becomes 0
        // and fuel is capped at the given maximum.
        OxygenSystem.RestoreSaveState(-5f, -10f);
        Assert.Equal(0f, OxygenSystem.CurrentOxygenAmount);
        Assert.Equal(0f, OxygenSystem.RemainingSurvivalSeconds);

        PlayerCombat2D.RestoreHealth(250f);
        Assert.Equal(100f, PlayerCombat2D.CurrentHealth);

        MonsterAI2D.RestoreKillCount(-3);
        Assert.Equal(0, MonsterAI2D.TotalKills);

        GeneratorRefueling.RestoreFuel(500f, 100f);
        Assert.Equal(100f, GeneratorRefueling.CurrentFuelAmount);
    }

    // The save as the PlayerPrefs file holds it.
    private JsonElement Saved()
    {
        // The prefs file is a JSON object whose save entry is itself a JSON string, so it is
        // parsed twice.
        JsonElement prefs = JsonDocument.Parse(File.ReadAllText(prefsPath)).RootElement;
        return JsonDocument.Parse(prefs.GetProperty(SaveKey).GetString()).RootElement;
    }

    // A save as an earlier run would leave it: a fresh run's values, with the given fields changed.
    private static void WriteSave(string scene, params (string field, object value)[] changes)
    {
        var save = new Dictionary<string, object>
        {
            ["sceneName"] = scene, ["playerX"] = 0f, ["playerY"] = 0f, ["oxygen"] = 100f, ["remainingSeconds"] = 900f,
            ["health"] = 100f, ["mutantKills"] = 0, ["fuelCount"] = 0, ["totalFuelCollected"] = 0, ["generatorFuel"] = 50f,
            ["generatorMaximumFuel"] = 100f, ["warnedWaveDay"] = 0, ["scheduledWaveDay"] = 0, ["completedWaveDay"] = 0,
            ["activeWaveDay"] = 0, ["activeWaveRemaining"] = 0
        };
        // Changed fields replace the defaults; a field not among the defaults is added as given.
        foreach (var (field, value) in changes) save[field] = value;
        PlayerPrefs.SetString(SaveKey, JsonSerializer.Serialize(save));
        PlayerPrefs.Save();
    }

    private static void NewProgram()
    {
        // Quitting first makes the menu start over and read the save just written.
        Host.Quit();
        Host.Start("MainMenu");
    }
}
