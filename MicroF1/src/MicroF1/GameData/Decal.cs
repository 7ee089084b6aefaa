using System.Collections.Generic;

namespace MicroF1.GameData
{
    /// <summary>
    /// One decal on a team livery: three entries in the livery's dictionary.
    /// </summary>
    [System.Serializable]
    public class Decal
    {
        public int DecalItemID;
        public int ColourSwatchID;
        public int Position;

        /// <summary>
        /// Writes the three entries from key on and returns the next free key.
        /// </summary>
        public byte AddToDictionary(Dictionary<byte, object> hash, byte key)
        {
            hash.Add(key++, DecalItemID);
            hash.Add(key++, ColourSwatchID);
            hash.Add(key++, Position);
            return key;
        }

        /// <summary>
        /// Reads back the three entries from key on and returns the next key.
        /// </summary>
        public byte GetFromDictionary(Dictionary<byte, object> hash, byte key)
        {
            DecalItemID = (int) hash[key++];
            ColourSwatchID = (int) hash[key++];
            Position = (int) hash[key++];
            return key;
        }
    }
}
