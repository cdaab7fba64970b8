/// <summary>
/// Refreshes when IsDirty: UpdateDirty stores the new data, then Clear runs if it IsEmpty, else UpdateData.
/// </summary>
public abstract class UIUpdatingData : UIBase
{
    protected virtual void Awake()
    {
    }

    protected virtual void Update()
    {
        UpdateLogic();
    }

    protected virtual void UpdateLogic()
    {
        if (IsDirty())
            ForceUpdate();
    }

    public void ForceUpdate()
    {
        UpdateDirty();
        if (IsEmpty())
            Clear();
        else
            UpdateData();
    }

    protected abstract bool IsEmpty();
    protected abstract bool IsDirty();
    protected abstract void UpdateDirty();
    protected abstract void UpdateData();
    protected abstract void Clear();
}
