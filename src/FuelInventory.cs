/*
 * Holds static carried-fuel state: a current count capped at three and a running total that
 * spending never lowers.
 */
using UnityEngine;

public static class FuelInventory
{
    public const int MaximumCarryCapacity = 3;

    public static int Count { get; private set; }
    public static int TotalCollected { get; private set; }

    public static void Add(int amount)
    {
        TryAdd(amount);
    }

    public static bool TryAdd(int amount)
    {
        // Rejects zero, negative and any amount that would exceed the cap. With 2 carried,
        // TryAdd(2) fails and leaves both values unchanged.
        if (amount <= 0 || Count + amount > MaximumCarryCapacity)
        {
            return false;
        }

        Count += amount;
        TotalCollected += amount;

        return true;
    }

    public static void Restore(int count, int totalCollected)
    {
        Count = count < 0
            ? 0
            : count;

        Count = Count > MaximumCarryCapacity
            ? MaximumCarryCapacity
            : Count;

        // The restored total is raised to at least the restored count.
        TotalCollected = totalCollected < Count
            ? Count
            : totalCollected;
    }

    public static void ResetForNewRun()
    {
        Count = 0;
        TotalCollected = 0;
    }

    public static bool TrySpend(int amount)
    {
        if (amount <= 0 || Count < amount)
        {
            return false;
        }

        Count -= amount;
        return true;
    }
}
