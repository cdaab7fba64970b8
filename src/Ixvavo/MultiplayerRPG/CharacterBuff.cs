/*
 * Holds one timed stat buff on a character and replicates lists of them over UNet. The constructor
 * copies the stat bonuses and regeneration amounts out of a SkillBuff and stamps the current
 * server time. After that, IsOver, EndBuff and TimeScale all measure elapsed server time against
 * buffDuration. SyncListCharacterBuff writes every field in a fixed order and reads them back in
 * the same order, so its two methods must change together.
 */
using UnityEngine.Networking;

namespace Ixvavo.MultiplayerRPG
{
    public struct CharacterBuff : ICharacterBuff
    {
        /// <summary>
        /// Tags where the buff came from; the value zero also means there is no buff at all, see
        /// IsEmpty.
        /// </summary>
        public const short APPLIER_TYPE_NONE = 0;
        public const short APPLIER_TYPE_ITEM = 1;
        public const short APPLIER_TYPE_SKILL = 2;

        /// <summary>
        /// Default value with every field zero or null; IsEmpty returns true for it because its
        /// applierType is 0.
        /// </summary>
        public static readonly CharacterBuff Empty = new CharacterBuff();

        public short applierType;
        public string dataName;
        public int buffIndex;
        public int addStr;
        public int addAgi;
        public int addInt;
        public int addDamage;
        public int addArmor;
        public int regenHp;
        public int regenMana;
        public int regenFood;
        public int regenWater;
        public float buffDuration;
        /// <summary>
        /// Server time at which the buff began; IsOver, EndBuff and the receiver of a synced buff
        /// all measure against it.
        /// </summary>
        public float startTime;

        /// <summary>
        /// Copies each bonus into this struct's own fields, so later edits to the SkillBuff do not
        /// change a buff already applied.
        /// </summary>
        public CharacterBuff(short applierType, string dataName, int buffIndex, SkillBuff skillBuff)
        {
            this.applierType = applierType;
            this.dataName = dataName;
            this.buffIndex = buffIndex;
            this.addStr = skillBuff.AddStr;
            this.addAgi = skillBuff.AddAgi;
            this.addInt = skillBuff.AddInt;
            this.addDamage = skillBuff.AddDamage;
            this.addArmor = skillBuff.AddArmor;
            this.regenHp = skillBuff.RegenHp;
            this.regenMana = skillBuff.RegenMana;
            this.regenFood = skillBuff.regenFood;
            this.regenWater = skillBuff.regenWater;
            this.buffDuration = skillBuff.BuffDuration;
            this.startTime = GameNetworkManager.ServerTime;
        }

        public int AddStr
        {
            get { return addStr; }
            set { addStr = value; }
        }

        public int AddAgi
        {
            get { return addAgi; }
            set { addAgi = value; }
        }

        public int AddInt
        {
            get { return addInt; }
            set { addInt = value; }
        }

        public int AddDamage
        {
            get { return addDamage; }
            set { addDamage = value; }
        }

        public int AddArmor
        {
            get { return addArmor; }
            set { addArmor = value; }
        }

        public int RegenHp
        {
            get { return regenHp; }
            set { regenHp = value; }
        }

        public int RegenMana
        {
            get { return regenMana; }
            set { regenMana = value; }
        }

        public int RegenFood
        {
            get { return regenFood; }
            set { regenFood = value; }
        }

        public int RegenWater
        {
            get { return regenWater; }
            set { regenWater = value; }
        }

        public float BuffDuration
        {
            get { return buffDuration; }
            set { buffDuration = value; }
        }

        /// <summary>
        /// True once at least buffDuration seconds of server time have passed since startTime, e.g.
        /// startTime 10 and duration 5 end at server time 15; a zero duration is over immediately.
        /// </summary>
        public bool IsOver()
        {
            return GameNetworkManager.ServerTime - startTime >= this.BuffDuration;
        }

        /// <summary>
        /// Moves startTime back by the full duration so IsOver turns true at once; as a struct
        /// method this changes only this value, so a copy taken from a list must be stored back to
        /// take effect.
        /// </summary>
        public void EndBuff()
        {
            startTime = GameNetworkManager.ServerTime - this.BuffDuration;
        }

        /// <summary>
        /// Fraction of the duration that countingTime represents, e.g. 2.5 of 10 gives 0.25; the
        /// result is not clamped, and a zero duration returns 1 instead of dividing by zero.
        /// </summary>
        public float TimeScale(float countingTime)
        {
            var duration = this.BuffDuration;
            if (duration == 0f)
                return 1f;
            return countingTime / duration;
        }

        public bool IsEmpty()
        {
            return applierType == APPLIER_TYPE_NONE;
        }
    }

    public class SyncListCharacterBuff : SyncListStruct<CharacterBuff>
    {
        /// <summary>
        /// Signed ints go through an unchecked uint cast and the reader casts back, so a negative
        /// such as -5 round-trips but takes the longest packed encoding.
        /// </summary>
        public override void SerializeItem(NetworkWriter writer, CharacterBuff item)
        {
            writer.WritePackedUInt32((uint)item.applierType);
            writer.Write(item.dataName);
            writer.WritePackedUInt32((uint)item.buffIndex);
            writer.WritePackedUInt32((uint)item.addStr);
            writer.WritePackedUInt32((uint)item.addAgi);
            writer.WritePackedUInt32((uint)item.addInt);
            writer.WritePackedUInt32((uint)item.addDamage);
            writer.WritePackedUInt32((uint)item.addArmor);
            writer.WritePackedUInt32((uint)item.regenHp);
            writer.WritePackedUInt32((uint)item.regenMana);
            writer.WritePackedUInt32((uint)item.regenFood);
            writer.WritePackedUInt32((uint)item.regenWater);
            writer.Write(item.buffDuration);
            writer.Write(item.startTime);
        }

        /// <summary>
        /// Reads in exactly the write order above; startTime comes from the sender, so IsOver on
        /// the receiver compares it with the receiver's own GameNetworkManager.ServerTime.
        /// </summary>
        public override CharacterBuff DeserializeItem(NetworkReader reader)
        {
            var item = new CharacterBuff();
            item.applierType = (short)reader.ReadPackedUInt32();
            item.dataName = reader.ReadString();
            item.buffIndex = (int)reader.ReadPackedUInt32();
            item.addStr = (int)reader.ReadPackedUInt32();
            item.addAgi = (int)reader.ReadPackedUInt32();
            item.addInt = (int)reader.ReadPackedUInt32();
            item.addDamage = (int)reader.ReadPackedUInt32();
            item.addArmor = (int)reader.ReadPackedUInt32();
            item.regenHp = (int)reader.ReadPackedUInt32();
            item.regenMana = (int)reader.ReadPackedUInt32();
            item.regenFood = (int)reader.ReadPackedUInt32();
            item.regenWater = (int)reader.ReadPackedUInt32();
            item.buffDuration = reader.ReadSingle();
            item.startTime = reader.ReadSingle();
            return item;
        }
    }
}
