/*
 * An asset that holds an ordered list of NpcDialog entries.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Ixvavo.MultiplayerRPG
{
    public class NpcScript : ScriptableObject
    {
        public List<NpcDialog> dialogs;
    }
}
