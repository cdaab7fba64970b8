/*
 * Extends the generic manager events with scene-change events. Each handler returns a Coroutine,
 * so the code raising the event can yield on it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class GameNetworkManagerEvents : GenericNetworkManagerEvents
    {
        public delegate Coroutine SceneNameEvent(string sceneName);
        public delegate Coroutine SceneProgressEvent(string sceneName, float progress);

        public SceneNameEvent onChangeSceneStart;
        public SceneNameEvent onChangeSceneEnd;
        public SceneProgressEvent onChangeSceneProgress;

        /// <summary>
        /// Returns null when nobody is subscribed. With several subscribers, only the last one's
        /// Coroutine is returned, as with any multicast delegate that returns a value; the other
        /// Raise methods below work the same way.
        /// </summary>
        public Coroutine RaiseOnChangeSceneStart(string sceneName)
        {
            if (onChangeSceneStart != null)
                return onChangeSceneStart(sceneName);
            return null;
        }

        public Coroutine RaiseOnChangeSceneEnd(string sceneName)
        {
            if (onChangeSceneEnd != null)
                return onChangeSceneEnd(sceneName);
            return null;
        }

        public Coroutine RaiseOnChangeSceneProgress(string sceneName, float progress)
        {
            if (onChangeSceneProgress != null)
                return onChangeSceneProgress(sceneName, progress);
            return null;
        }
    }
}
