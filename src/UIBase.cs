/*
 * Shows and hides a panel by activating Root, which falls back to this GameObject when root is
 * unassigned. Only Show raises onShow, and IsVisible reads activeSelf, which ignores inactive
 * parents.
 */
using UnityEngine;
using UnityEngine.Events;

public class UIBase : MonoBehaviour
{
    public GameObject root;
    public UnityEvent onShow = new UnityEvent();

    public GameObject Root
    {
        get
        {
            if (root == null)
                root = gameObject;
            return root;
        }
    }

    public bool IsVisible
    {
        get { return Root.activeSelf; }
    }

    public virtual void Show()
    {
        Root.SetActive(true);
        onShow.Invoke();
    }

    public virtual void Hide()
    {
        Root.SetActive(false);
    }

    public void ToggleVisible()
    {
        if (IsVisible)
            Hide();
        else
            Show();
    }
}
