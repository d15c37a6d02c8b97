/*
 * Renders one train into its own texture. Initialize creates a 512 by 512 render texture as the
 * camera's target and switches the camera and lights off. SetTrainId replaces the loaded train
 * model and icon sprite, then can run TakeSnapShot. TakeSnapShot turns the camera and lights on
 * for two end-of-frame waits, turns them off again and calls onDone. The texture keeps its last
 * rendered image after the camera is off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelraTia.Extensions;

public class TrainProjectionSetup : MonoBehaviour {
	[Header("Components")]
	[SerializeField]
	private Transform m_TrainAnchorTransform = null;
	[SerializeField]
	private Camera m_RenderCamera = null;
	[SerializeField]
	private List<Light> m_RenderLights = new List<Light>();
	[SerializeField]
	private BudgeSprite m_TrainIconSprite = null;

	private GameEnums.eEngineId m_TrainId = GameEnums.eEngineId.NONE;
	public GameEnums.eEngineId TrainId { get { return m_TrainId; } }

	private RenderTexture m_RenderTexture = null;
	public RenderTexture RenderTexture { get { return m_RenderTexture; } }

	private GridObjectVehicle m_TrainGridObject = null;

	private void OnDestroy()
	{
		if(m_RenderTexture != null) {
			Destroy(m_RenderTexture);
			m_RenderTexture = null;
		}

		if(m_TrainGridObject != null) {
			Destroy(m_TrainGridObject.gameObject);
			m_TrainGridObject = null;
		}
	}

	public void Initialize()
	{
		// The texture is created here, so OnDestroy destroys it along with the loaded train.
		m_RenderTexture = new RenderTexture(512, 512, 1);
		m_RenderCamera.targetTexture = m_RenderTexture;
		SetCameraLightStatus(false);
	}

	public void SetTrainId(GameEnums.eEngineId newTrainId, bool takeSnapShot, System.Action onDone)
	{
		// Reassigning the current id or NONE leaves the train, icon and texture untouched and
		// never calls onDone.
		if(m_TrainId == newTrainId ||
			newTrainId == GameEnums.eEngineId.NONE) {
			return;
		}

		//Remove previous train if any
		if(m_TrainGridObject != null) {
			Destroy(m_TrainGridObject.gameObject);
		}
		m_TrainGridObject = null;

		//Initialize train
		m_TrainId = newTrainId;
		LoadTrainObject();

		//Change the icon
		m_TrainIconSprite.SwitchSprite(newTrainId.ToString().EnumToAssetName());

		//Take snapshot
		if(takeSnapShot) {
			// The coroutine runs on this component, so destroying the setup ends it before onDone
			// is called.
			StartCoroutine(TakeSnapShot(onDone));
		}
	}

	public IEnumerator TakeSnapShot(System.Action onDone)
	{
		SetCameraLightStatus(true);
		// Two end-of-frame waits give the enabled camera at least one full frame to render into
		// the texture before it is switched off.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		SetCameraLightStatus(false);

		if(onDone != null)
		{
			onDone();
		}
	}

	private void SetCameraLightStatus(bool isActivated)
	{
		for(int i = 0; i < m_RenderLights.Count; i++) {
			m_RenderLights[i].enabled = isActivated;
		}

		m_RenderCamera.enabled = isActivated;
	}

	private void LoadTrainObject() {

		//Remove previous train if any
		if(m_TrainGridObject != null) {
			Destroy(m_TrainGridObject.gameObject);
		}
		m_TrainGridObject = null;

		//Load the train
		m_TrainGridObject = GameObject.Instantiate(Resources.Load<GridObjectVehicle>("Prefabs/GridObjects/Trains/BaseTrain"));
		// The base train prefab is set up from the enum name and fixed to the anchor's origin. Its
		// animations and container are turned off, and the component is disabled so its per-frame
		// updates do not run.
		m_TrainGridObject.InitializeTrain(m_TrainId.ToString());
		m_TrainGridObject.transform.SetParent(m_TrainAnchorTransform);
		m_TrainGridObject.transform.localPosition = Vector3.zero;
		m_TrainGridObject.Train.DisableAnimationsAndContainer();
		m_TrainGridObject.enabled = false;
	}
}
