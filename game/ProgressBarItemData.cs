/// <summary>
/// Speed preset for progress-bar items: movement speed, its AnimationSpeed category and a distance
/// value.
/// </summary>
public struct ProgressBarItemData
{
    public int distance;
    public float speed;
    public ProgressBarAnimation.AnimationSpeed speedType;
    public ProgressBarItemData(ProgressBarAnimation.AnimationSpeed type, float speed, int distance)
    {
        this.speed = speed;
        this.distance = distance;
        speedType = type;
    }
}
