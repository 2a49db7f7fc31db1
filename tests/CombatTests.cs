/*
 * Runs end-to-end xUnit tests of the game's combat. Each test starts a run with NewGame, drives
 * input and simulated time through Host, and checks positions, health, kill and wave counters and
 * the on-screen text. The helpers find mutants by name prefix in name order and shots in x order,
 * so the tests can index and compare them stably between calls. SetClock jumps the day clock
 * through OxygenSystem's save-restore call, and other tests call TakeDamage,
 * NightWaveManager.RestoreState and NotifyWaveEnemyKilled directly. The asserted kill counts
 * assume NewGame starts MonsterAI2D.TotalKills at zero.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// Combat, mutants, the tunnel patrol and the night waves.
public class CombatTests : Play
{
    // Moves the run's clock through the game's save-restore entry point: seconds since the day-1
    // morning (180 s a day; 19:00 of day 1 is 142.5 s, 21:00 is 157.5 s), with full air.
    private static void SetClock(float elapsedSeconds) => OxygenSystem.RestoreSaveState(100f, 900f - elapsedSeconds);

    /// <summary>
    /// Matching by prefix lets "Station Mutant" cover the per-day names such as "Station Mutant -
    /// Day 1". Name order keeps indexes stable, which the tunnel test relies on when it compares
    /// whole arrays.
    /// </summary>
    private static MonsterAI2D[] Mutants(string prefix) =>
        Object.FindObjectsByType<MonsterAI2D>(FindObjectsSortMode.None).Where(m => m.name.StartsWith(prefix)).OrderBy(m => m.name).ToArray();

    /// <summary>
    /// Sorted by x, so neighbouring entries of a held burst can be compared as spacing.
    /// </summary>
    private static MonsterProjectile2D[] Shots() =>
        Object.FindObjectsByType<MonsterProjectile2D>(FindObjectsSortMode.None).OrderBy(s => s.transform.position.x).ToArray();

    /// <summary>
    /// Passing true counts inactive descendants too, and the target itself is counted if it bears
    /// the name.
    /// </summary>
    private static int Marks(Component target) =>
        target.GetComponentsInChildren<Transform>(true).Count(t => t.name == "Pixel Impact Mark");

    /// <summary>
    /// Steps a 60th of a second at a time, for at most seconds × 60 frames (3 s allows 180), and
    /// stops early once the condition holds. The final assert fails the test if the condition never
    /// held.
    /// </summary>
    private static void WaitUntil(Func<bool> condition, float seconds)
    {
        for (int frame = 0; frame < seconds * 60f && !condition(); frame++) Host.Wait(1f / 60f);
        Assert.True(condition());
    }

    private static void WaitForScene(string scene) => WaitUntil(() => SceneManager.GetActiveScene().name == scene, 3f);

    /// <summary>
    /// First throws on an empty array, so callers wait for mutants to exist before calling this.
    /// </summary>
    private static MonsterAI2D Nearest(MonsterAI2D[] mutants) =>
        mutants.OrderBy(m => Vector2.Distance(m.transform.position, Position("Player"))).First();

    [Fact]
    public void HoldingTheMouseFiresFromTheMuzzleEvery028SecondsAndThreeHitsKillADayOneMutant()
    {
        NewGame();
        Vector3 muzzle = Position("Weapon Muzzle Point");
        Host.Press("mouse");
        // One press gives exactly one shot, 0.035 ahead of the muzzle in x and at its height.
        Vector3 shot = Assert.Single(Shots()).transform.position;
        Assert.Equal(muzzle.x + 0.035f, shot.x, 3);
        Assert.Equal(muzzle.y, shot.y, 3);
        // The shot still exists at 1.75 s and is gone by 1.85 s, which brackets its lifetime.
        Host.Wait(1.75f);
        Assert.Single(Shots());
        Host.Wait(0.1f);
        Assert.Empty(Shots());

        // All shots move at one speed, so each x gap between neighbours is the firing interval
        // times that speed.
        Host.Hold("mouse", 1f);
        float[] xs = Shots().Select(s => s.transform.position.x).ToArray();
        Assert.Equal(4, xs.Length);
        for (int i = 1; i < xs.Length; i++) Assert.InRange(xs[i] - xs[i - 1], 3.9f, 4.6f);
        // Lets the burst expire, so Shots() is empty again for the hit checks below.
        Host.Wait(2f);

        // 157.4 s is a tenth of a second before 21:00 (157.5 s) on day 1, so the day-one wave
        // appears within the next second.
        SetClock(157.4f);
        WaitUntil(() => Mutants("Station Mutant").Length == 2, 1f);
        MonsterAI2D first = Nearest(Mutants("Station Mutant"));
        // Turns the player north, toward the wave entering near y 5.75, so the shots below travel
        // at it.
        Host.Press("w");
        for (int hit = 1; hit <= 2; hit++)
        {
            Host.Press("mouse");
            // 0.45 s lets each shot reach the mutant and vanish before the next press, so shots
            // never overlap.
            Host.Wait(0.45f);
            Assert.Empty(Shots());
            Assert.Equal(hit, Marks(first));
            Assert.False(first.IsDead);
        }
        Assert.Contains("УБИТО МУТАНТОВ: 0", Host.Screen());
        Host.Press("mouse");
        Host.Wait(0.45f);
        // The destroyed mutant compares equal to null although the test still holds the reference.
        Assert.True(first == null);
        Assert.Single(Mutants("Station Mutant"));
        Assert.Equal(1, MonsterAI2D.TotalKills);
        Assert.Contains("УБИТО МУТАНТОВ: 1", Host.Screen());

        // In the tunnel, a shot west vanishes on the sealed grille 14 units away, before its 1.8 s.
        Host.Hold("w", 2f);
        WaitForScene("TunnelScene");
        // Faces west for the shot described above.
        Host.Press("a");
        Host.Press("mouse");
        Host.Wait(0.8f);
        Assert.Single(Shots());
        Host.Wait(0.3f);
        Assert.Empty(Shots());
    }

    [Fact]
    public void AMutantChasesStopsInReachAndStrikesTwiceItsDamageEachIntervalWhileTheStationHeals()
    {
        NewGame();
        SetClock(157.4f);
        WaitUntil(() => Mutants("Station Mutant").Length == 2, 1f);
        MonsterAI2D attacker = Nearest(Mutants("Station Mutant"));
        // The attacker starts at the entrance, y between 5.5 and 6.1.
        Assert.InRange(attacker.transform.position.y, 5.5f, 6.1f);

        WaitUntil(() => PlayerCombat2D.CurrentHealth < 100f, 6f);
        Vector3 stand = attacker.transform.position;
        // The chase stops 0.8 to 0.9 from the player instead of overlapping it.
        Assert.InRange(Vector2.Distance(stand, Position("Player")), 0.8f, 0.9f);
        // The first strike takes 16: 100 → 84.
        Assert.Equal(84f, PlayerCombat2D.CurrentHealth, 1);
        Assert.Contains("ЗДОРОВЬЕ: 84 / 100", Host.Screen());

        // Over the next 1.05 s the station heals about 0.2 and the mutant stays where it stopped.
        // By 1.2 s a second strike of 16 lands: 84.2 − 16 ≈ 68.2. So the strike interval lies
        // between 1.05 and 1.2 s.
        Host.Wait(1.05f);
        Assert.InRange(PlayerCombat2D.CurrentHealth, 84.2f, 84.23f);
        Assert.Equal(stand, attacker.transform.position);
        Host.Wait(0.15f);
        Assert.InRange(PlayerCombat2D.CurrentHealth, 68.2f, 68.3f);
        // The display rounds up: 68.2 to 68.3 shows as 69.
        Assert.Contains("ЗДОРОВЬЕ: 69 / 100", Host.Screen());

        // The other one has the attacker in its line of sight, so it does not chase but patrols.
        MonsterAI2D other = Mutants("Station Mutant").Single(m => m != attacker);
        Assert.True(Vector2.Distance(other.transform.position, Position("Player")) > 2.5f);
    }

    [Fact]
    public void TheTunnelPatrolSpawnsTenApartPersistsHiddenOutsideKeepsItsDeadAndANewRunClearsIt()
    {
        NewGame();
        // Walking north for 2 s leaves the station for TunnelScene.
        Host.Hold("w", 2f);
        WaitUntil(() => Mutants("Tunnel Mutant").Length > 0, 2f);
        Assert.Equal("TunnelScene", SceneManager.GetActiveScene().name);
        MonsterAI2D[] patrol = Mutants("Tunnel Mutant");
        Assert.Equal(10, patrol.Length);
        Vector2[] spawns = patrol.Select(m => (Vector2)m.transform.position).ToArray();
        // Spawn rules: at least 12 from the player, at least 6.5 from every other mutant, and no
        // solid collider but its own within 0.82.
        for (int i = 0; i < spawns.Length; i++)
        {
            Assert.True(Vector2.Distance(spawns[i], Position("Player")) >= 12f);
            for (int j = i + 1; j < spawns.Length; j++) Assert.True(Vector2.Distance(spawns[i], spawns[j]) >= 6.5f);
            GameObject self = patrol[i].gameObject;
            Assert.All(Physics2D.OverlapCircleAll(spawns[i], 0.82f), c => Assert.True(c.isTrigger || c.gameObject == self));
        }

        // Out of sight, each walks the first leg of its route, 1.8 to the west.
        Host.Wait(0.5f);
        for (int i = 0; i < patrol.Length; i++)
        {
            Assert.Equal(spawns[i].y, patrol[i].transform.position.y, 3);
            Assert.InRange(spawns[i].x - patrol[i].transform.position.x, 0.85f, 1f);
        }

        // 10 damage kills patrol[0]; 0.5 only wounds patrol[1] and leaves a hit mark, which is
        // checked later.
        patrol[0].TakeDamage(10f);
        Host.Wait(0.1f);
        Assert.Equal(9, Mutants("Tunnel Mutant").Length);
        patrol[1].TakeDamage(0.5f);

        // Walking west for 1 s returns to SampleScene.
        Host.Hold("a", 1f);
        WaitForScene("SampleScene");
        Host.Wait(0.5f);
        // While outside, no patrol mutant is found by name, yet their group object survives the
        // scene change.
        Assert.Equal("", Host.Find("Tunnel Mutant - Patrol"));
        GameObject group = GameObject.Find("Persistent Tunnel Mutant Group");
        Assert.NotNull(group);
        // The hit mark's 7.6 s run out while its mutant is hidden, and it is gone on return.
        Host.Wait(8f);

        Host.Hold("w", 2f);
        WaitForScene("TunnelScene");
        Host.Wait(0.5f);
        // The nine survivors are the same objects as before, the patrol minus the dead first one.
        // Both sides are in name order.
        Assert.Equal(patrol.Skip(1).OrderBy(m => m.name), Mutants("Tunnel Mutant"));
        Assert.Equal(9, Host.Find("Tunnel Mutant - Patrol").Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
        Assert.Equal(0, Marks(patrol[1]));

        // Leaves through the pause menu to MainMenu and starts a fresh run.
        Assert.Null(Host.Click("Pause"));
        Assert.Null(Host.Click("В ГЛАВНОЕ МЕНЮ"));
        WaitForScene("MainMenu");
        NewGame();
        // The new run destroyed the old group.
        Assert.True(group == null);
        Host.Hold("w", 2f);
        WaitUntil(() => Mutants("Tunnel Mutant").Length > 0, 3f);
        Assert.Equal(10, Mutants("Tunnel Mutant").Length);
        // The fresh patrol is ten new mutants, none of them kept from the old run.
        Assert.DoesNotContain(Mutants("Tunnel Mutant"), m => patrol.Contains(m));
    }

    [Fact]
    public void NightWarningAt19ThenTheDayOneWaveAt21ComesFromTheEntranceAndKillingItShowsWaveRepelled()
    {
        NewGame();
        // 142 s is half a second before 19:00 (142.5 s). The warning must be absent at 142.2 s and
        // shown by 142.7 s.
        SetClock(142f);
        Host.Wait(0.2f);
        Assert.DoesNotContain("ВНИМАНИЕ!", Host.Screen());
        Host.Wait(0.5f);
        Assert.Contains("ВНИМАНИЕ! / До нападения мутантов осталось два игровых часа! / ВОЗВРАЩАЙСЯ НА БАЗУ!", Host.Screen());

        // 157.3 s: no wave at 157.4 s, and both the wave and its alert by 157.6 s. This brackets
        // 21:00 at 157.5 s.
        SetClock(157.3f);
        Host.Wait(0.1f);
        Assert.Empty(Mutants("Station Mutant"));
        Host.Wait(0.2f);
        Assert.Contains("ВНИМАНИЕ! НА СТАНЦИЮ НАПАДАЮТ!", Host.Screen());
        MonsterAI2D[] wave = Mutants("Station Mutant - Day 1");
        Assert.Equal(2, wave.Length);
        // Both mutants spawn within 0.5 of the entrance at (0, 5.75).
        Assert.All(wave, m => Assert.True(Vector2.Distance(m.transform.position, new Vector2(0f, 5.75f)) < 0.5f));
        float before = Vector2.Distance(Nearest(wave).transform.position, Position("Player"));
        Host.Wait(1f);
        // The nearest one closes in by more than 1.4 units in one second.
        Assert.True(Vector2.Distance(Nearest(wave).transform.position, Position("Player")) < before - 1.4f);

        // Facing north and firing for 3 s clears the wave, which marks day 1 as completed.
        Host.Press("w");
        Host.Hold("mouse", 3f);
        Assert.Empty(Mutants("Station Mutant"));
        Assert.Contains("ВОЛНА ОТБИТА", Host.Screen());
        Assert.Equal(1, NightWaveManager.CompletedWaveDay);
    }

    [Fact]
    public void WavesMissedWhileAwayAreFoughtOnReturnOneDayAtATimeAndReentryBringsBackOnlySurvivors()
    {
        NewGame();
        Host.Hold("w", 2f);
        WaitForScene("TunnelScene");
        // 180 + 157.6 = 337.6 s is just past 21:00 of day 2 (337.5 s), so the waves of both days
        // are due while the player is in the tunnel.
        SetClock(180f + 157.6f);
        Host.Wait(0.5f);
        Assert.Contains("ВНИМАНИЕ! НА СТАНЦИЮ НАПАДАЮТ!", Host.Screen());
        // The alert shows, but no mutant spawns while the player is away.
        Assert.Empty(Mutants("Station Mutant"));

        Host.Hold("a", 1f);
        WaitForScene("SampleScene");
        // On return only day 1's two mutants come out; day 2 waits until they are dead.
        WaitUntil(() => Mutants("Station Mutant").Length > 0, 1f);
        MonsterAI2D[] dayOne = Mutants("Station Mutant - Day 1");
        Assert.Equal(2, dayOne.Length);
        Assert.Equal(2, Mutants("Station Mutant").Length);
        // Back at the entrance, right beside them: each shot down touches both, three kill both.
        Host.Press("s");
        Host.Hold("mouse", 0.7f);
        Assert.All(dayOne, m => Assert.True(m == null));
        Assert.Contains("ВОЛНА ОТБИТА", Host.Screen());
        // Clearing day 1 brings day 2's three mutants.
        MonsterAI2D[] dayTwo = Mutants("Station Mutant - Day 2");
        Assert.Equal(3, dayTwo.Length);

        // One day-2 mutant dies before leaving. On re-entry only its two survivors return, and day
        // 1 stays the last completed day.
        dayTwo[0].TakeDamage(10f);
        Host.Hold("w", 1f);
        WaitForScene("TunnelScene");
        Host.Hold("a", 1f);
        WaitForScene("SampleScene");
        WaitUntil(() => Mutants("Station Mutant").Length > 0, 1f);
        Assert.Equal(2, Mutants("Station Mutant - Day 2").Length);
        Assert.Equal(2, Mutants("Station Mutant").Length);
        Assert.Equal(1, NightWaveManager.CompletedWaveDay);
    }

    [Fact]
    public void MutantRulesDeadIgnoresHitsAndCountsOnceNonPositiveDamageDoesNothingConfigureDoublesDamageAndKeepsMinimums()
    {
        NewGame();
        // Builds a mutant by hand with a body and collider, and gives it one route point at its
        // own spawn.
        MonsterAI2D Spawn(Vector2 at, float health, float detection, float damage, float cooldown)
        {
            GameObject go = new GameObject("Test Mutant");
            go.transform.position = at;
            go.AddComponent<Rigidbody2D>();
            go.AddComponent<CircleCollider2D>();
            MonsterAI2D mutant = go.AddComponent<MonsterAI2D>();
            mutant.Configure(health, 0f, detection, damage, cooldown, new[] { at }, Color.white);
            return mutant;
        }

        // Damage 5 strikes for 10.
        MonsterAI2D striker = Spawn(new Vector2(0.6f, 0f), 5f, 9f, 5f, 10f);
        Host.Wait(1f / 60f);
        // One frame at 0.6 from the player is enough for a strike: 100 − 2 × 5 = 90.
        Assert.Equal(90f, PlayerCombat2D.CurrentHealth, 1);

        // After death further hits change nothing: the kill count stays 1 and no new mark appears.
        striker.TakeDamage(100f);
        Assert.True(striker.IsDead);
        Assert.Equal(1, MonsterAI2D.TotalKills);
        int marks = Marks(striker);
        striker.TakeDamage(100f);
        striker.TakeDamage(1f, Vector2.zero);
        Assert.Equal(1, MonsterAI2D.TotalKills);
        Assert.Equal(marks, Marks(striker));
        // The flecks of the killing blow have no parent, and they go with the rest.
        Host.Wait(0.7f);
        Assert.Equal("", Host.Find("Pixel Impact Fleck"));

        // All minimums: health 1, detection 0.5 (the player 0.45 away is seen), damage 0.1 doubled.
        float health = PlayerCombat2D.CurrentHealth;
        MonsterAI2D weakest = Spawn(new Vector2(0.45f, 0f), 0f, 0f, 0f, 0f);
        Host.Wait(1f / 60f);
        // The strike takes 2 × 0.1 = 0.2, and the station's healing of 0.2 per second adds back
        // 0.2/60 ≈ 0.0033 in the one frame.
        Assert.Equal(health - 0.2f + 0.2f / 60f, PlayerCombat2D.CurrentHealth, 3);

        weakest.TakeDamage(0f);
        weakest.TakeDamage(-3f);
        // Zero and negative hits do not even add a hit-effect component.
        Assert.Null(weakest.GetComponent<HitVisualEffects2D>());
        // Health is raised to the minimum of 1: 0.6 leaves 0.4, and 0.5 more kills.
        weakest.TakeDamage(0.6f);
        Assert.False(weakest.IsDead);
        weakest.TakeDamage(0.5f);
        Assert.True(weakest.IsDead);
        Assert.Equal(2, MonsterAI2D.TotalKills);
    }

    [Fact]
    public void NightWaveRestoreClampsAndKillsOfOtherDaysAreIgnored()
    {
        NightWaveManager.RestoreState(0, 1, 3, 0, 0);
        Assert.Equal(3, NightWaveManager.ScheduledWaveDay);
        Assert.Equal(3, NightWaveManager.CompletedWaveDay);

        // Each of these active-day values is rejected, leaving no active wave and nothing
        // remaining.
        foreach (int activeDay in new[] { 2, 3, 6, 0 })
        {
            NightWaveManager.RestoreState(0, 5, 3, activeDay, 3);
            Assert.Equal(0, NightWaveManager.ActiveWaveDay);
            Assert.Equal(0, NightWaveManager.ActiveWaveRemaining);
        }

        // The remaining count passed as 99 is capped at day + 1, so day 3 gives 4.
        foreach ((int day, int cap) in new[] { (1, 2), (3, 4), (5, 6) })
        {
            NightWaveManager.RestoreState(0, 5, day - 1, day, 99);
            Assert.Equal(day, NightWaveManager.ActiveWaveDay);
            Assert.Equal(cap, NightWaveManager.ActiveWaveRemaining);
        }

        // Only kills reported for the active day 2 count down, and 1, 3 and 0 are ignored. The
        // second day-2 kill ends the wave and makes 2 the completed day.
        NightWaveManager.RestoreState(2, 2, 1, 2, 2);
        NightWaveManager.NotifyWaveEnemyKilled(1);
        NightWaveManager.NotifyWaveEnemyKilled(3);
        NightWaveManager.NotifyWaveEnemyKilled(0);
        Assert.Equal(2, NightWaveManager.ActiveWaveRemaining);
        NightWaveManager.NotifyWaveEnemyKilled(2);
        Assert.Equal(1, NightWaveManager.ActiveWaveRemaining);
        NightWaveManager.NotifyWaveEnemyKilled(2);
        Assert.Equal(0, NightWaveManager.ActiveWaveRemaining);
        Assert.Equal(0, NightWaveManager.ActiveWaveDay);
        Assert.Equal(2, NightWaveManager.CompletedWaveDay);
    }

    [Fact]
    public void ThePlayersHitsMarkTheSideFacingTheAttackerAndRejectedOnesInvulnerableNonPositiveOrAfterTheRunEndedChangeNothing()
    {
        NewGame();
        PlayerCombat2D player = Object.FindFirstObjectByType<PlayerCombat2D>();
        // Checks that a hit changes nothing: health, mark count and the whole screen text all stay
        // as they were.
        void Rejected(float amount)
        {
            float health = PlayerCombat2D.CurrentHealth;
            int marks = Marks(player);
            string screen = Host.Screen();
            player.TakeDamage(amount, new Vector2(1f, 0f));
            Assert.Equal(health, PlayerCombat2D.CurrentHealth);
            Assert.Equal(marks, Marks(player));
            Assert.Equal(screen, Host.Screen());
        }

        // The first hit lands: 100 → 90, with one mark.
        player.TakeDamage(10f, new Vector2(1f, 0f));
        Assert.Equal(90f, PlayerCombat2D.CurrentHealth);
        Assert.Equal(1, Marks(player));
        // The hit is rejected at once and again 0.6 s later, so invulnerability lasts past 0.6 s.
        Rejected(10f);
        Host.Wait(0.6f);
        Rejected(10f);
        Host.Wait(0.1f);
        Rejected(-5f);
        Rejected(0f);
        // The window is over, and the non-positive hits opened none. Facing left flips the sprite,
        // and each mark still sits on the side facing the attacker at x = 1.
        Host.Hold("a", 0.1f);
        Assert.True(player.GetComponent<SpriteRenderer>().flipX);
        float health = PlayerCombat2D.CurrentHealth;
        player.TakeDamage(10f, new Vector2(1f, 0f));
        Assert.Equal(health - 10f, PlayerCombat2D.CurrentHealth);
        Assert.Equal(2, Marks(player));
        Assert.All(player.GetComponentsInChildren<Transform>(true).Where(t => t.name == "Pixel Impact Mark"),
            mark => Assert.True(mark.position.x > player.transform.position.x));
        Host.Wait(0.7f);

        // Restoring almost no air ends the run within one frame, and after that hits are rejected
        // too.
        OxygenSystem.RestoreSaveState(0.5f, 600f);
        Host.Wait(1f / 60f);
        Assert.True(OxygenSystem.IsRunEnded);
        Rejected(10f);
    }
}
