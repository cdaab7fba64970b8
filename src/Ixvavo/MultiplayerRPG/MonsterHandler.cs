/*
 * An NPC handler that takes its team from its data, falling back to team 0 when there is no data,
 * and answers ATTACK for every character.
 */
namespace Ixvavo.MultiplayerRPG
{
    public class MonsterHandler : NpcHandler
    {
        public override int TeamId
        {
            get
            {
                if (Data == null)
                    return 0;
                return Data.teamId;
            }
        }

        public override NpcResponseType GetNpcResponseTypeForCharacter(CharacterHandler characterHandler)
        {
            return NpcResponseType.ATTACK;
        }
    }
}
