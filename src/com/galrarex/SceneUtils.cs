using UnityEngine;

namespace com.galrarex
{
    public static class SceneUtils
    {
        // Whether a scene of that name is in the build, so it can be loaded.
        public static bool ContainsScene(string sceneName)
        {
            return Application.CanStreamedLevelBeLoaded(sceneName);
        }
    }
}
