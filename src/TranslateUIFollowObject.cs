using UnityEngine;

/// <summary>
/// Keeps this UI object at the target's position on screen.
/// </summary>
public class TranslateUIFollowObject : MonoBehaviour
{
    public GameObject target;

    private void LateUpdate()
    {
        var camera = Camera.main;
        if (target != null && camera != null)
            transform.position = camera.WorldToScreenPoint(target.transform.position);
    }
}
