// The population window's own figures: its residents and potential counters are not the header's
// money view.
using static Host.SceneKit;

namespace Host
{
    public static class ScenesReset
    {
        public static void Build(GUIManager gui)
        {
            Set(gui._resetView, "residentalPopulation", Add<MoneyView>("Residents", gui._resetView.gameObject));
            Set(gui._resetView, "potentialPopulation", Add<MoneyView>("Potential", gui._resetView.gameObject));
        }
    }
}
