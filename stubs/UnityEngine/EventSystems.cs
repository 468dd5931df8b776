// Part of a stand-in for the Unity engine (UnityEngine.EventSystems): UIBehaviour, the base of the
// UI components, so they are MonoBehaviours the engine loop treats like any other component.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }
}
