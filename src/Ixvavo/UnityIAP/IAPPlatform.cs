/*
 * Enumeration of in-app purchase stores; Unknow is the default zero value.
 */
using UnityEngine;

namespace Ixvavo.UnityIAP
{
    public enum IAPPlatform
    {
        Unknow,

        GooglePlay,

        AppleAppStore,

        WindowsStore,

        TizenStore,

        MacAppStore,
    }
}
