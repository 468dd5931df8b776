// J14: dynamic city objects on the floors once the city's slots are loaded, and the thief's gift of
// shemsh after three taps.
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DynamicTests : GameTest
    {
        const string Pool = "CityCanvas/City/Dynamic/Pool/";
        DynamicObject Thief, Car;

        /// <summary>A city of that many people, from an earlier run; the gift flag as the daily-reward info left it.</summary>
        void StartCity(double population, bool gift)
        {
            TutorialsDone();
            Start();
            Game.Quit();
            var city = JObject.Parse(ObscuredPrefs.GetString("Iran_Data"));
            city["residentPopulation"] = population;
            Saved("Iran_Data", city.ToString());
            Saved("Gift_Key", gift.ToString());
            Start();
            Thief = Engine.FindByPath(Pool + "Thief").GetComponent<DynamicObject>();
            Car = Engine.FindByPath(Pool + "Car").GetComponent<DynamicObject>();
        }

        /// <summary>Steps game time until the object walks on a floor (at most that many seconds).</summary>
        bool StepUntilOut(Func<DynamicObject> obj, float seconds)
        {
            for (float t = 0; t < seconds; t += 0.5f)
            {
                if (obj().inAction) return true;
                Game.Step(0.5f);
            }
            return obj().inAction;
        }

        [Fact]
        public void J14_TheThiefTappedThreeTimes_GivesItsGiftOfShemsh()
        {
            StartCity(10, true);
            int shemsh = Manager.GetShemshCount();
            Assert.True(StepUntilOut(() => Thief, 300), Game.Show());
            string tap = Engine.PathOf(Thief.gameObject) + "/TapButton";
            Assert.StartsWith("CityCanvas/City/Floors/Floor1/", tap);
            for (int i = 0; i < 3; i++)
            {
                Assert.True(Game.Tap(tap), tap);
                Game.Step(1);
            }
            Assert.Equal(shemsh + 1, Manager.GetShemshCount());
            // One gift per daily-reward info: the flag is cleared when the gift is thrown.
            Assert.Equal(bool.FalseString, ObscuredPrefs.GetString("Gift_Key"));
        }

        [Fact]
        public void NothingSpawnsWithoutPopulation_AndNoThiefWithoutTheGiftFlag()
        {
            StartCity(0, true);
            Assert.False(StepUntilOut(() => Car, 30));
            Assert.False(Thief.inAction);

            StartCity(10, false);
            Assert.True(StepUntilOut(() => Car, 30));
            Assert.False(StepUntilOut(() => Thief, 60));
        }
    }
}
