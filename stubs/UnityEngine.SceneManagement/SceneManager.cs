// Stand-in for UnityEngine.SceneManagement: a load takes effect at the start of the next frame;
// it destroys what is not DontDestroyOnLoad and runs the builder the host registered for the index
// (StandIn.Engine.RegisterScene).
using StandIn;

namespace UnityEngine.SceneManagement
{
    public class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene(Engine.s_scene);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.QueueLoad(sceneBuildIndex, null);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            AsyncOperation op = new AsyncOperation();
            Engine.QueueLoad(sceneBuildIndex, op);
            return op;
        }
    }

    public struct Scene
    {
        internal Scene(int buildIndex)
        {
            this.buildIndex = buildIndex;
        }

        public int buildIndex { get; }
    }
}
