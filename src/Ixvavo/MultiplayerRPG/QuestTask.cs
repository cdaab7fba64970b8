/*
 * Serializable quest task holding its type, a target progress count and a target monster.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    [System.Serializable]
    public struct QuestTask
    {
        public enum TaskType
        {
            /// <summary>
            /// KillMonster is the only task type.
            /// </summary>
            KillMonster,
        }

        public TaskType type;
        public int targetProgress;
        public CharacterData targetMonster;
    }
}
