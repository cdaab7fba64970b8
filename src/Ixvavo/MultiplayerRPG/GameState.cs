/*
 * Enumerations naming a session's game state and its hosting type.
 */
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    public enum GameState
    {
        None, Lobby, Play, Dedicate
    }

    public enum HostType
    {
        Multiplayer, MMO
    }
}
