// The host's extra scenes (jobs J60 and J61): the balance bot plays a city for 14 days and writes
// its reports; the runner prototype jumps on Space while its rail pieces recycle.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DeviceToolsTests : GameTest
    {
        // ---------------------------------------------------------------- J60

        [Fact]
        public void J60_Bot_PlaysTheCity_AndWritesItsReports()
        {
            string project = Path.Combine(Root, "project");
            Directory.CreateDirectory(project);
            Application.SetDataPath(project);
            try
            {
                Game = ScenesTools.Start(DataDir, ServerDir, ScenesTools.BotName);
                Game.Output = TextWriter.Null;
                Game.Step(1);
                Assert.True(City.GetFactoryList().Count(f => f.GetFactoryManager()) == 0);
                Assert.True(Game.Tap("BotCanvas/StartButton"));
                Assert.All(City.GetAvailableFactoryList(), f => Assert.True(f.GetFactoryManager()));

                string money = Path.Combine(project, "Data-Files", "MoneyInDay.txt");
                // 15 days of an hour a frame, and a little more.
                for (int frame = 0; frame < 15 * 24 + 30 && !File.Exists(money); frame++) Game.Step(GameHost.FrameTime);
                string[] days = File.ReadAllLines(money);
                Assert.Equal(15, days.Length);
                double[] best = days.Select(double.Parse).ToArray();
                for (int i = 1; i < best.Length; i++) Assert.True(best[i] >= best[i - 1]);
                Assert.Equal(15, File.ReadAllLines(Path.Combine(project, "Data-Files", "GemCounts.txt")).Length);
                // It reset the city for population on the way.
                Assert.True(City.GetPopulation() > 0);
            }
            finally
            {
                Application.SetDataPath(null);
            }
        }

        // ---------------------------------------------------------------- J61

        /// <summary>The sprites the runner's screen shows at that path prefix: their positions, from Show().</summary>
        Vector2[] Sprites(string prefix)
        {
            return Regex.Matches(Game.Show(), @"\[sprite\] " + prefix + @"\S*: \S+ at \(([-\d.]+), ([-\d.]+)\)")
                .Select(m => new Vector2(float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)))
                .ToArray();
        }

        [Fact]
        public void J61_Runner_SpaceJumpsAndLands_RailPiecesRecycle()
        {
            Game = ScenesTools.Start(DataDir, ServerDir, ScenesTools.RunnerName);
            Game.Output = TextWriter.Null;
            TestRunner runner = UnityEngine.Object.FindObjectOfType<TestRunner>();
            TestRail rail = UnityEngine.Object.FindObjectOfType<TestRail>();
            Game.Step(0.1f);
            float ground = Sprites("Runner/Karim").Single().y;

            Assert.True(Game.Key("Space"));
            float top = ground;
            for (int i = 0; i < 60; i++)
            {
                Game.Step(GameHost.FrameTime);
                top = Math.Max(top, Sprites("Runner/Karim").Single().y);
            }
            // Up to the jump height (within the last frame's step), then back on the ground.
            Assert.True(top >= runner.jumpHeight - runner.jumpSpeed * GameHost.FrameTime - 0.01f);
            Assert.Equal(ground, Sprites("Runner/Karim").Single().y);

            // Over ten seconds the rail moves 50 left; no piece stays behind the end point for long.
            float railStart = rail.transform.position.x;
            for (int i = 0; i < 300; i++)
            {
                Game.Step(GameHost.FrameTime);
                Assert.All(Sprites("Rail/"), p => Assert.True(p.x >= rail.endPoint - rail.speed * GameHost.FrameTime - 0.02f));
            }
            Assert.True(rail.transform.position.x < railStart - 45);
            float[] xs = Sprites("Rail/").Select(p => p.x).OrderBy(x => x).ToArray();
            Assert.Equal(8, xs.Length);
            for (int i = 1; i < xs.Length; i++) Assert.Equal(rail.distance, xs[i] - xs[i - 1], 1);
        }
    }
}
