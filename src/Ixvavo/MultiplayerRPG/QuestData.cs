/*
 * Holds quest settings only: title, description, a repeat flag, a task list, and experience, money
 * and item rewards.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public class QuestData : ScriptableObject
    {
        public string title;
        [TextArea(1, 30)]
        public string description;
        public bool canRepeat;
        public QuestTask[] tasks;
        public int rewardExp;
        public int rewardMoney;
        public ItemAmount[] rewardItems;
    }
}
