// Stand-in for the Unity engine (UnityEngine.SceneManagement): SceneManager, loading the
// scenes the host registered with Engine.RegisterScene.
namespace UnityEngine.SceneManagement
{
    public class SceneManager
    {
        public static void LoadScene(string sceneName) { Engine.RequestLoad(sceneName, -1, null); }
        public static void LoadScene(int sceneBuildIndex) { Engine.RequestLoad(null, sceneBuildIndex, null); }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            Engine.RequestLoad(sceneName, -1, op);
            return op;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            var op = new AsyncOperation();
            Engine.RequestLoad(null, sceneBuildIndex, op);
            return op;
        }
    }
}
