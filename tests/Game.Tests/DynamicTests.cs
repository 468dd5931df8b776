// J14: dynamic city objects on the floors once the city's slots are loaded, and the day's gift of
// shemsh: the thief's after three taps, or the one the mentor throws.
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
        DynamicObject Thief, Mentor, Car;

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
            Mentor = Engine.FindByPath(Pool + "Mentor").GetComponent<DynamicObject>();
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
        public void J14_TheDaysGift_TheThiefTappedThreeTimes_OrTheMentorsThrownGift_GivesShemsh()
        {
            StartCity(10, true);
            int shemsh = Manager.GetShemshCount();
            // Whichever of the two gift givers comes out first brings the day's gift.
            Assert.True(StepUntilOut(() => Thief.inAction ? Thief : Mentor, 300), Game.Show());
            if (Thief.inAction)
            {
                string tap = Engine.PathOf(Thief.gameObject) + "/TapButton";
                Assert.StartsWith("CityCanvas/City/Floors/Floor1/", tap);
                for (int i = 0; i < 3; i++)
                {
                    Assert.True(Game.Tap(tap), tap);
                    Game.Step(1);
                }
                Assert.Equal(shemsh + 1, Manager.GetShemshCount());
            }
            else
            {
                // The mentor walks in and throws his gift on the floor, where it stays to be tapped.
                string gift = Engine.PathOf(Mentor.transform.parent.gameObject) + "/MentorGift(Clone)";
                Assert.StartsWith("CityCanvas/City/Floors/Floor1/", gift);
                for (int i = 0; i < 20 && !Game.Show().Contains("[button] " + gift + "\n"); i++) Game.Step(0.5f);
                Assert.True(Game.Tap(gift), Game.Show());
                Game.Step(1);
                Assert.Equal(shemsh + 2, Manager.GetShemshCount());
            }
            // One gift per daily-reward info: the flag is cleared when the gift is thrown.
            Assert.Equal(bool.FalseString, ObscuredPrefs.GetString("Gift_Key"));
        }

        [Fact]
        public void NothingSpawnsWithoutPopulation_AndNoGiftGiverWithoutTheGiftFlag()
        {
            StartCity(0, true);
            Assert.False(StepUntilOut(() => Car, 30));
            Assert.False(Thief.inAction || Mentor.inAction);

            StartCity(10, false);
            Assert.True(StepUntilOut(() => Car, 30));
            Assert.False(StepUntilOut(() => Thief.inAction ? Thief : Mentor, 60));
        }
    }
}
