/*
 * Base for stored records, each identified by a string Id key.
 */
using System;

namespace Ixvavo.MultiplayerRPG
{
    [Serializable]
    public abstract class DatabaseSchema
    {
        public abstract string Id { get; set; }
    }
}
