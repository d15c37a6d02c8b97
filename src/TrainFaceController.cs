/*
 * Loads four facial-expression models for a train's engine archetype under one anchor, shows only
 * the neutral one, places the two eye anchors and returns the renderers of all loaded faces. Two
 * static tables keyed by archetype drive it: one gives the asset key for each expression, the
 * other the local eye positions and rotation. Initialize is the only method that fills Faces, so
 * it must run before SetActiveFace or the renderer collection can find anything. An archetype
 * missing from either table makes the dictionary lookup throw KeyNotFoundException.
 */
using DG.Tweening;
using ResourceAssetLoader;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static TrainVFXController;

public class TrainFaceController : MonoBehaviour
{
    [HeaderAttribute("Components")]
    [SerializeField] private Loader m_FaceLoader = null;
    [SerializeField] private Transform m_FaceAnchor = null;
    /// <summary>
    /// Both eye anchors are set through localPosition and localEulerAngles, so the table values are
    /// relative to each anchor's parent.
    /// </summary>
    [SerializeField] private Transform m_LeftEyesAnchor = null;
    [SerializeField] private Transform m_RightEyesAnchor = null;

    private GameEnums.eEngineArcheType m_TrainArcheType;
    /// <summary>
    /// One loaded GameObject per expression, written by Initialize and toggled by SetActiveFace;
    /// assigning through the indexer replaces any earlier entry for the same expression.
    /// </summary>
    private Dictionary<GameEnums.eFaceType, GameObject> Faces = new Dictionary<GameEnums.eFaceType, GameObject>();

    /// <summary>
    /// Asset keys per archetype, in joy, neutral, surprised, annoyed order to match the
    /// TrainFaceData constructor. Only LORVOLIA has four distinct keys; for every other archetype
    /// all four keys are the same string, so each expression loads the same asset and switching
    /// expressions shows no visible change.
    /// </summary>
    private static readonly Dictionary<GameEnums.eEngineArcheType, TrainFaceData> ARCHTYPE_TO_FACE_DATA =
     new Dictionary<GameEnums.eEngineArcheType, TrainFaceData>()
    {
      { GameEnums.eEngineArcheType.LORVOLIA, new TrainFaceData("Lorvolia_Face_Joy", "Lorvolia_Face_Neutral", "Lorvolia_Face_Suprised", "Lorvolia_Face_Annoyed") },
      { GameEnums.eEngineArcheType.PERCY, new TrainFaceData("PercyFaceNeutral", "PercyFaceNeutral", "PercyFaceNeutral", "PercyFaceNeutral") },
      { GameEnums.eEngineArcheType.VICTOR, new TrainFaceData("VictorFaceNeutral", "VictorFaceNeutral", "VictorFaceNeutral", "VictorFaceNeutral") },
      { GameEnums.eEngineArcheType.SPENCER, new TrainFaceData("SpencerFaceNeutral", "SpencerFaceNeutral", "SpencerFaceNeutral", "SpencerFaceNeutral") },
      { GameEnums.eEngineArcheType.JAMES, new TrainFaceData("JamesFaceNeutral", "JamesFaceNeutral", "JamesFaceNeutral", "JamesFaceNeutral") },
      { GameEnums.eEngineArcheType.GORDON, new TrainFaceData("GordonFace", "GordonFace", "GordonFace", "GordonFace") },
      { GameEnums.eEngineArcheType.HIRO, new TrainFaceData("HiroFaceNeutral", "HiroFaceNeutral", "HiroFaceNeutral", "HiroFaceNeutral") },
      { GameEnums.eEngineArcheType.MILLIE, new TrainFaceData("MillieFaceNeutral", "MillieFaceNeutral", "MillieFaceNeutral", "MillieFaceNeutral") },
      { GameEnums.eEngineArcheType.TOBY, new TrainFaceData("TobyFaceNeutral", "TobyFaceNeutral", "TobyFaceNeutral", "TobyFaceNeutral") },
      { GameEnums.eEngineArcheType.IRON_BERT, new TrainFaceData("IronBertFaceNeutral", "IronBertFaceNeutral", "IronBertFaceNeutral", "IronBertFaceNeutral") },
    };

    /// <summary>
    /// Local eye layout per archetype. Every entry uses Vector3.zero as the base rotation, so
    /// InitEyesPosition resets both eyes' local rotation. It needs an entry for each archetype
    /// Initialize can receive.
    /// </summary>
    private static readonly Dictionary<GameEnums.eEngineArcheType, TrainEyesData> ARCHTYPE_TO_EYES_DATA =
 new Dictionary<GameEnums.eEngineArcheType, TrainEyesData>()
{
      { GameEnums.eEngineArcheType.LORVOLIA, new TrainEyesData(new Vector3(-0.0297f,0.2558f, -0.195f), new Vector3 ( 0.0307f, 0.2558f, -0.195f), Vector3.zero) },
      { GameEnums.eEngineArcheType.PERCY, new TrainEyesData(new Vector3(-0.0297f,0.2632f, -0.1701f), new Vector3 ( 0.0307f, 0.2632f, -0.1701f), Vector3.zero) },
      { GameEnums.eEngineArcheType.VICTOR, new TrainEyesData(new Vector3(-0.0280f,0.2510f, -0.1931f), new Vector3 ( 0.0280f, 0.2510f, -0.1931f), Vector3.zero) },
      { GameEnums.eEngineArcheType.SPENCER, new TrainEyesData(new Vector3(-0.0259f,0.2816f, -0.142f), new Vector3 ( 0.0259f, 0.2816f, -0.142f), Vector3.zero) },
      { GameEnums.eEngineArcheType.JAMES, new TrainEyesData(new Vector3(-0.0300f, 0.2600f, -0.1850f), new Vector3(0.0300f, 0.2600f, -0.1850f), Vector3.zero) },
      { GameEnums.eEngineArcheType.GORDON, new TrainEyesData(new Vector3(-0.0297f,0.2580f, -0.1720f), new Vector3 ( 0.0307f, 0.2580f, -0.1720f), Vector3.zero) },
      { GameEnums.eEngineArcheType.HIRO, new TrainEyesData(new Vector3(-0.0297f,0.2500f, -0.1770f), new Vector3 ( 0.0307f, 0.2500f, -0.1770f), Vector3.zero) },
      { GameEnums.eEngineArcheType.MILLIE, new TrainEyesData(new Vector3(-0.0297f,0.2470f, -0.1770f), new Vector3 ( 0.0307f, 0.2470f, -0.1770f), Vector3.zero) },
      { GameEnums.eEngineArcheType.TOBY, new TrainEyesData(new Vector3(-0.0297f,0.2545f, -0.1770f), new Vector3 ( 0.0307f, 0.2545f, -0.1770f), Vector3.zero) },
      { GameEnums.eEngineArcheType.IRON_BERT, new TrainEyesData(new Vector3(-0.0297f,0.2600f, -0.1770f), new Vector3 ( 0.0307f, 0.2600f, -0.1770f), Vector3.zero) },
};
    /// <summary>
    /// Holds the four expression keys; the table passes them positionally, so the constructor's
    /// argument order decides which key belongs to which expression.
    /// </summary>
    private class TrainFaceData
    {
        //facename
        public string m_JoyKey;
        public string m_NeutralKey;
        public string m_SuprisedKey;
        public string m_AnnoyedKey;

        public TrainFaceData(string joyKey, string neutralKey, string suprisedKey, string annoyedKey)
        {
            m_JoyKey = joyKey;
            m_NeutralKey = neutralKey;
            m_SuprisedKey = suprisedKey;
            m_AnnoyedKey = annoyedKey;
        }
    }


    /// <summary>
    /// Eye layout for one archetype; the single rotation is applied to both eyes.
    /// </summary>
    private class TrainEyesData
    {
        public Vector3 m_LeftEyePosition;
        public Vector3 m_RightEyePosition;
        public Vector3 m_BaseEyeRotation;
        public TrainEyesData(Vector3 leftEyePosition, Vector3 rightEyePosition, Vector3 baseEyeRotation)
        {
            m_LeftEyePosition = leftEyePosition;
            m_RightEyePosition = rightEyePosition;
            m_BaseEyeRotation = baseEyeRotation;
        }
    }

    #region Monobehaviour Callbacks

    /// <summary>
    /// Drops the map's references to the faces; the face GameObjects themselves are not destroyed
    /// here.
    /// </summary>
    private void OnDestroy()
    {
        if (Faces != null && Faces.Count > 0)
        {
            Faces.Clear();
            Faces = null;
        }
    }
    #endregion

    /// <summary>
    /// Stores the archetype, loads all four expressions, shows neutral, places the eyes and returns
    /// renderers from every face so the caller can handle them together, hidden ones included.
    /// </summary>
    public List<Renderer> Initialize(GameEnums.eEngineArcheType trainArchType)
    {
        m_TrainArcheType = trainArchType;

        // Each load uses the same anchor and flags, and its result is stored under its expression
        // so it can be toggled later.
        Faces[GameEnums.eFaceType.JOY] = m_FaceLoader.LoadAndAssignAssetAsChildren(ARCHTYPE_TO_FACE_DATA[m_TrainArcheType].m_JoyKey, m_FaceAnchor, true, true, true);
        Faces[GameEnums.eFaceType.SUPRISED] = m_FaceLoader.LoadAndAssignAssetAsChildren(ARCHTYPE_TO_FACE_DATA[m_TrainArcheType].m_SuprisedKey, m_FaceAnchor, true, true, true);
        Faces[GameEnums.eFaceType.ANNOYED] = m_FaceLoader.LoadAndAssignAssetAsChildren(ARCHTYPE_TO_FACE_DATA[m_TrainArcheType].m_AnnoyedKey, m_FaceAnchor, true, true, true);
        Faces[GameEnums.eFaceType.NEUTRAL] = m_FaceLoader.LoadAndAssignAssetAsChildren(ARCHTYPE_TO_FACE_DATA[m_TrainArcheType].m_NeutralKey, m_FaceAnchor, true, true, true);

        // All four faces were loaded, but only neutral stays active; the other three are
        // deactivated.
        SetActiveFace(GameEnums.eFaceType.NEUTRAL);

        List<Renderer> renderers = new List<Renderer>();
        List<GameEnums.eFaceType> keys = Faces.Keys.ToList();


    	for (int i = 0; i < keys.Count; i++)
        {
            // Inactive faces are included, because GetComponentsInChildren is asked to include
            // inactive objects, so hidden expressions are returned as well.
            renderers.AddRange(Faces[keys[i]].GetComponentsInChildren<Renderer>(true));
        }

        // Eyes are placed after the faces are loaded, using the same archetype that selected the
        // face keys.
        InitEyesPosition(trainArchType);

        return renderers;
    }

    /// <summary>
    /// Sets active only the face whose key equals newFaceType; a type with no entry leaves every
    /// face hidden.
    /// </summary>
    private void SetActiveFace(GameEnums.eFaceType newFaceType)
    {
        List<GameEnums.eFaceType> keys = Faces.Keys.ToList();
        for (int i = 0; i < keys.Count; i++)
        {
            Faces[keys[i]].SetActive(keys[i] == newFaceType);
        }
    }

    private void InitEyesPosition(GameEnums.eEngineArcheType trainArchType)
    {
        // Position and rotation come from the same table entry, so both eyes share one rotation.
        m_LeftEyesAnchor.localPosition = ARCHTYPE_TO_EYES_DATA[trainArchType].m_LeftEyePosition;
        m_LeftEyesAnchor.localEulerAngles = ARCHTYPE_TO_EYES_DATA[trainArchType].m_BaseEyeRotation;
        m_RightEyesAnchor.localPosition = ARCHTYPE_TO_EYES_DATA[trainArchType].m_RightEyePosition;
        m_RightEyesAnchor.localEulerAngles = ARCHTYPE_TO_EYES_DATA[trainArchType].m_BaseEyeRotation;
    }
}
