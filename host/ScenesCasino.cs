// MainScene2's casino parts the games need: the building's flash sprites, the arcade list that
// selects the arcades, the tower's block pool, the gun's cans and bullets, and the wheel of fortune
// with its items (kinds, amounts and chances summing to 100) around the wheel.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static class ScenesCasino
    {
        // The wheel's items: kind, amount, chance.
        static readonly (WheelOfFortuneItemState state, int count, int chance)[] WheelItems =
        {
            (WheelOfFortuneItemState.Nothing, 0, 30),
            (WheelOfFortuneItemState.Shemsh_Little, 5, 20),
            (WheelOfFortuneItemState.Branch, 1, 10),
            (WheelOfFortuneItemState.Shemsh_Medium, 10, 15),
            (WheelOfFortuneItemState.Population, 5, 10),
            (WheelOfFortuneItemState.Branch, 2, 10),
            (WheelOfFortuneItemState.Shemsh_Alot, 50, 5),
        };

        /// <summary>
        /// Relies on the casino's arcades array holding at least two entries, on each game's
        /// minigameParent already carrying its component, and on a WheelOfFortunePanelView
        /// somewhere under the casino.
        /// </summary>
        public static void Build(CasinoView casino, CasinoBuildingView building)
        {
            GameObject bg = building.gameObject;
            // Both gems and both columns take false as Obj's third argument and are set as
            // two-element arrays.
            Set(building, "gems", new[] { Obj("Gem1", bg, false), Obj("Gem2", bg, false) });
            Set(building, "columns", new[] { Obj("Column1", bg, false), Obj("Column2", bg, false) });

            GameObject cg = casino.gameObject;
            // Arcade 0 is the tower and arcade 1 the gun; the list puts the tower in the centre
            // and the same gun arcade in both side slots.
            CasinoArcadeView tower = Get<CasinoArcadeView[]>(casino, "arcades")[0];
            CasinoArcadeView gun = Get<CasinoArcadeView[]>(casino, "arcades")[1];
            CasinoArcadeListView list = Add<CasinoArcadeListView>("Arcades", cg);
            Set(list, "leftArcade", gun);
            Set(list, "centerArcade", tower);
            Set(list, "rightArcade", gun);
            Set(list, "leftNavigationButton", Add<Button>("LeftButton", list.gameObject));
            Set(list, "rightNavigationButton", Add<Button>("RightButton", list.gameObject));

            // Eight rows of three blocks and the moving row, with one to spare.
            CasinoTower towerGame = Get<GameObject>(tower, "minigameParent").GetComponent<CasinoTower>();
            // Tops the pool up to 28 blocks (8*3 + 3 + 1), keeping any already there: an empty
            // pool gains Block1 to Block28, a pool of 30 gains none.
            var blocks = Get<List<CasinoTowerBlock>>(towerGame, "bloxPool");
            while (blocks.Count < 8 * 3 + 3 + 1) blocks.Add(Add<CasinoTowerBlock>("Block" + (blocks.Count + 1), towerGame.gameObject));
            // Every block, old or new, gets an Image, reusing one it has, and two sprites per
            // look, e.g. TowerBlock_Ghost1 and TowerBlock_Ghost2 as sprsGhost.
            foreach (CasinoTowerBlock block in blocks)
            {
                Set(block, "img", block.gameObject.GetComponent<Image>() ?? block.gameObject.AddComponent<Image>());
                foreach (string look in new[] { "Ghost", "Normal_LightOff", "Normal_LightOn" })
                    Set(block, "sprs" + look, new List<Sprite> { Sprite("TowerBlock_" + look + "1"), Sprite("TowerBlock_" + look + "2") });
            }

            // The gun: five bullets shot up from below through three rows of five cans (big, medium, small;
            // one of each type, the sprite lists indexed by type), each can a tagged Collider2D the size of its box.
            CasinoGun gunGame = Get<GameObject>(gun, "minigameParent").GetComponent<CasinoGun>();
            GameObject gg = gunGame.gameObject;
            gunGame.objGun = Obj("Gun", gg);
            gunGame.objGun.AddComponent<Animator>();
            gunGame.bullet = Add<CasinoGunBullet>("Bullet", gg);
            Set(gunGame.bullet, "rectTr", gunGame.bullet.transform);
            // At y -600 the shoot position lies under all three rows (y 0, 200 and 400).
            gunGame.rctTrShootPos = (RectTransform)Obj("ShootPos", gg).transform;
            gunGame.rctTrShootPos.anchoredPosition = new Vector2(0, -600);
            gunGame.bulletIcons = new List<GameObject>();
            for (int i = 0; i < 5; i++) gunGame.bulletIcons.Add(Obj("BulletIcon" + (i + 1), gg));
            string[] canTypes = { "Red", "Green", "Blue", "Yellow", "Special" };
            // Each row gives its name, the game's can list, y, square side and score; smaller cans
            // sit higher and score more. The lists must already exist, since cans are added to
            // them.
            var rows = new[] { ("Big", gunGame.bigCans, 0f, 150f, 1), ("Medium", gunGame.mediumCans, 200f, 110f, 2), ("Small", gunGame.smallCans, 400f, 80f, 3) };
            foreach (var (size, cans, y, width, score) in rows)
            {
                RectTransform rowPos = (RectTransform)Obj(size + "Pos", gg).transform;
                rowPos.anchoredPosition = new Vector2(0, y);
                // The field name comes from the row, e.g. rctTrMediumPos.
                Set(gunGame, "rctTr" + size + "Pos", rowPos);
                for (int t = 0; t < canTypes.Length; t++)
                {
                    CasinoGunCan can = Add<CasinoGunCan>(size + "Can_" + canTypes[t], gg);
                    can.gameObject.tag = CasinoGun.TAG__CAN;
                    can.gameObject.AddComponent<Collider2D>();
                    ((RectTransform)can.transform).sizeDelta = new Vector2(width, width);
                    Set(can, "rectTr", can.transform);
                    Set(can, "img", can.gameObject.AddComponent<Image>());
                    // canType uses the enum type of the field's current value with index t, so
                    // that enum's order must follow canTypes: t = 3 gives its fourth member for
                    // the can named Yellow. canSize is parsed by name, needing members Big, Medium
                    // and Small.
                    Set(can, "canType", System.Enum.ToObject(Get<object>(can, "canType").GetType(), t));
                    Set(can, "canSize", System.Enum.Parse(Get<object>(can, "canSize").GetType(), size));
                    Set(can, "score", (CodeStage.AntiCheat.ObscuredTypes.ObscuredInt)score);
                    // Each can gets all five sprites in canTypes order, matching canType's index,
                    // e.g. sprsDead[4] is CasinoGunCan_Special_Dead.
                    Set(can, "sprsNormal", System.Array.ConvertAll(canTypes, n => Sprite("CasinoGunCan_" + n)).ToList());
                    Set(can, "sprsDead", System.Array.ConvertAll(canTypes, n => Sprite("CasinoGunCan_" + n + "_Dead")).ToList());
                    cans.Add(can);
                }
            }

            // Passing true lets it find the panel even while inactive.
            WheelOfFortunePanelView panel = cg.GetComponentInChildren<WheelOfFortunePanelView>(true);
            WheelOfFortuneLogic wheel = Get<GameObject>(panel, "minigameParent").GetComponent<WheelOfFortuneLogic>();
            GameObject wg = wheel.gameObject;
            Set(wheel, "_btn_start", Add<Button>("SpinButton", wg));
            Button panelButton = Add<Button>("ClickablePanel", wg);
            panelButton.gameObject.AddComponent<Image>();
            // The added Image becomes the button's target graphic.
            panelButton.image = panelButton.GetComponent<Image>();
            Set(wheel, "_clickablePanel", panelButton);
            // The wheel turns about its centre; "start" is the centre, "end" the pointer above it.
            WheelOfFortuneRotation rotator = Add<WheelOfFortuneRotation>("Wheel", wg);
            Set(wheel, "_rotator", rotator);
            Transform start = Obj("Centre", wg).transform;
            Transform end = Obj("Pointer", wg).transform;
            // The pointer is 100 units above the world origin; the default point reuses this same
            // transform.
            end.position = new Vector3(0, 100, 0);
            Set(rotator, "helperStart", start);
            Set(rotator, "helperEnd", end);
            Set(rotator, "_helper_defaultPoint", end);
            GameObject items = Obj("Items", rotator.gameObject);
            Set(wheel, "_itemsParent", items.transform);
            for (int i = 0; i < WheelItems.Length; i++)
            {
                var w = WheelItems[i];
                WheelOfFortuneItem item = Add<WheelOfFortuneItem>("Item" + (i + 1) + "_" + w.state, items);
                // A seventh of a turn per item on radius 80, from the top and clockwise since x is
                // sine and y cosine: item 1 at (0, 80), item 2 at about (62.5, 49.9).
                float angle = 2 * Mathf.PI * i / WheelItems.Length;
                Transform centre = Obj("Centre", item.gameObject).transform;
                centre.position = new Vector3(80 * Mathf.Sin(angle), 80 * Mathf.Cos(angle), 0);
                Set(item, "_helperForCenter", centre);
                Set(item, "_image", Add<Image>("Image", item.gameObject));
                Set(item, "_state", w.state);
                Set(item, "_luckChance", (CodeStage.AntiCheat.ObscuredTypes.ObscuredInt)w.chance);
                // The amount's field follows the kind: Population to _populationDiscount, Branch
                // to _shobeCount, all others, Nothing's 0 included, to _shemshCount.
                string field = w.state == WheelOfFortuneItemState.Population ? "_populationDiscount"
                    : w.state == WheelOfFortuneItemState.Branch ? "_shobeCount" : "_shemshCount";
                Set(item, field, (CodeStage.AntiCheat.ObscuredTypes.ObscuredInt)w.count);
            }
        }
    }
}
