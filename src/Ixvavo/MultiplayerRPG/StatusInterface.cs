/*
 * Interfaces exposing character data as read-write properties: identity, money, map and respawn
 * location, status values, owned items, buffs, quests and hotkeys. Records point to one another
 * through string ids such as CharacterId and PlayerId, and name static data through a DataName
 * string rather than an object reference.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public interface ICharacterIdentity
    {
        string DataName { get; set; }
        string CharacterId { get; set; }
        string PlayerId { get; set; }
    }

    public interface ICharacterInventory
    {
        int Money { get; set; }
    }

    public interface ICharacterMap
    {
        string CurrentMap { get; set; }
        Vector3 CurrentPosition { get; set; }
        bool IsSetRespawnPosition { get; set; }
        string RespawnMap { get; set; }
        Vector3 RespawnPosition { get; set; }
        bool IsCharacterSpawnedOnce { get; set; }
    }

    public interface ICharacterStatus
    {
        string CharacterName { get; set; }
        int Level { get; set; }
        int Exp { get; set; }
        int AddStr { get; set; }
        int AddAgi { get; set; }
        int AddInt { get; set; }
        int StatusPoint { get; set; }
        int SkillPoint { get; set; }
        /// <summary>
        /// The current values are floats, while the matching regeneration values in ICharacterBuff
        /// are ints.
        /// </summary>
        float CurrentHp { get; set; }
        float CurrentMana { get; set; }
        float CurrentFood { get; set; }
        float CurrentWater { get; set; }
    }

    public interface ICharacterItem
    {
        string DataName { get; set; }
        string ItemId { get; set; }
        string PlayerId { get; set; }
        string CharacterId { get; set; }
        int Level { get; set; }
        int Amount { get; set; }
        /// <summary>
        /// This property uses ItemData's nested enum, so implementers depend on ItemData.
        /// </summary>
        ItemData.EquipablePosition EquippedPosition { get; set; }
    }

    public interface ICharacterBuff
    {
        /// <summary>
        /// These reuse the status names of ICharacterStatus, adding damage, armor and regeneration
        /// amounts.
        /// </summary>
        int AddStr { get; set; }
        int AddAgi { get; set; }
        int AddInt { get; set; }
        int AddDamage { get; set; }
        int AddArmor { get; set; }
        int RegenHp { get; set; }
        int RegenMana { get; set; }
        int RegenFood { get; set; }
        int RegenWater { get; set; }
        float BuffDuration { get; set; }
    }

    public interface ICharacterQuest
    {
        string DataName { get; set; }
        string CharacterId { get; set; }
        int ClearCount { get; set; }
        /// <summary>
        /// Progress is kept as an int array, one value per entry.
        /// </summary>
        int[] CurrentProgresses { get; set; }
        bool IsClear { get; set; }
    }

    public interface ICharacterHotKey
    {
        string KeyId { get; set; }
        string CharacterId { get; set; }
        /// <summary>
        /// A potion is named by its data name, but equipment by ItemId, the field that
        /// ICharacterItem uses to tell owned items apart.
        /// </summary>
        string ActivatePotionItemDataName { get; set; }
        string ActivateEquipmentItemId { get; set; }
        string ActivateSkillDataName { get; set; }
    }
}
