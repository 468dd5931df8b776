// MainScene2's dynamic city objects, as the scene file carries them: the walk nodes across a floor,
// the pool with its characters (a thief on a bike who drops a gift, a mentor who throws one, and a
// car), one behaviour each with its acts, the gift prefabs and the density values by population.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static class ScenesDynamic
    {
        public static void Build(DynamicLogic logic, GameObject prefabs)
        {
            GameObject go = logic.gameObject;
            // Nodes left to right across the floor (the mentor's throw compares with the fourth).
            GameObject nodes = Obj("Nodes", go);
            for (int i = 0; i < 5; i++)
                Obj("Node" + (i + 1), nodes).transform.localPosition = new Vector3(-300 + 150 * i, 0, 0);
            Set(logic, "nodesParent", nodes);
            GameObject pool = Obj("Pool", go);
            Set(logic, "poolTransform", pool.transform);

            DynamicObject thief = Character("Thief", pool, DynamicObject.SoundType.ThiefBike, Gift("Thief", prefabs));
            DynamicObject mentor = Character("Mentor", pool, DynamicObject.SoundType.None, Gift("Mentor", prefabs));
            DynamicObject car = Character("Car", pool, DynamicObject.SoundType.Car, null);
            // The mentor's throw clips end with AnimationFinished(the throw's state): the gift leaves his hand.
            Animator mentorAnimator = mentor.GetComponent<Animator>();
            foreach (DynamicObject.State throwState in new[] { DynamicObject.State.ThrowGiftAghab, DynamicObject.State.ThrowGiftJolo })
                mentorAnimator.AddEvent(throwState.ToString(), "AnimationFinished", throwState);

            GameObject behaviours = Obj("Behaviours", go);
            // The thief rides across slowly enough for three taps; the car drives across.
            DynamicBehaviour ride = Behaviour("ThiefRide", behaviours, true, thief);
            DynamicActSimpleMoveDozd rideAct = Add<DynamicActSimpleMoveDozd>("Ride", ride.gameObject);
            Set(rideAct, "speed", 60f);
            Set(rideAct, "moveState", DynamicObject.State.Run);
            Set(rideAct, "needInitialPosition", true);
            Set(ride, "acts", new List<DynamicAct> { rideAct });
            DynamicBehaviour drive = Behaviour("CarDrive", behaviours, false, car);
            DynamicActSimpleMove driveAct = Add<DynamicActSimpleMove>("Drive", drive.gameObject);
            Set(driveAct, "needInitialPosition", true);
            Set(drive, "acts", new List<DynamicAct> { driveAct });
            // The mentor walks to the middle of the floor, throws his gift there and walks on.
            DynamicBehaviour visit = Behaviour("MentorVisit", behaviours, true, mentor);
            DynamicActSimpleMove walkIn = Add<DynamicActSimpleMove>("WalkIn", visit.gameObject);
            Set(walkIn, "needInitialPosition", true);
            Set(walkIn, "moveTo", 2);
            DynamicActStayMentorGift throwAct = Add<DynamicActStayMentorGift>("ThrowGift", visit.gameObject);
            Set(throwAct, "timeToStay", 3f);
            DynamicActSimpleMove walkOut = Add<DynamicActSimpleMove>("WalkOut", visit.gameObject);
            Set(walkOut, "moveFrom", 2);
            Set(walkOut, "moveTo", 4);
            Set(visit, "acts", new List<DynamicAct> { walkIn, throwAct, walkOut });
            Set(logic, "behaviours", new[] { ride, drive, visit });

            // Up to 50 people: one or two objects at a time, more as the city grows.
            DynamicObjectDensityInfo density = go.GetComponent<DynamicObjectDensityInfo>();
            float[] groups = { 50, 200, 1000, 5000, 20000 };
            for (int i = 0; i < groups.Length; i++)
            {
                Set(density, "group" + (i + 1), groups[i]);
                Set(density, "densityValues_group" + (i + 1), new DensityValues(1 + i / 2, 2 + i));
            }
        }

        /// <summary>A pooled character: its animator and sprite, the tap button, mouth and gift source.</summary>
        static DynamicObject Character(string name, GameObject pool, DynamicObject.SoundType sound, GameObject giftPrefab)
        {
            DynamicObject obj = Add<DynamicObject>(name, pool);
            GameObject go = obj.gameObject;
            Set(obj, "_animator", go.AddComponent<Animator>());
            Add<SpriteRenderer>("Body", go);
            Set(obj, "_interactBtn", Add<Button>("TapButton", go));
            Set(obj, "_mouth", Obj("Mouth", go).transform);
            Set(obj, "_giftSource", Add<SpriteRenderer>("GiftSource", go).gameObject);
            Set(obj, "_giftPrefab", giftPrefab);
            Set(obj, "_type", sound);
            return obj;
        }

        /// <summary>A gift prefab: tapped, it gives the balance's count of shemsh for that giver.</summary>
        static GameObject Gift(string giver, GameObject prefabs)
        {
            DynamicGift gift = Add<DynamicGift>(giver + "Gift", prefabs);
            Set(gift, "_name", giver);
            Set(gift, "_button", gift.gameObject.AddComponent<Button>());
            Set(gift, "_sourcePos", gift.transform);
            return gift.gameObject;
        }

        static DynamicBehaviour Behaviour(string name, GameObject parent, bool gift, DynamicObject obj)
        {
            DynamicBehaviour behaviour = Add<DynamicBehaviour>(name, parent);
            Set(behaviour, "_isGift", gift);
            Set(behaviour, "properObjects", new List<DynamicObject> { obj });
            return behaviour;
        }
    }
}
