// Stand-in for the Adjust Unity SDK (com.adjust.sdk): the Adjust prefab component, an attribution
// service; starting it is only recorded and printed through UnityEngine.Engine.Log.
using UnityEngine;

namespace com.adjust.sdk
{
    public class Adjust : MonoBehaviour
    {
        private void Awake()
        {
            DontDestroyOnLoad(transform.gameObject);
            Engine.Log("Adjust start (" + gameObject.name + ")");
        }
    }
}
