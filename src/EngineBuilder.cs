/*
 * Builds an engine's visuals from its id. SetArchtype parses the id into eEngineId and looks up
 * its archetype in a global table, and GetArchtypeToLoaderKey maps that archetype to an asset
 * loader key. Initialize runs the base setup, appends the face controller's renderers, then saves
 * renderer layers and reapplies the highlight state. When an AutoLoader later reports
 * AUTO_LOAD_COMPLETE, the renderers it loaded, inactive ones included, are appended and the skin
 * is updated.
 */
using UnityEngine;
using System.Collections.Generic;
using ResourceAssetLoader;

public class EngineBuilder : TrainBuilder
{
   #region constants

   /// <summary>
   /// The dictionary indexer throws KeyNotFoundException for an archetype that is absent from this
   /// table.
   /// </summary>
   private static readonly Dictionary<GameEnums.eEngineArcheType, string> TRAIN_ARCHTYPE_TO_LOADER_KEY =
      new Dictionary<GameEnums.eEngineArcheType, string>
      {
         {GameEnums.eEngineArcheType.LORVOLIA, "Lorvolia_Body"},
         {GameEnums.eEngineArcheType.PERCY, "PercyBody"},
         {GameEnums.eEngineArcheType.VICTOR, "VictorBody"},
         {GameEnums.eEngineArcheType.SPENCER, "SpencerBody"},
         {GameEnums.eEngineArcheType.JAMES, "JamesBody"},
         {GameEnums.eEngineArcheType.GORDON, "GordonBody"},
         {GameEnums.eEngineArcheType.HIRO, "HiroBody"},
         {GameEnums.eEngineArcheType.MILLIE, "MillieBody"},
         {GameEnums.eEngineArcheType.TOBY, "TobyBody"},
         {GameEnums.eEngineArcheType.IRON_BERT, "IronBertBody"}
      };

   #endregion

   #region member variables

   [Header("Components")]
   [SerializeField]
   private TrainFaceController m_TrainFaceController;

   [SerializeField]
   protected bool InitOnAwake = false;

   [SerializeField]
   protected GameEnums.eEngineId m_EngineId;

   protected GameEnums.eEngineArcheType m_EngineArcheType;

   #endregion

   #region member functions

   protected override void Awake()
   {
      base.Awake();

      if(InitOnAwake)
      {
         Initialize(m_EngineId.ToString());
      }
   }

   public override void Initialize(string trainId)
   {
      base.Initialize(trainId);

      // Face renderers join m_Renderers before the layer snapshot is taken and the highlight state
      // is applied.
      m_Renderers.AddRange(m_TrainFaceController.Initialize(m_EngineArcheType));

      SaveInitialRendererLayers();
      SetHighLightLayerStatus(m_RendererSetToHighLightedLayer);
   }

   protected override void SetArchtype(string trainId)
   {
      base.SetArchtype(trainId);

      GameEnums.eEngineId engineId = (GameEnums.eEngineId)System.Enum.Parse(typeof(GameEnums.eEngineId), trainId);
      // Two lookups in sequence: Enum.Parse throws on an unknown name, and the table indexer
      // throws on an id it lacks.
      m_EngineArcheType = Global.TrainData.TRAIN_TO_ARCHTYPE[engineId];
   }

   protected override string GetArchtypeToLoaderKey()
   {
      return TRAIN_ARCHTYPE_TO_LOADER_KEY[m_EngineArcheType];
   }

   public override void OnNotify(ISubject aSubject, System.Object aArgs)
   {
      base.OnNotify(aSubject, aArgs);

      if(aSubject is AutoLoader)
      {
         if(((sNotification)aArgs).Key == "AUTO_LOAD_COMPLETE")
         {
            // Passing true includes inactive child renderers, so hidden parts also get the skin
            // update that follows.
            m_Renderers.AddRange(((AutoLoader)aSubject).GetComponentsInChildren<Renderer>(true));

            UpdateSkin();
         }
      }
   }

   #endregion
}
