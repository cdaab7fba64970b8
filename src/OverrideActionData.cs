using System;
using UnityEngine;

/// <summary>
/// A serializable struct implementation of OverrideActionData
/// </summary>
[Serializable]
public struct OverrideActionData
{
    /// <summary>
    /// The ID of the action to override
    /// </summary>
    public int actionId;

    /// <summary>
    /// What execute operation duration value to use.
    /// </summary>
    public float overrideExecuteDuration;

    /// <summary>
    /// What total operation duration value to use.
    /// </summary>
    public float overrideTotalDuration;

    /// <summary>
    /// An empty field for checking equality.
    /// </summary>
    public static readonly OverrideActionData Empty = new OverrideActionData();
}
