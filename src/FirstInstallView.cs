/*
 * Runs a first-launch loading screen when enough free space is reported. It fades a white overlay
 * out, shows the localized title, and starts a coroutine. For each blueprint in turn, the
 * coroutine builds a builder mode, renders it through a fixed device-specific camera and saves the
 * picture to disk. SaveManager flags let later runs skip finished blueprints. When the loop ends,
 * or focus returns, the overlay fades back in and its completion triggers the main-menu action;
 * with too little space only a warning box appears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TelraTia.IxteLio.FirstInstall;
using DG.Tweening;
using UnityEngine;

public class FirstInstallView : View
{
	private const int MINIMUM_DISK_SPACE_MB = 25;
	/// <summary>
	/// Suffix appended to a blueprint id to form the SaveManager key that marks its screenshot as
	/// stored.
	/// </summary>
	public const string BLUEPRINT_SCREENSHOT_SAVED = "_BlueprintScreenshotSaved";
	private const string MEMORY_WARNING_BODY_KEY = "MEMORY_WARNING_MESSAGE";
	private const string MEMORY_WARNING_HEADER_KEY = "MEMORY_WARNING_TITLE";

	[ReadOnly]
	[SerializeField]
	protected BuilderMode m_BuilderMode;

	[Header("Scene Setup")]
	[SerializeField]
	protected Transform m_BuildeModeAnchor;
	[SerializeField]
	protected Transform m_TitleAnchor;
	[SerializeField]
	protected Camera m_BuilderModeIpadCamera;
	[SerializeField]
	protected Camera m_BuilderModeIPhoneCamera;
	[SerializeField]
	protected LoadingBar m_LoadingBar;
	[SerializeField]
	protected Renderer m_WhiteRenderer;
	/// <summary>
	/// Holds the one active fade tween; each fade kills it first, and Kill(false) skips OnComplete,
	/// so a replaced fade-in never reaches GoToMainMenu.
	/// </summary>
	protected Tweener m_WhiteRendererTweener;

	private BlueprintPreviewRenderer m_PreviewRenderer;
	private Texture2D buffer;

	protected override void Awake()
	{
		base.Awake();

		m_PreviewRenderer = new BlueprintPreviewRenderer();
		m_BuilderModeIpadCamera.depthTextureMode = DepthTextureMode.Depth;
		m_LoadingBar.SetProgress(0.0f);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		if(m_WhiteRendererTweener != null)
		{
			m_WhiteRendererTweener.Kill(false);
			m_WhiteRendererTweener = null;
		}
	}

	protected IEnumerator TakeBlueprintPictures()
	{
		WaitIfPaused waitIfPaused = new WaitIfPaused(true);

		List<string> blueprintIds = Global.Blueprints.BlueprintIds;
		// Async auto-loading stays off for the whole loop and is only turned back on after the
		// last blueprint.
		ResourceAssetLoader.AutoLoader.CanAutoLoadAsync = false;

		for(int index = 0; index < blueprintIds.Count; index++)
		{
			//Check if we already have the blueprint picture saved, save a bunch of cycles.
			if(SaveManager.Instance.Load<bool>(blueprintIds[index] + BLUEPRINT_SCREENSHOT_SAVED, false))
				continue;

			IntializeBuilderMode(blueprintIds[index]);

			//Grid needs to be initialized before we start rendering
			yield return waitIfPaused;

			//Needed because we have EditorTools and other things that need to update
			yield return waitIfPaused;

			//Wait a frame because we have content that loads during Start frames and not all data is available right away
			yield return waitIfPaused;

			if(Global.Device.BuilderTrayLayoutMode == GameEnums.eBuilderTrayLayoutMode.IPAD_MODE)
			{
				m_BuilderModeIPhoneCamera.gameObject.SetActive(false);

				buffer = m_PreviewRenderer.RenderToTexture(m_BuilderModeIpadCamera);
			}
			else
			{
				m_BuilderModeIpadCamera.gameObject.SetActive(false);

				buffer = m_PreviewRenderer.RenderToTexture(m_BuilderModeIPhoneCamera);
			}

			// A null render leaves the saved flag unset, so that blueprint is tried again on a
			// later run.
			if(buffer != null)
			{
				ImageManager.SaveTextureToDisk(GetSavePath(blueprintIds[index]), blueprintIds[index], buffer);
				SaveManager.Instance.Save(blueprintIds[index] + BLUEPRINT_SCREENSHOT_SAVED, true);
			}

			yield return waitIfPaused;

			// Progress uses the loop index, so skipped ids count once a later id finishes: with 4
			// ids, finishing index 2 sets 3/4 = 0.75, and if only skipped ids remain the bar is
			// left where it was.
			m_LoadingBar.SetProgress((float)(index + 1) / (float)blueprintIds.Count);

			m_BuilderMode.ClearGrid(false);
			// After Destroy, m_BuilderMode compares equal to null under Unity's object equality,
			// so the next IntializeBuilderMode creates a fresh empty builder; the following yield
			// lets the destruction take effect first.
			Destroy(m_BuilderMode.gameObject);

			yield return waitIfPaused;
		}

		ResourceAssetLoader.AutoLoader.CanAutoLoadAsync = true;
		yield return waitIfPaused;

		FadeInWhiteScreen();
	}

	public override void OnViewLoaded(Dictionary<string, object> parameters)
	{
		base.OnViewLoaded(parameters);

		if(HasSufficientDiskSpace())
		{
			FadeOutWhiteScreen();

			LocalizedAppTitle title = Instantiate(
				Resources.Load<LocalizedAppTitle>(LocalizedAppTitle.GetTitlePrefabLocation()),
				m_TitleAnchor
			);

			title.Show();

			StartCoroutine(TakeBlueprintPictures());
		}
		else
		{
			GenericFunctions.ShowMessageBox(MEMORY_WARNING_HEADER_KEY, MEMORY_WARNING_BODY_KEY, true, true); 
		}
	}

	protected override void OnFocusGain()
	{
		base.OnFocusGain();

		FadeInWhiteScreen();
	}

	private string GetSavePath(string blueprintId)
	{
		// Returns the same folder for every id; the id reaches SaveTextureToDisk as a separate
		// argument.
		return Path.Combine(Application.persistentDataPath, "Blueprints/Screenshots");
	}

	protected void IntializeBuilderMode(string builderModeID)
	{
		if(m_BuilderMode == null)
		{
			m_BuilderMode = BuilderMode.GetEmptyBuilderMode();
			m_BuilderMode.transform.parent = m_BuildeModeAnchor;
			m_BuilderMode.transform.Reset();
		}

		m_BuilderMode.Initialize(builderModeID, true, false);
		m_BuilderMode.LoadGrid(true, true, false);

		//Not needed for preview and causes problems with rendering
		m_BuilderMode.GridHandler.Grid.GridVisual.gameObject.SetActive(false);

		//Not needed anymore, the preview renderer uses a prebaked camera
		if(m_BuilderMode.BuilderCamera != null)
			m_BuilderMode.BuilderCamera.gameObject.SetActive(false);
	}

	protected void FadeOutWhiteScreen()
	{
		if(m_WhiteRendererTweener != null)
			m_WhiteRendererTweener.Kill(false);

		// DOFade animates sharedMaterial, so every renderer using that material fades with it; the
		// fade-out has no completion callback.
		m_WhiteRendererTweener = m_WhiteRenderer.sharedMaterial.DOFade(0.0f, 1.5f).SetEase(Ease.Linear);
	}

	protected void FadeInWhiteScreen()
	{
		// Each call moves the overlay a further 130 units along negative z, then fades it to
		// opaque over 1.5 seconds.
		m_WhiteRenderer.transform.position = m_WhiteRenderer.transform.position + Vector3.back * 130;

		if(m_WhiteRendererTweener != null)
			m_WhiteRendererTweener.Kill(false);

		m_WhiteRendererTweener = m_WhiteRenderer.sharedMaterial.DOFade(1.0f, 1.5f).OnComplete(GoToMainMenu).SetEase(Ease.Linear);
	}

	protected void GoToMainMenu()
	{
		FlowManager.Instance.TriggerAction("GO_TO_MAIN_MENU", null, null, UnityEngine.SceneManagement.LoadSceneMode.Additive);
	}

	/// <summary>
	/// Checks if there is enough disk space.
	/// </summary>
	/// <returns><c>true</c>, if sufficient disk space was hased, <c>false</c> otherwise.</returns>
	private static bool HasSufficientDiskSpace()
	{
		// Strict comparison: free space exactly equal to the minimum counts as insufficient.
		return Utils.GetDeviceFreeSpace() > MINIMUM_DISK_SPACE_MB;
	}
}
