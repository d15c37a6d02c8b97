using System;
using TelraTia.IxteLio;
using UnityEngine;

namespace ResourceAssetLoader
{
    /// <summary>
    /// Loads its ResourceToLoad through the Loader on its object at Start, as a child of its own
    /// transform, then tells ItemLoaded and its observers ("AUTO_LOAD_COMPLETE", the new object).
    /// </summary>
    [RequireComponent(typeof(Loader))]
    public class AutoLoader : Subject
    {
        public const string AUTO_LOAD_COMPLETE = "AUTO_LOAD_COMPLETE";

        /// <summary>
        /// Whether loads may finish later; the Resources here load at once, so every load finishes
        /// within Start either way.
        /// </summary>
        public static bool CanAutoLoadAsync = true;

        [SerializeField]
        protected string m_ResourceToLoad;

        [SerializeField]
        protected bool m_DeactivateGeneratedObjectOnLoad;

        [SerializeField]
        protected bool m_ForcePrefabToParentScaleAndPosition;

        protected GameObject m_GeneratedGameObject;

        public event Action<GameObject> ItemLoaded;

        public string ResourceToLoad { get { return m_ResourceToLoad; } }

        public bool DeactivateGeneratedObjectOnLoad
        {
            get { return m_DeactivateGeneratedObjectOnLoad; }
            set { m_DeactivateGeneratedObjectOnLoad = value; }
        }

        /// <summary>
        /// The loaded object takes this object's place, rotation and scale.
        /// </summary>
        public bool ForcePrefabToParentScaleAndPosition { get { return m_ForcePrefabToParentScaleAndPosition; } }

        public GameObject GeneratedGameObject { get { return m_GeneratedGameObject; } }

        protected virtual void
        Start()
        {
            Loader loader = gameObject.GetOrAddComponentInstance<Loader>(null);
            bool force = m_ForcePrefabToParentScaleAndPosition;
            m_GeneratedGameObject = loader.LoadAndAssignAssetAsChildren(m_ResourceToLoad, transform, force, force, force);
            if (m_GeneratedGameObject == null)
            {
                return;
            }
            if (m_DeactivateGeneratedObjectOnLoad)
            {
                m_GeneratedGameObject.SetActive(false);
            }

            if (ItemLoaded != null)
            {
                ItemLoaded(m_GeneratedGameObject);
            }
            NotifyObservers(new sNotification(AUTO_LOAD_COMPLETE, m_GeneratedGameObject));
        }
    }
}
