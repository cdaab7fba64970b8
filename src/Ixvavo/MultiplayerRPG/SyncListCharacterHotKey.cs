/*
 * Sends each hotkey entry of a synced list as five strings in a fixed order and rebuilds it by
 * reading the same five back in that order. SerializeItem and DeserializeItem must change
 * together, since a field added, dropped or moved on one side shifts every later read.
 */
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public class SyncListCharacterHotKey : SyncListStruct<CharacterHotKey>
    {
        public override void SerializeItem(NetworkWriter writer, CharacterHotKey item)
        {
            writer.Write(item.keyId);
            writer.Write(item.characterId);
            writer.Write(item.activatePotionItemDataName);
            writer.Write(item.activateEquipmentItemId);
            writer.Write(item.activateSkillDataName);
        }

        public override CharacterHotKey DeserializeItem(NetworkReader reader)
        {
            var item = new CharacterHotKey();
            item.keyId = reader.ReadString();
            item.characterId = reader.ReadString();
            item.activatePotionItemDataName = reader.ReadString();
            item.activateEquipmentItemId = reader.ReadString();
            item.activateSkillDataName = reader.ReadString();
            return item;
        }
    }
}
