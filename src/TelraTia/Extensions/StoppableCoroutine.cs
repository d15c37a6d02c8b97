using System.Collections;

namespace TelraTia.Extensions
{
    /// <summary>
    /// A coroutine started by StartStoppableCoroutine. It is the enumerator the MonoBehaviour runs,
    /// so StopCoroutine(it) stops it; with IsHandlingPauseManager it does not step while the
    /// PauseManager is paused.
    /// </summary>
    public class StoppableCoroutine : IEnumerator
    {
        protected IEnumerator m_Routine;

        public bool IsHandlingPauseManager { get; set; }

        public StoppableCoroutine(IEnumerator aRoutine, bool aIsHandlingPauseManager)
        {
            m_Routine = aRoutine;
            IsHandlingPauseManager = aIsHandlingPauseManager;
        }

        public object Current { get; private set; }

        public bool
        MoveNext()
        {
            if (IsHandlingPauseManager && !PauseManager.IsInstanceNull && PauseManager.Instance.IsPaused)
            {
                Current = null;
                return true;
            }
            if (!m_Routine.MoveNext())
            {
                return false;
            }
            Current = m_Routine.Current;
            return true;
        }

        public void
        Reset()
        {
            m_Routine.Reset();
        }
    }
}
