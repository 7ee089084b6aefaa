using System;
using System.IO;
using System.Text;

namespace MF1ServerOperations.Shared.Race
{
   /// <summary>
   /// The header of a ghost recording. Version 0 holds the version alone.
   /// </summary>
   public class GhostMetaData
   {
      public int Version;
      public string RaceGUID = string.Empty;
      public DateTime RaceDateTime;
      public int TrackID;
      public string GamerTag = string.Empty;
      public long SSID;
      public long[] CompetitorSSIDs;

      /// <summary>
      /// Writes the header and leaves the stream open for the frames that follow it.
      /// </summary>
      public void ToStream(Stream stream)
      {
         using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true))
         {
            writer.Write(Version);
            if (Version > 0)
            {
               writer.Write(RaceGUID);
               writer.Write(RaceDateTime.ToBinary());
               writer.Write(TrackID);
               writer.Write(GamerTag);
               writer.Write(SSID);
               long[] competitors = CompetitorSSIDs ?? new long[0];
               writer.Write(competitors.Length);
               foreach (long ssid in competitors)
               {
                  writer.Write(ssid);
               }
            }
         }
      }

      /// <summary>
      /// Reads a header written by ToStream, leaving the stream at the frames.
      /// </summary>
      public static GhostMetaData FromStream(Stream stream)
      {
         using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true))
         {
            GhostMetaData meta = new GhostMetaData() { Version = reader.ReadInt32() };
            if (meta.Version > 0)
            {
               meta.RaceGUID = reader.ReadString();
               meta.RaceDateTime = DateTime.FromBinary(reader.ReadInt64());
               meta.TrackID = reader.ReadInt32();
               meta.GamerTag = reader.ReadString();
               meta.SSID = reader.ReadInt64();
               meta.CompetitorSSIDs = new long[reader.ReadInt32()];
               for (int i = 0; i < meta.CompetitorSSIDs.Length; i++)
               {
                  meta.CompetitorSSIDs[i] = reader.ReadInt64();
               }
            }
            return meta;
         }
      }
   }
}
