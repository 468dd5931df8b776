/*
 * Pricing and production formulas for factories, gems and population. Only FactoryRevenue and
 * NewPopulationBenefit read outside state: the current city's population effect from GameManager.
 */
using System;

public class FormulaManager
{
	/// <summary>
	/// Calculate new leveled factory total money.
	/// </summary>
	/// <returns>The level up cost.</returns>
	/// <param name="baseCost">Base cost.</param>
	/// <param name="coefficient">Coefficient.</param>
	/// <param name="level">Level.</param>
	/// <param name="levelUpAmount">Level up amount.</param>
	public static double FactoryLevelUpCost (double baseCost, float coefficient, int level, int levelUpAmount)
	{
		// Difference of two geometric-series sums, which equals baseCost times coefficient^k for k
		// from level-1 to level+levelUpAmount-2. With baseCost 10, coefficient 2, level 1 and
		// levelUpAmount 3 this gives 10*(1+2+4) = 70.
		return baseCost * ((1 - Math.Pow (coefficient, (level - 1 + levelUpAmount))) / (1 - coefficient) - (1 - Math.Pow (coefficient, level - 1)) / (1 - coefficient));
	}

	public static double FactoryManagerCost (double baseRevenue)
	{
		return baseRevenue * 10;
	}

	public static float FactoryTime (float baseTime, int multiplier)
	{
		// The int multiplier converts to float, so a positive baseTime with multiplier 0 yields
		// +Infinity instead of throwing.
		return baseTime / multiplier;
	}

	public static double FactoryRevenue (double baseRevenue, double population, int level, double multiplierCount)
	{
		// baseRevenue 2, level 3 and multiplierCount 4 give 24. With population 10 and a
		// population effect of 5 this becomes 24 + 24*50/100 = 36. A population of zero or less
		// skips the GameManager lookup.
		double revenueValue = baseRevenue * level * (multiplierCount);
		if (population <= 0) {
			return revenueValue;
		} else {
			return revenueValue + revenueValue * (population * GameManager.instance.GetCurrentCityPopulationEffect ()) / 100;
		}
	}

	public static double PopulationCount (double money)
	{
		// Floored square-root curve: 10^15 gives 150 and 4*10^15 gives 300; GemCount uses 10^3
		// instead.
		return Math.Floor (150 * Math.Sqrt (money / Math.Pow (10, 15)));
	}

	public static double GemCount (double money)
	{
		return Math.Floor (150 * Math.Sqrt (money / Math.Pow (10, 3)));
	}

	public static double GemPrice (int currentGemCount, int addedGemCount)
	{
		double gemPrice = 0;
		// Sums the prices of gems currentGemCount+1 through currentGemCount+addedGemCount; an
		// addedGemCount of 0 or less returns 0.
		for (int i = 1; i <= addedGemCount; i++) {
			gemPrice += GetNthGemPrice (currentGemCount + i);
		}
		return gemPrice;
	}

	private static double GetNthGemPrice (int nthGem)
	{
		float startCost = 190f;
		float baseCost = 1.05f;
		int range_1End = 10;
		int range_2End = 20;
		int range_3End = 35;
		int range_4End = 50;
		int range_5End = 70;
		int range_1Cof = 25;
		int range_2Cof = 13;
		int range_3Cof = 11;
		int range_4Cof = 9;
		int range_5Cof = 7;
		int range_6End = 300;
		int range_7End = 500;
		int range_8End = 800;
		float range_6Cof = 2;
		float range_7Cof = 1.5f;
		float range_8Cof = 1;
		float range_9Cof = .8f;
		float range_10Cof = .6f;
		float resultSum;

		// The price is 1.05 raised to an exponent that rises linearly, with a different step in
		// each range, and the ranges join end to end. Gem 5 gives 190+5*25 = 315, gem 10 starts
		// the second range at 440, and every gem from 70 on starts from 1010.
		if (nthGem < range_1End) {
			resultSum = startCost + nthGem * range_1Cof;
		} else if (nthGem < range_2End) {
			int n = nthGem - range_1End;
			startCost += range_1End * range_1Cof;
			resultSum = startCost + n * range_2Cof;
		} else if (nthGem < range_3End) {
			int n = nthGem - range_2End;
			startCost = startCost + range_1End * range_1Cof + (range_2End - range_1End) * range_2Cof;
			resultSum = startCost + n * range_3Cof;
		} else if (nthGem < range_4End) {
			int n = nthGem - range_3End;
			startCost = startCost + range_1End * range_1Cof + (range_2End - range_1End) * range_2Cof +
			(range_3End - range_2End) * range_3Cof;
			resultSum = startCost + n * range_4Cof;
		} else if (nthGem < range_5End) {
			int n = nthGem - range_4End;
			startCost = startCost + range_1End * range_1Cof + (range_2End - range_1End) * range_2Cof +
			(range_3End - range_2End) * range_3Cof + (range_4End - range_3End) * range_4Cof;
			resultSum = startCost + n * range_5Cof;
		} else {
			startCost = startCost + range_1End * range_1Cof + (range_2End - range_1End) * range_2Cof +
			(range_3End - range_2End) * range_3Cof + (range_4End - range_3End) * range_4Cof +
			(range_5End - range_4End) * range_5Cof;

			// This branch returns the same value the final return would give. Gem 299 reaches
			// 1010+229*2 = 1468, and the ranges from 300, 500, 800 and 1200 start at 1470, 1770,
			// 2070 and 2390.
			if (nthGem < range_6End) {
				int n = nthGem - range_5End;
				resultSum = startCost + (n) * range_6Cof;
				return Math.Pow (baseCost, resultSum);
			} else if (nthGem < range_7End) {
				int n = nthGem - range_6End;
				startCost += (range_6End - range_5End) * range_6Cof;
				resultSum = startCost + (n) * range_7Cof;
			} else if (nthGem < range_8End) {
				int n = nthGem - range_7End;
				startCost = startCost + (range_6End - range_5End) * range_6Cof +
				(range_7End - range_6End) * range_7Cof;
				resultSum = startCost + (n) * range_8Cof;
			} else if (nthGem < 1200) {
				int n = nthGem - range_8End;
				startCost = startCost + (range_6End - range_5End) * range_6Cof +
				(range_7End - range_6End) * range_7Cof + (range_8End - range_7End) * range_8Cof;
				resultSum = startCost + (n) * range_9Cof;
			} else {
				int n = nthGem - 1200;
				startCost = startCost + (range_6End - range_5End) * range_6Cof +
				(range_7End - range_6End) * range_7Cof + (range_8End - range_7End) * range_8Cof +
				(1200 - range_8End) * range_9Cof;
				resultSum = startCost + (n) * range_10Cof;
			}
		}
		return Math.Pow (baseCost, resultSum);
	}

	public static double NewPopulationBenefit (double newPopulation, double allPopulation)
	{
		// Divides the revenue factor for all population by the factor for the old population
		// alone, using FactoryRevenue's 1 + population*effect/100. An effect of 5 makes
		// coefficient 20, so newPopulation 20 of 60 gives (40/20+1+20/20)/(40/20+1) = 4/3.
		float coefficient = 100 / GameManager.instance.GetCurrentCityPopulationEffect ();
		double oldPopulationAmount = allPopulation - newPopulation;
		double oldPopulationBenefit = (oldPopulationAmount / coefficient) + 1;
		double newPopulationBenefit = newPopulation / coefficient;
		return (oldPopulationBenefit + newPopulationBenefit) / oldPopulationBenefit;
	}
}
