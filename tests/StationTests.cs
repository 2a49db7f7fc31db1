/*
 * Tests the running station and tunnel: movement and camera, air that recovers or drains, the game
 * clock and day banners, and the generator's fuel and what an empty generator switches. It also
 * covers the pause menu and the rules of the static fuel and oxygen state. Timings come from
 * waiting game time and reading the values the systems expose, with Clock reading the in-game time
 * back off the screen.
 */
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

public class StationTests : Play
{
    // The in-game clock on the screen, in game minutes since midnight.
    private static int Clock()
    {
        // Single throws unless exactly one screen line is a bare HH:MM time; 22:08 becomes 22 × 60
        // + 8 = 1328.
        string line = Host.Screen().Split('\n').Single(l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^\d\d:\d\d$"));
        return int.Parse(line.Substring(0, 2)) * 60 + int.Parse(line.Substring(3));
    }

    private static float Air => OxygenSystem.CurrentOxygenPercent;

    private static bool MaskOn => GameObject.Find("Gas Mask Visual") != null;

    [Fact]
    public void WasdMovesThePlayerAtUpTo45WithSlowerDiagonalsTheCameraFollowsAndFacingStays()
    {
        NewGame();
        // The first half second is left out of the measurement, so only the following second
        // counts: 4.5 units.
        Host.Hold("d", 0.5f);
        float x = Position("Player").x;
        Host.Hold("d", 1f);
        Assert.Equal(4.5f, Position("Player").x - x, 1);

        Host.Wait(0.5f);
        Host.Hold("w+a", 0.5f);
        Vector3 start = Position("Player");
        Host.Hold("w+a", 1f);
        Vector3 moved = Position("Player") - start;
        // Diagonals keep the same speed, 4.5 / √2 ≈ 3.18 on each axis. After the keys are
        // released, the facing stays (−0.707, 0.707) with the sprite flipped.
        Assert.Equal(-3.18f, moved.x, 1);
        Assert.Equal(3.18f, moved.y, 1);

        Host.Wait(1.5f);
        Vector3 player = Position("Player"), camera = Position("Main Camera");
        Assert.Equal(player.x, camera.x, 1);
        Assert.Equal(player.y, camera.y, 1);
        // The camera follows in x and y and stays at z −10.
        Assert.Equal(-10f, camera.z);
        PlayerMovement2D movement = GameObject.Find("Player").GetComponent<PlayerMovement2D>();
        Assert.Equal(-0.707f, movement.FacingDirection.x, 2);
        Assert.Equal(0.707f, movement.FacingDirection.y, 2);
        Assert.True(GameObject.Find("Player").GetComponent<SpriteRenderer>().flipX);
    }

    [Fact]
    public void StationAirRecoversFivePerSecondTheClockRunsEightMinutesASecondAndEachDayShowsItsBanner()
    {
        NewGame();
        Assert.Contains("Day 1", Host.Screen());
        Host.Wait(2.5f);
        Assert.DoesNotContain("Day 1", Host.Screen());
        int clock = Clock();
        Host.Wait(10f);
        // The clock runs 8 game minutes a real second, so 10 s move it about 80 minutes.
        Assert.InRange(Clock() - clock, 79, 81);

        Host.Hold("w", 2f);                  // out to the tunnel, where air drains
        Host.Wait(8f);
        Host.Hold("a", 1f);                  // back to the station
        Host.Wait(0.2f);
        Assert.Contains("== SampleScene ==", Host.Screen());
        Assert.Contains("—  ВОССТАНОВЛЕНИЕ", Host.Screen());
        float air = Air;
        // After 8 s of drain in the tunnel, the air is back in the station, recovering 5 a second
        // until it is capped at 100.
        Assert.InRange(air, 85f, 93f);
        Host.Wait(1f);
        Assert.Equal(air + 5f, Air, 1);
        Host.Wait(2f);
        Assert.Equal(100f, Air);
        Assert.Contains("ВОЗДУХ: 100%  —  ВОССТАНОВЛЕНИЕ", Host.Screen());

        // The game's own restore puts the clock a second before day 2, which begins at 180 s.
        OxygenSystem.RestoreSaveState(100f, 721f);
        // Day 2 begins 1 s after the restore. It is not shown at 0.9 s and is shown at 1.1 s with
        // the clock at 00:00; its banner is gone between 3.8 and 4.2 s.
        Host.Wait(0.9f);
        Assert.DoesNotContain("Day 2", Host.Screen());
        Host.Wait(0.2f);
        Assert.Contains("Day 2", Host.Screen());
        Assert.Equal(0, Clock());
        Host.Wait(2.7f);
        Assert.Contains("Day 2", Host.Screen());
        Host.Wait(0.4f);
        Assert.DoesNotContain("Day 2", Host.Screen());
    }

    [Fact]
    public void AnEmptyGeneratorDarkensTheStationLightsTheFlashlightPutsOnTheMaskAndAirDrains()
    {
        NewGame();
        Assert.Contains("ГЕНЕРАТОР: 50%", Host.Screen());
        float fuel = GeneratorRefueling.CurrentFuelPercent;
        Host.Wait(10f);
        // Fuel burns 0.155 a second of a maximum of 100, so 10 s take 1.55 percentage points.
        Assert.Equal(fuel - 1.55f, GeneratorRefueling.CurrentFuelPercent, 2);

        Light2D stationLight = GameObject.Find("Station Light").GetComponent<Light2D>();
        Light2D flashlight = GameObject.Find("Player Emergency Flashlight").GetComponent<Light2D>();
        Assert.Equal(1f, stationLight.intensity);
        Assert.False(flashlight.enabled);
        Assert.False(MaskOn);

        GeneratorRefueling.RestoreFuel(0.5f, 100f);   // near empty: about 3 s left
        Host.Wait(4f);
        Assert.False(GeneratorRefueling.IsGeneratorRunning);
        string screen = Host.Screen();
        Assert.Contains("ГЕНЕРАТОР: 0%", screen);
        Assert.DoesNotContain("ВОССТАНОВЛЕНИЕ", screen);
        // With the generator out, the station light goes dark, the flashlight and mask come on,
        // and air stops recovering.
        Assert.Equal(0f, stationLight.intensity);
        Assert.True(flashlight.enabled);
        Assert.True(MaskOn);

        float air = Air;
        Host.Wait(10f);
        // Air then drains about 1.0526 a second, 10.526 in 10 s.
        Assert.Equal(air - 10.526f, Air, 1);
        Assert.DoesNotContain("КРИТИЧЕСКИ МАЛО ВОЗДУХА", Host.Screen());
        // This wait brings air down to about 10.5, still above the warning. A second later it is
        // between 9 and 10 and the critical-air warning shows.
        Host.Wait((Air - 10.5f) / 1.0526316f);
        Assert.DoesNotContain("КРИТИЧЕСКИ МАЛО ВОЗДУХА", Host.Screen());
        Host.Wait(1f);
        Assert.InRange(Air, 9f, 10f);
        Assert.Contains("КРИТИЧЕСКИ МАЛО ВОЗДУХА", Host.Screen());
    }

    [Fact]
    public void PauseStopsTimeResumesAndItsMenuSavesToTheMainMenuAndQuits()
    {
        NewGame();
        Host.Press("esc");
        Assert.Contains("ПАУЗА", Host.Screen());
        float remaining = OxygenSystem.RemainingSurvivalSeconds, fuel = GeneratorRefueling.CurrentFuelPercent;
        int clock = Clock();
        Host.Wait(5f);
        // While paused, time left, fuel and clock all stand still. The pause button Ⅱ and the
        // pause menu's continue button open and close the pause as esc does.
        Assert.Equal(remaining, OxygenSystem.RemainingSurvivalSeconds);
        Assert.Equal(fuel, GeneratorRefueling.CurrentFuelPercent);
        Assert.Equal(clock, Clock());
        Host.Press("esc");
        Host.Wait(1f);
        Assert.DoesNotContain("ПАУЗА", Host.Screen());
        Assert.True(Clock() > clock);

        Assert.Null(Host.Click("Ⅱ"));
        Assert.Contains("ПАУЗА", Host.Screen());
        clock = Clock();
        Host.Wait(2f);
        Assert.Equal(clock, Clock());
        Assert.Null(Host.Click("ПРОДОЛЖИТЬ"));
        Host.Wait(1f);
        Assert.DoesNotContain("ПАУЗА", Host.Screen());
        Assert.True(Clock() > clock);

        Host.Hold("d", 1f);
        Assert.Null(Host.Click("Ⅱ"));
        float x = Position("Player").x;
        // Going to the main menu from pause saves the player's x, so continue is on afterwards;
        // the pause menu's quit then ends the program.
        Assert.Null(Host.Click("В ГЛАВНОЕ МЕНЮ"));
        Host.Wait(1f);
        string menu = Host.Screen();
        Assert.Contains("== MainMenu ==", menu);
        Assert.Contains("[button] ПРОДОЛЖИТЬ Hit Area\n", menu);
        string save = PlayerPrefs.GetString("METRO2050_RUN_SAVE_V1", "");
        Assert.Equal(x, JsonDocument.Parse(save).RootElement.GetProperty("playerX").GetSingle(), 2);

        Assert.Null(Host.Click("ПРОДОЛЖИТЬ"));
        Host.Wait(1f);
        Assert.Contains("== SampleScene ==", Host.Screen());
        Assert.Null(Host.Click("Ⅱ"));
        Assert.Null(Host.Click("ВЫХОД ИЗ ИГРЫ"));
        Assert.False(Host.IsRunning);
    }

    [Fact]
    public void TheClockAndDayFollowTheRemainingTimeAndTheLastSecondStaysOnDayFiveAt2359()
    {
        NewGame();
        (float remaining, int day, int hour, int minute)[] cases =
        {
            (900f, 1, 0, 0), (720f, 2, 0, 0), (500f, 3, 5, 20), (450f, 3, 12, 0), (180f, 5, 0, 0), (0.01f, 5, 23, 59)
        };
        foreach (var c in cases)
        {
            // Worked case: 500 s left is 400 s elapsed, day 3 (360 to 539 s), and 40 s in at 8
            // minutes a second is 320 minutes, 05:20. The last case would run past day 5 but is
            // held at 23:59 on day 5.
            OxygenSystem.RestoreSaveState(100f, c.remaining);
            Host.Step();    // one frame of 1/60 s passes before the clock is read
            Assert.Equal((c.day, c.hour, c.minute),
                (OxygenSystem.CurrentGameDay, OxygenSystem.CurrentGameHour24, OxygenSystem.CurrentGameMinute));
        }
        Assert.Contains("23:59", Host.Screen());
        // The final case runs the time out, ending the run.
        Assert.True(OxygenSystem.IsRunEnded);
    }

    [Fact]
    public void TheMaskIsOnInTheTunnelOrWhenTheGeneratorIsOutAndAirRecoversOnlyInTheStation()
    {
        OxygenSystem.RestoreSaveState(50f, 900f);      // air on a player outside both game scenes stands still
        new GameObject("Player").AddComponent<OxygenSystem>();
        Host.Wait(1f);
        Assert.Equal(50f, Air);

        Host.Quit();                                   // a fresh run for the game scenes
        Host.Start("MainMenu");
        NewGame();
        // An empty generator puts the mask on even in the station, and air drains about 1.05 a
        // second. Refuelling takes the mask off, and recovery brings air back to 100 within a
        // second.
        GeneratorRefueling.RestoreFuel(0f, 100f);
        Host.Wait(1f);
        float air = Air;
        Host.Wait(1f);
        Assert.True(MaskOn);
        Assert.Equal(air - 1.05f, Air, 1);

        GeneratorRefueling.RestoreFuel(50f, 100f);
        Host.Wait(1f);
        Assert.False(MaskOn);
        Assert.Equal(100f, Air);

        // In the tunnel the mask is on even with the generator running, and air drains with no
        // recovery.
        Host.Hold("w", 2f);
        Host.Wait(1f);
        Assert.Contains("== TunnelScene ==", Host.Screen());
        Assert.True(GeneratorRefueling.IsGeneratorRunning);
        Assert.True(MaskOn);
        air = Air;
        Host.Wait(1f);
        Assert.Equal(air - 1.05f, Air, 1);
        Assert.DoesNotContain("ВОССТАНОВЛЕНИЕ", Host.Screen());
    }

    [Fact]
    public void GeneratorFuelStandsStillBeforeItIsInitialisedWhenEmptyOrAtAZeroRate()
    {
        // After a reset the fuel is not initialised: advancing leaves it at 0, yet the generator
        // counts as running.
        GeneratorRefueling.ResetForNewRun();
        GeneratorRefueling.AdvanceFuel(10f);
        Assert.Equal(0f, GeneratorRefueling.CurrentFuelAmount);
        Assert.True(GeneratorRefueling.IsGeneratorRunning);

        GeneratorRefueling.RestoreFuel(30f, 100f);       // initialised, but no generator has set a rate
        GeneratorRefueling.AdvanceFuel(10f);
        Assert.Equal(30f, GeneratorRefueling.CurrentFuelAmount);

        new GameObject("Generator").AddComponent<GeneratorRefueling>();   // a generator sets 0.155 a second
        GeneratorRefueling.AdvanceFuel(10f);
        // 30 − 0.155 × 10 = 28.45.
        Assert.Equal(28.45f, GeneratorRefueling.CurrentFuelAmount, 3);

        GeneratorRefueling.RestoreFuel(0.01f, 100f);     // at or below 0.01 counts as empty
        GeneratorRefueling.AdvanceFuel(10f);
        Assert.Equal(0.01f, GeneratorRefueling.CurrentFuelAmount);
        // Empty fuel is not advanced further, and the generator reports stopped.
        Assert.False(GeneratorRefueling.IsGeneratorRunning);
    }

    [Fact]
    public void PauseIsIgnoredOnceTheRunHasEnded()
    {
        NewGame();
        // With 0.01 s left, time runs out within one frame, so the run has ended before esc and
        // the pause button are tried. Neither opens the pause menu, and time stays frozen.
        OxygenSystem.RestoreSaveState(100f, 0.01f);
        Host.Step();
        Assert.True(OxygenSystem.IsRunEnded);
        Host.Press("esc");
        Assert.Null(Host.Click("Ⅱ"));
        Assert.DoesNotContain("ПАУЗА", Host.Screen());
        Assert.Equal(0f, Time.timeScale);
    }
}
