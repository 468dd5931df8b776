/// <summary>
/// How many dynamic objects to keep on screen: from min to max.
/// </summary>
[System.Serializable]
public struct DensityValues
{
	public int min;
	public int max;

	public DensityValues(int min, int max)
	{
		this.min = min;
		this.max = max;
	}
}
