/*
 * Converts a team livery record to and from a dictionary keyed by consecutive byte indices. The
 * format is positional: twelve int fields in a fixed order at keys 0 to 11, then, for each decal,
 * that decal's own entries followed by its key. FromDictionary reads purely by position, so both
 * methods must list the fields in the same order. TeamID is not part of this format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using MicroF1.GameCore.Utilities;
using MicroF1.Shared.Utilities;

namespace MicroF1.GameData
{
    [System.Serializable]
    public class DBTeamLiveryData
    {
        public DBTeamLiveryData()
        {
        }
        public Dictionary<byte, object> ToDictionary()
        {
            Dictionary<byte, object> _hash = new Dictionary<byte, object>();
            // The counter is a byte. Past 256 entries it wraps to 0, and Add then throws on the
            // duplicate key.
            byte itemIndex = 0;

            _hash.Add(itemIndex++, TeamLiveryDataID);
            _hash.Add(itemIndex++, ColourSwatchID);
            _hash.Add(itemIndex++, LiveryItemID);
            _hash.Add(itemIndex++, LiveryColourOrder);
            _hash.Add(itemIndex++, HelmetColourSwatchID);
            _hash.Add(itemIndex++, HelmetLiveryItemID);
            _hash.Add(itemIndex++, HelmetColourOrder);
            _hash.Add(itemIndex++, TeamNameColourID);
            _hash.Add(itemIndex++, TeamNameOutlineColourID);
            _hash.Add(itemIndex++, PlayerNameColourID);
            _hash.Add(itemIndex++, PlayerNameOutlineColourID);
            _hash.Add(itemIndex++, CarNumberStyle);

            if (Decals != null)
            {
                foreach (KeyValuePair<byte, Decal> decal in Decals)
                {
                    // Decal writes its entries starting at itemIndex and returns the next free
                    // index, and the decal's dictionary key goes right after them. For example, if
                    // a decal uses three entries, the first decal fills 12 to 14 and its key goes
                    // at 15.
                    itemIndex = decal.Value.AddToDictionary(_hash, itemIndex);
                    _hash.Add(itemIndex++, decal.Key);
                }
            }

            return _hash;
        }

        public void FromDictionary(Dictionary<byte, object> hash)
        {
            byte itemIndex = 0;
            
           // Each cast unboxes, so the stored value must be a boxed int. A value of another type
           // throws InvalidCastException, and a missing key throws KeyNotFoundException.
           TeamLiveryDataID = (int) hash[itemIndex++];
           ColourSwatchID = (int) hash[itemIndex++];
           LiveryItemID = (int) hash[itemIndex++];
           LiveryColourOrder = (int) hash[itemIndex++];
           HelmetColourSwatchID = (int) hash[itemIndex++];
           HelmetLiveryItemID = (int) hash[itemIndex++];
           HelmetColourOrder = (int) hash[itemIndex++];
           TeamNameColourID = (int) hash[itemIndex++];
           TeamNameOutlineColourID = (int) hash[itemIndex++];
           PlayerNameColourID = (int) hash[itemIndex++];
           PlayerNameOutlineColourID = (int) hash[itemIndex++];
           CarNumberStyle = (int) hash[itemIndex++];

           // The remaining entries are read as decal blocks until the index reaches the entry
           // count, which works because the keys run contiguously from 0. Decals is created only
           // when at least one block exists.
           while (itemIndex < hash.Count)
           {
               Decal decal = new Decal();
               itemIndex = decal.GetFromDictionary(hash, itemIndex);

               if (Decals == null)
               {
                   Decals = new Dictionary<byte, Decal>();
               }

               // The key is unboxed as a byte, which matches what ToDictionary stores for decal
               // keys.
               Decals.Add((byte) hash[itemIndex++], decal);
           }
        }

        public int TeamID { get; set; }
        public int TeamLiveryDataID { get; set; }
        public int ColourSwatchID { get; set; }
        public int LiveryItemID { get; set; }
        public int LiveryColourOrder { get; set; }
        public int HelmetColourSwatchID { get; set; }
        public int HelmetLiveryItemID { get; set; }
        public int HelmetColourOrder { get; set; }
        public int TeamNameColourID { get; set; }
        public int TeamNameOutlineColourID { get; set; }
        public int PlayerNameColourID { get; set; }
        public int PlayerNameOutlineColourID { get; set; }
        public int CarNumberStyle { get; set; }

        /// <summary>
        /// Left out of XML serialization. Decals travel only through the dictionary form.
        /// </summary>
        [XmlIgnore]
        public Dictionary<byte, Decal> Decals { get; set; }
    }
}
