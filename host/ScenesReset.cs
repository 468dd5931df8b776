// The population window's own figures: its residents and potential counters are not the header's
// money view. The reset's explosion over the city: dynamites, Al TNT walking to them, the fuse and
// the panel the player taps to blow it.
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static class ScenesReset
    {
        const int Dynamites = 3;

        public static void Build(GUIManager gui, ResetManager manager, GameObject city, SceneLinks links)
        {
            // The reset result window is left through its panel (OnMainPanelFall), never by a close
            // button of its own: the scene leaves that field empty.
            links.afterFill.Add(() =>
            {
                Object.Destroy(Get<Button>(gui._resetResultView, "_closeButton").gameObject);
                Set(gui._resetResultView, "_closeButton", null);
            });
            Set(gui._resetView, "residentalPopulation", Add<MoneyView>("Residents", gui._resetView.gameObject));
            Set(gui._resetView, "potentialPopulation", Add<MoneyView>("Potential", gui._resetView.gameObject));

            ResetEffectExplosion effect = Add<ResetEffectExplosion>("ResetEffect", city);
            GameObject eg = effect.gameObject;
            Set(manager, "_resetEffect", effect);
            Set(effect, "_clickablePanel", Add<Button>("ClickablePanel", eg, false));
            var dynamites = new ResetDynamite[Dynamites];
            for (int i = 0; i < dynamites.Length; i++) dynamites[i] = Add<ResetDynamite>("Dynamite" + (i + 1), eg, false);
            Set(effect, "dynamites", dynamites);
            // Al TNT walks in from the left to the dynamites (a second).
            AlTnt altnt = Add<AlTnt>("AlTnt", eg);
            Set(effect, "_altnt", altnt);
            Transform start = Obj("AlTntStart", eg).transform;
            start.localPosition = new Vector3(-300, 0, 0);
            Set(altnt, "startPoint", start);
            Set(altnt, "dynamitePoint", Obj("AlTntStop", eg).transform);
            Set(altnt, "speed", 300f);
            // The fuse burns along its points (a second), hidden until the boom.
            DynamiteJaraghe fuse = Add<DynamiteJaraghe>("Jaraghe", eg, false);
            Set(effect, "_jaraghe", fuse);
            fuse.gameObject.AddComponent<Image>();
            fuse.gameObject.AddComponent<Animator>();
            GameObject points = Obj("FusePoints", eg);
            for (int i = 0; i < 3; i++) Obj("Point" + (i + 1), points).transform.localPosition = new Vector3(-200 + 200 * i, 0, 0);
            Set(fuse, "pointParent", points.transform);
            Set(fuse, "speed", 400f);
        }
    }
}
