// Stand-in for the Parse SDK (Parse.Unity, namespace Parse): ParseInitializeBehaviour, the
// component holding the application id and .NET key. The game sets its fields after adding it and
// initializes Parse itself (ParseClient.Initialize), so the component does nothing more.
using UnityEngine;

namespace Parse
{
    public class ParseInitializeBehaviour : MonoBehaviour
    {
        public string applicationID;
        public string dotnetKey;
    }
}
