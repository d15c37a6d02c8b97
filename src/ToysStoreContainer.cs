/*
 * Editor helper that holds the store's toy list. Its context-menu commands rebuild that list from
 * child ToyStoreData components. They also make child loaders load their visuals by invoking Awake
 * and Start through reflection, with async loading switched off meanwhile. UnloadVisual destroys
 * what each tracked auto-loader generated.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ResourceAssetLoader;
using UnityEngine;

public class ToysStoreContainer : MonoBehaviour
{
    #region Members

    #region Editor

    [SerializeField] protected List<ToyStoreData> m_ToyCollection = new List<ToyStoreData>();

    #endregion

    #region Private

    private List<AutoLoader> m_AutoLoaders = new List<AutoLoader>();

    #endregion

    #endregion

    #region Properties

    public List<ToyStoreData> ToyCollection
    {
        get { return m_ToyCollection; }
    }

    #endregion

    #region Unity_Methods

    protected void OnDestroy()
    {
        if (m_AutoLoaders != null)
        {
            m_AutoLoaders.Clear();
            m_AutoLoaders = null;
        }
    }

    #endregion

    #region Auto_Load

    [ContextMenu("LoadVisual")]
    private void AutoLoad()
    {
        // Switched off for the manual load and back on at the end. If an invoked method throws,
        // the exception propagates and the flag stays off.
        AutoLoader.CanAutoLoadAsync = false;

        if (m_AutoLoaders.Count > 0)
        {
            // Destroys the visuals from the previous load before the list is rebuilt, so repeated
            // loads don't stack copies.
            UnloadVisual();
        }

        m_AutoLoaders.Clear();


        List<Loader> loaders = new List<Loader>();
        loaders.AddRange(GetComponentsInChildren<Loader>().ToList());
        m_AutoLoaders.AddRange(GetComponentsInChildren<AutoLoader>().ToList());

        var loadermethodInfo = typeof(Loader).GetMethod("Awake",
            BindingFlags.Instance |
            BindingFlags.NonPublic |
            BindingFlags.Public);
        var autoLoadermethodInfo = typeof(AutoLoader).GetMethod("Start",
            BindingFlags.Instance |
            BindingFlags.NonPublic |
            BindingFlags.Public);

        for (int i = 0; i < loaders.Count; i++)
        {
            // Every Loader's Awake runs before any AutoLoader's Start, following Unity's usual
            // Awake-before-Start order.
            loadermethodInfo.Invoke(loaders[i], null);
        }

        for (int i = 0; i < m_AutoLoaders.Count; i++)
        {
            autoLoadermethodInfo.Invoke(m_AutoLoaders[i], null);
        }

        AutoLoader.CanAutoLoadAsync = true;
    }

    [ContextMenu("UnloadVisual")]
    private void UnloadVisual()
    {
        for (int i = 0; i < m_AutoLoaders.Count; i++)
        {
            DestroyImmediate(m_AutoLoaders[i].GeneratedGameObject);
        }
    }

    #endregion

    #region Public_Methods

    [ContextMenu("RepopulateList")]
    private void RepopulateList()
    {
        m_ToyCollection.Clear();
        m_ToyCollection.AddRange(GetComponentsInChildren<ToyStoreData>().ToList());
    }

    #endregion
}
