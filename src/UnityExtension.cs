/*
 * Helpers on Unity types: replacing an event's listeners with a single one, clearing raycastTarget
 * on every Graphic under an object (inactive ones included), and building a look-at rotation that
 * changes only chosen Euler axes.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class UnityExtension
{
    public static void SetListener(this UnityEvent unityEvent, UnityAction action)
    {
        // Only listeners added in code are removed; ones set in the Inspector stay and still fire.
        unityEvent.RemoveAllListeners();
        unityEvent.AddListener(action);
    }

    public static void SetListener<T>(this UnityEvent<T> unityEvent, UnityAction<T> action)
    {
        unityEvent.RemoveAllListeners();
        unityEvent.AddListener(action);
    }

    public static void DisableUIBlockRaycasts(this GameObject gameObject)
    {
        foreach (var graphic in gameObject.GetComponentsInChildren<Graphic>(true))
            graphic.raycastTarget = false;
    }

    /// <summary>
    /// The rotation looking from the transform at the target, turning only about the axes whose flag is true.
    /// </summary>
    public static Quaternion GetLookAtRotation(this Transform transform, Vector3 target, bool rotateX, bool rotateY, bool rotateZ)
    {
        var current = transform.eulerAngles;
        var look = Quaternion.LookRotation(target - transform.position).eulerAngles;
        // With only rotateY set, yaw comes from the look while pitch and roll stay, so the object
        // turns level toward a higher target.
        return Quaternion.Euler(rotateX ? look.x : current.x, rotateY ? look.y : current.y, rotateZ ? look.z : current.z);
    }
}
