// The host's extra scenes, outside the game's two: the balance bot (BotManager playing a city) and
// the runner prototype (TestRunner, TestRail); and the two canvases MainScene2's CanvasManager
// swaps when the device rotates (the "rotate" command).
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static class ScenesTools
    {
        public const string BotName = "Bot";
        public const string RunnerName = "Runner";

        /// <summary>Simulated seconds the bot plays a frame (its scene's speedOfGame): an hour.</summary>
        public const float BotSpeed = 3600;

        public static void Register()
        {
            Engine.RegisterScene(BotName, 2, BuildBot);
            Engine.RegisterScene(RunnerName, 3, BuildRunner);
        }

        /// <summary>Starts the host on one of its extra scenes instead of the splash.</summary>
        public static GameHost Start(string dataDir, string serverDir, string scene)
        {
            var host = new GameHost();
            host.Boot(dataDir, serverDir, scene);
            Engine.Frame(GameHost.FrameTime);
            GameHost.InitAfterLoad();
            return host;
        }

        /// <summary>The device turns: "portrait" or "landscape".</summary>
        public static bool Rotate(string to, TextWriter output)
        {
            switch (to.Trim().ToLowerInvariant())
            {
                case "portrait":
                    Screen.orientation = ScreenOrientation.Portrait;
                    return true;
                case "landscape":
                    Screen.orientation = ScreenOrientation.LandscapeLeft;
                    return true;
            }
            output.WriteLine("rotate portrait|landscape");
            return false;
        }

        // ------------------------------------------------------------------ rotation (MainScene2)

        /// <summary>
        /// The portrait and the landscape canvas, each with its view and the view's rotation
        /// handler, which names the other canvas's view as the one to go to.
        /// </summary>
        public static void Rotation(CanvasManager manager)
        {
            GameObject portrait = Obj("PortraitCanvas", manager.gameObject);
            GameObject landscape = Obj("LandscapeCanvas", manager.gameObject, false);
            GameObject portraitView = Obj("View", portrait);
            GameObject landscapeView = Obj("View", landscape);
            Add<Text>("Label", portraitView).text = "Portrait";
            Add<Text>("Label", landscapeView).text = "Landscape";
            Set(portraitView.AddComponent<CanvasRotationHandler>(), "nextView", landscapeView);
            Set(landscapeView.AddComponent<CanvasRotationHandler>(), "nextView", portraitView);
            Set(manager, "isPortrait", true);
            Set(manager, "portraitCanvas", portrait);
            Set(manager, "portraitViews", new[] { portraitView });
            Set(manager, "landscapeCanvas", landscape);
            Set(manager, "landscapeViews", new[] { landscapeView });
        }

        // ------------------------------------------------------------------ the balance bot

        /// <summary>
        /// MainScene2's managers and city without the tutorials, with the bot and its start button;
        /// the reports go to Application.dataPath/Data-Files (the project folder the bot writes in).
        /// </summary>
        public static void BuildBot()
        {
            Scenes.BuildMain();
            Directory.CreateDirectory(Path.Combine(Application.dataPath, "Data-Files"));
            foreach (GameObject go in Engine.AllObjects())
            {
                TutorialManager tm = go.GetComponent<TutorialManager>();
                if (tm != null) Set(tm, "disableTutorial", true);
            }
            BotManager bot = Add<BotManager>("BotManager");
            Set(bot, "speedOfGame", BotSpeed);
            Canvas canvas = Add<Canvas>("BotCanvas");
            Button start = Add<Button>("StartButton", canvas.gameObject);
            start.onClick.AddListener(bot.StartIt);
        }

        // ------------------------------------------------------------------ the runner prototype

        /// <summary>The runner (Karim, walking) and the rail of pieces a distance apart under it, each a sprite.</summary>
        public static void BuildRunner()
        {
            TestRunner runner = Add<TestRunner>("Runner");
            GameObject karim = Obj("Karim", runner.gameObject);
            karim.AddComponent<SpriteRenderer>().sprite = Sprite("karim_walk");
            runner.karimObj = karim.transform;
            runner.karim = karim.AddComponent<Animator>();
            TestRail rail = Add<TestRail>("Rail");
            rail.transform.position = new Vector3(0, -1, 0);
            for (int i = 0; i < 8; i++)
            {
                GameObject piece = Obj("Piece" + (i + 1), rail.gameObject);
                piece.transform.localPosition = new Vector3(rail.endPoint + i * rail.distance, 0, 0);
                piece.AddComponent<SpriteRenderer>().sprite = Sprite("rail");
            }
        }
    }
}
