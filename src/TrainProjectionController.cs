/*
 * Keeps three projection setups that render trains into textures and hands those textures out by
 * train id. Initialize rebuilds the setups. UpdateTrainList gives each train without a texture to
 * a setup whose current train is not in the new list, and counts the snapshots it starts. It
 * reports OnTrainRenderTexturesGenerated to the UI controller at once when none are needed, or
 * after OnSnapShotTaken has counted them all.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TrainProjectionController : MonoBehaviour {
	private const string TRAIN_PROJECTION_SETUP_PATH = "Prefabs/UI/TrainProjection/TrainProjectionSetup";
	private static readonly int NUMER_OF_SETUPS = 3;
	private static readonly float POSITION_MULTIPLIER = 1000f;

	private List<TrainProjectionSetup> m_ProjectionSetups = new List<TrainProjectionSetup>();

	protected int m_NumberOfSnapShotsNeeded;
	protected int m_NumberOfSnapShotsTaken;

	private void OnDestroy()
	{
		if (m_ProjectionSetups != null && m_ProjectionSetups.Count > 0)
		{
			for (int i = 0; i < m_ProjectionSetups.Count; i++)
			{
				if (m_ProjectionSetups[i] != null)
				{
					Destroy(m_ProjectionSetups[i].gameObject);
				}
			}
			m_ProjectionSetups.Clear();
			m_ProjectionSetups = null;
		}
	}

	public void Initialize()
	{
		if (m_ProjectionSetups != null && m_ProjectionSetups.Count > 0)
		{
			for (int i = 0; i < m_ProjectionSetups.Count; i++)
			{
				Destroy(m_ProjectionSetups[i].gameObject);
			}
			m_ProjectionSetups.Clear();
		}

		for (int i = 0; i < NUMER_OF_SETUPS; i++) {
			TrainProjectionSetup newSetup = GameObject.Instantiate(Resources.Load<TrainProjectionSetup>(TRAIN_PROJECTION_SETUP_PATH));
			newSetup.Initialize();
			// The setups sit at (1000,1000,1000), (2000,2000,2000) and (3000,3000,3000), far apart
			// from each other, and SetParent with true keeps those world positions.
			newSetup.transform.position = new Vector3((i + 1) * POSITION_MULTIPLIER, (i + 1) * POSITION_MULTIPLIER, (i + 1) * POSITION_MULTIPLIER);
			newSetup.transform.SetParent(transform, true);

			m_ProjectionSetups.Add(newSetup);
		}
	}

	public void UpdateTrainList(List<GameEnums.eEngineId> trainIds) {
		m_NumberOfSnapShotsNeeded = 0;
		m_NumberOfSnapShotsTaken = 0;

		for(int i = 0; i < trainIds.Count; i++) {
			if(GetRenderTexture(trainIds[i]) == null) {
				for(int j = 0; j < m_ProjectionSetups.Count; j++) {
					// A setup can be reused when its train is absent from the new list. For
					// example, setups hold A, B and C and the list is [A, D]: A already has a
					// texture, and D goes to the setup holding B.
					if(!trainIds.Contains(m_ProjectionSetups[j].TrainId)) {
						m_NumberOfSnapShotsNeeded++;
						// Each snapshot started raises the count that OnSnapShotTaken compares
						// against.
						m_ProjectionSetups[j].SetTrainId(trainIds[i], true, OnSnapShotTaken);
						break;
					}
				}
			}
		}

		// With nothing to render, completion is reported immediately.
		if(m_NumberOfSnapShotsNeeded == 0 && ToolProvider.GetGameUIController() != null) {
			ToolProvider.GetGameUIController().OnTrainRenderTexturesGenerated();
		}
	}

	public RenderTexture GetRenderTexture(GameEnums.eEngineId trainId, Func<RenderTexture> OnRenderTextureGenerated = null) {
		if(m_ProjectionSetups != null) {
			for(int i = 0; i < m_ProjectionSetups.Count; i++) {
				// Returns the texture of the first setup showing this id, or null when none does.
				if(trainId == m_ProjectionSetups[i].TrainId) {
					return m_ProjectionSetups[i].RenderTexture;
				}
			}
		}

		return null;
	}

	protected void OnSnapShotTaken() {
		m_NumberOfSnapShotsTaken++;

		if(m_NumberOfSnapShotsTaken >= m_NumberOfSnapShotsNeeded) {
			ToolProvider.GetGameUIController().OnTrainRenderTexturesGenerated();
		}
	}
}
