using UnityEngine;

/// <summary>
/// Marker component added beside ParseInitializeBehaviour by ParseHelper.Init, so the push set-up
/// lives on the same object as Parse. Channel subscription itself is done in ParseHelper.Init and
/// OneSignal handles the notifications, so it has no members of its own.
/// </summary>
public class PushBehaviour : MonoBehaviour
{
}
