/*
 * Holds one dialog menu choice: its text, whether choosing it closes the dialog, and a dialog
 * index to show.
 */
using System;
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    [Serializable]
    public struct NpcDialogMenu
    {
        public static readonly NpcDialogMenu Empty = new NpcDialogMenu();

        public string message;
        public bool isCloseDialog;
        public int showingDialogIndex;
    }
}
