/*
 * Static helpers for checking several input keys at once, detecting a graphics-less run and
 * finding networked objects on the client.
 */
using UnityEngine;
using UnityEngine.Networking;

public static class UnityUtils
{
    /// <summary>
    /// True if any listed key was released this frame; an empty array gives false, and the two
    /// methods below follow the same any-of pattern.
    /// </summary>
    public static bool IsAnyKeyUp(KeyCode[] keys)
    {
        foreach (KeyCode key in keys)
        {
            if (Input.GetKeyUp(key))
                return true;
        }
        return false;
    }

    public static bool IsAnyKeyDown(KeyCode[] keys)
    {
        foreach (KeyCode key in keys)
        {
            if (Input.GetKeyDown(key))
                return true;
        }
        return false;
    }

    public static bool IsAnyKey(KeyCode[] keys)
    {
        foreach (KeyCode key in keys)
        {
            if (Input.GetKey(key))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Unity reports a Null graphics device when running without graphics, such as a batch-mode
    /// server started with -nographics.
    /// </summary>
    public static bool IsHeadless()
    {
        return SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null;
    }

    /// <summary>
    /// Looks up the object the local client knows by this net id. Output is null whenever false is
    /// returned, both when no object is found and when it has no component of type T.
    /// </summary>
    public static bool TryGetByNetId<T>(NetworkInstanceId targetNetId, out T output) where T : Component
    {
        output = null;
        GameObject targetObject = ClientScene.FindLocalObject(targetNetId);
        if (targetObject == null)
            return false;
        output = targetObject.GetComponent<T>();
        if (output == null)
            return false;
        return true;
    }
}
