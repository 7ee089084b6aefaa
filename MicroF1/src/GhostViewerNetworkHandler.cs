using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Master.Operations;
using Master.Shared;
using MF1ServerOperations.Shared.Race;
using UnityEngine;

/// <summary>
/// Starts the ghost viewer: loads the recorded ghosts, gives each a car and moves the cars as if
/// their positions came from the network.
/// </summary>
public class GhostViewerNetworkHandler : MonoBehaviour
{
   [SerializeField]
   private GhostViewerDataHandler m_dataHandler;

   /// <summary>
   /// Each holds a GhostMetaData stream followed by the BinaryFormatter's List of GhostFrameData.
   /// </summary>
   [SerializeField]
   private TextAsset[] m_ghostRecordings;

   [SerializeField]
   private string m_trackName = string.Empty;

   /// <summary>
   /// A car holding CarLap, made once per ghost.
   /// </summary>
   [SerializeField]
   private GameObject m_carPrefab;

   private void Start()
   {
      m_dataHandler.NetworkHandler = this;

      CarLap lap = null;
      foreach (TextAsset recording in m_ghostRecordings)
      {
         MemoryStream stream = new MemoryStream(recording.bytes);
         GhostMetaData meta = GhostMetaData.FromStream(stream);
         List<GhostFrameData> frames = (List<GhostFrameData>)new BinaryFormatter().Deserialize(stream);
         m_dataHandler.AddGhostData(frames, meta);

         GameObject car = Instantiate(m_carPrefab);
         lap = car.GetComponent<CarLap>();
         m_dataHandler.Ghosts[m_dataHandler.Ghosts.Count - 1].User = new UserState() { CarPointer = car };
      }

      m_dataHandler.SetMetadata(m_trackName);
      GameSession.Users.LocalUser.State = EUserState.Racing;
      m_dataHandler.SceneLoaded();

      // The last ghost added has the focus, so the camera starts on its car.
      FindObjectOfType<CarCamera>().DataProvider = new CarCamera.DefaultDataProvider(lap);
   }

   /// <summary>
   /// Takes a table of actor number to NormalCarPacket table and moves each ghost's car there.
   /// </summary>
   public void SendFakePositionUpdateData(Hashtable data)
   {
      foreach (GhostViewerDataHandler.Ghost ghost in m_dataHandler.Ghosts)
      {
         Hashtable packet = data[ghost.ActorNumber] as Hashtable;
         if (packet != null)
         {
            NormalCarData car = NormalCarPacket.FromHashtable(packet);
            Transform carTransform = ghost.User.CarPointer.transform;
            carTransform.position = new Vector3(car.PosX, car.PosY, car.PosZ);
            carTransform.rotation = new Quaternion(car.RotX, car.RotY, car.RotZ, car.RotW);
         }
      }
   }
}
