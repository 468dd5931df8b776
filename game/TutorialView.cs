/// <summary>
/// Shared members of the tutorial steps' views; the steps import it with "using static".
/// </summary>
public static class TutorialView
{
}
