/*
 * Shows a loading screen by loading a prefab from Resources and parenting the instance under this
 * singleton, then calling an optional callback at once. Hiding calls its callback first and then
 * destroys the instance, so the next Show loads the prefab again.
 */
using UnityEngine;

public class TMLoadingScreen : SingletonComponent<TMLoadingScreen>
{
    private const string LOADING_SCREEN_PREFAB_PATH = "Prefabs/LoadingScreen/";

    private const string LOADING_SCREEN_PREFAB = "LoadingScreen";

    private GameObject m_LoadingScreenVisuals; 

    private System.Action m_OnShown;

    private System.Action m_OnHidden;

    protected override void OnDestroy()
    {
        base.OnDestroy();

        this.m_OnShown = null;
        this.m_OnHidden = null;
    }

    public void Show(System.Action onShown = null)
    {
        // The prefab is loaded only while no instance exists, so repeated Show calls reuse one
        // visual. If the resource is missing, nothing is created but the callback still runs.
        if (m_LoadingScreenVisuals == null)
        {
            GameObject loadingScreenPrefab = Resources.Load<GameObject>(LOADING_SCREEN_PREFAB_PATH + LOADING_SCREEN_PREFAB);

            if (loadingScreenPrefab != null)
            {
                m_LoadingScreenVisuals = Instantiate(loadingScreenPrefab);
            }

            if (m_LoadingScreenVisuals != null)
            {
                m_LoadingScreenVisuals.transform.parent = this.transform;
                m_LoadingScreenVisuals.transform.position = Vector3.zero;
            }
        }

        // Each call replaces the stored callback, and it runs synchronously here.
        this.m_OnShown = onShown;
        this.OnShown();
    }

    public void Hide(System.Action onHidden = null)
    {
        this.m_OnHidden = onHidden;
        this.OnHidden();
    }

    protected override void Initialize()
    {
        base.Initialize();
    }

    private void OnShown()
    {
        if (this.m_OnShown != null)
        {
            this.m_OnShown();
        }
    }

    private void OnHidden()
    {
        if (this.m_OnHidden != null)
        {
            this.m_OnHidden();
        }

        // The hide callback has already run at this point, so it can still see the visuals before
        // they are destroyed.
        if (m_LoadingScreenVisuals != null)
        {
            Destroy(m_LoadingScreenVisuals);
            m_LoadingScreenVisuals = null;
        }
    }
}
