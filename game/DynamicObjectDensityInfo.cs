/*
 * Picks the minimum and maximum number of objects to show at once for a population, using five
 * inspector-set thresholds and five matching value pairs.
 */
using UnityEngine;

public class DynamicObjectDensityInfo : MonoBehaviour
{
    #region Variables
    [Header("These are groups max population")]
    [SerializeField] private float group1;
    [SerializeField] private float group2;
    [SerializeField] private float group3;
    [SerializeField] private float group4;
    [SerializeField] private float group5;

    [Header("For each group we should define min and max objects to shown simaultanoesly")]
    [SerializeField] private DensityValues densityValues_group1;
    [SerializeField] private DensityValues densityValues_group2;
    [SerializeField] private DensityValues densityValues_group3;
    [SerializeField] private DensityValues densityValues_group4;
    [SerializeField] private DensityValues densityValues_group5;
    #endregion

    #region Public Methods
    public DensityValues GetProperDensity(double population)
    {
        // Zero population yields a pair of zeros rather than the first group's values.
        if (population == 0)
            return new DensityValues(0, 0);

        // Thresholds are tested from highest to lowest with strict greater-than, so a value equal
        // to a threshold falls to the group below: with group2 at 100, population 100 gives group
        // one and 150 gives group two.
        if (population > group5)
            return densityValues_group5;
        if (population > group4)
            return densityValues_group4;
        if (population > group3)
            return densityValues_group3;
        if (population > group2)
            return densityValues_group2;

        return densityValues_group1;
    } 
    #endregion
}
