using System.Collections;
using System.Reflection;
using MF1ServerOperations.Shared.Race;

namespace Master.Operations
{
   /// <summary>
   /// Packs a car's NormalCarData into a table, one entry per field keyed by its name.
   /// </summary>
   public class NormalCarPacket
   {
      private static readonly FieldInfo[] sm_fields = typeof(NormalCarData).GetFields();
      private bool m_stale = true;

      /// <summary>
      /// Marks the packet stale, so the next ToHashtable writes it afresh.
      /// </summary>
      public void InvalidatePacket()
      {
         m_stale = true;
      }

      /// <summary>
      /// The table for the data, or null when nothing was invalidated since the last one was sent.
      /// </summary>
      public Hashtable ToHashtable(NormalCarData data)
      {
         if (m_stale == false)
         {
            return null;
         }
         m_stale = false;

         Hashtable table = new Hashtable();
         foreach (FieldInfo field in sm_fields)
         {
            table[field.Name] = field.GetValue(data);
         }
         return table;
      }

      public static NormalCarData FromHashtable(Hashtable table)
      {
         NormalCarData data = new NormalCarData();
         foreach (FieldInfo field in sm_fields)
         {
            field.SetValue(data, table[field.Name]);
         }
         return data;
      }
   }
}
