/*
 * Builds a Gocha for a factory's gocha at the given index, reading its trigger level, target,
 * multiplier and property from BalanceDataManager and passing them to Init.
 */
using UnityEngine;

public class GochaBuilder
{
    public static Gocha Instantiate(string factoryName, int index)
    {
        Gocha newGocha = new Gocha();
        newGocha.Init(BalanceDataManager.GetGochaTriggerWithIndex(factoryName, index),
            BalanceDataManager.GetGochaTargetNameWithIndex(factoryName, index), BalanceDataManager.GetGochaTargetTypeWithIndex(factoryName, index),
            BalanceDataManager.GetGochaMultiplierWithIndex(factoryName, index), BalanceDataManager.GetGochaPropertyWithIndex(factoryName, index));

        return newGocha;
    }
}
