/*
 * Serializable requirement records: one holds a level and three status values, the other pairs a
 * skill with a level.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    [System.Serializable]
    public struct StatusRequirement
    {
        public int level;
        public int statusStr;
        public int statusAgi;
        public int statusInt;
    }

    [System.Serializable]
    public struct SkillRequirement
    {
        public SkillData skill;
        public int level;
    }
}
