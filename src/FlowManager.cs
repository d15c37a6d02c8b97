using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Moves the game between views. Its table (Resources Configs/FlowTable) names, for each action,
/// the view it leads to, and for each view the View class its object holds. A popup keeps the view
/// under it (LoseFocus, then GainFocus when it closes); any other view closes every open one.
/// A *_LOADING action goes through the loading screen; an action that leads to no view ("CLOSE")
/// closes the current view and gives focus back to the one under it; an action the table does not
/// know goes to the current view's HandleAction.
/// </summary>
public class FlowManager : SingletonComponent<FlowManager>
{
    protected const string FLOW_TABLE_PATH = "Configs/FlowTable";
    protected const string FROM_KEY = "FROM";
    protected const string SCENES_PATH = "Scenes/";

    [Serializable]
    public class ActionEntry
    {
        public string action;
        /// <summary>Key of the view it leads to; empty: close the current view.</summary>
        public string view;
        public bool loading;
    }

    [Serializable]
    public class ViewEntry
    {
        public string key;
        /// <summary>The component class the view's object holds.</summary>
        public string type;
        /// <summary>Name of the view's object (its scene's root object).</summary>
        public string name;
        public bool popup;
        /// <summary>Action triggered as soon as the view is open (views that only hand on).</summary>
        public string next;
    }

    [Serializable]
    public class FlowTable
    {
        public ActionEntry[] actions;
        public ViewEntry[] views;
        public ViewEntry loadingScreen;
    }

    /// <summary>
    /// What the device's back button does in the current view.
    /// </summary>
    public Action OnBackButtonPressed;

    protected FlowTable m_Table;
    /// <summary>
    /// Open views, the current one last.
    /// </summary>
    protected List<View> m_Views = new List<View>();
    protected List<Action> m_PendingActions = new List<Action>();
    protected LoadingScreen m_LoadingScreen;
    protected bool m_IsBusy;
    protected bool m_IsOpening;
    protected string m_LastActiveViewKey = string.Empty;
    protected string m_LastUsedActionKey = string.Empty;

    public View CurrentView { get { return m_Views.Count > 0 ? m_Views[m_Views.Count - 1] : null; } }

    /// <summary>
    /// Key of the view that was current before the last action ("" at launch).
    /// </summary>
    public string LastActiveViewKey { get { return m_LastActiveViewKey; } }

    public string LastUsedActionKey { get { return m_LastUsedActionKey; } }

    /// <summary>
    /// True while views are being swapped; actions triggered meanwhile wait their turn.
    /// </summary>
    public bool IsBusy { get { return m_IsBusy; } }

    protected FlowTable Table
    {
        get
        {
            if (m_Table == null)
            {
                TextAsset text = Resources.Load<TextAsset>(FLOW_TABLE_PATH);
                m_Table = JsonSerializer.Deserialize<FlowTable>(text.text, new JsonSerializerOptions { IncludeFields = true });
            }
            return m_Table;
        }
    }

    public void
    TriggerAction(string action, Dictionary<string, object> parameters = null, Action onDone = null, LoadSceneMode mode = LoadSceneMode.Additive)
    {
        if (m_IsBusy || m_IsOpening)
        {
            m_PendingActions.Add(() => TriggerAction(action, parameters, onDone, mode));
            return;
        }

        parameters = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
        ActionEntry entry = Array.Find(Table.actions, a => a.action == action);
        if (entry == null)
        {
            if (CurrentView != null)
            {
                CurrentView.HandleAction(action, parameters);
            }
            return;
        }

        m_LastUsedActionKey = action;
        if (string.IsNullOrEmpty(entry.view))
        {
            CloseCurrentView(parameters);
            if (onDone != null)
            {
                onDone();
            }
            return;
        }
        StartCoroutine(OpenView(entry, parameters, onDone));
    }

    /// <summary>
    /// The device's back button (Escape on Android) does what the current view set.
    /// </summary>
    protected virtual void
    Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && OnBackButtonPressed != null)
        {
            OnBackButtonPressed();
        }
    }

    /// <summary>
    /// Leaves the game for the device's home screen.
    /// </summary>
    public void
    ExitToHomeScreen()
    {
        Application.Quit();
    }

    protected void
    CloseCurrentView(Dictionary<string, object> parameters)
    {
        View closing = CurrentView;
        if (closing == null || m_Views.Count < 2)
        {
            Debug.LogWarning("FlowManager: nothing to go back to from " + (closing == null ? "no view" : closing.ViewKey));
            return;
        }
        m_LastActiveViewKey = closing.ViewKey;
        m_Views.Remove(closing);
        closing.CloseView(parameters);
        Debug.Log("FlowManager: " + m_LastUsedActionKey + " -> back to " + CurrentView.ViewKey);
        // The view regaining focus hears which view it comes back from and takes touches, as an
        // opening view does.
        if (!parameters.ContainsKey(FROM_KEY))
        {
            parameters[FROM_KEY] = closing.ViewKey;
        }
        TakeTouches();
        CurrentView.GainFocus(parameters);
    }

    /// <summary>
    /// The current view takes touches again; one that blocks them while it starts turns them off itself.
    /// </summary>
    protected static void
    TakeTouches()
    {
        if (!TouchManager.IsInstanceNull)
        {
            TouchManager.Instance.IsHandlingTouches = true;
        }
    }

    protected IEnumerator
    OpenView(ActionEntry action, Dictionary<string, object> parameters, Action onDone)
    {
        m_IsBusy = true;
        ViewEntry entry = Array.Find(Table.views, v => v.key == action.view);
        if (action.loading && m_LoadingScreen == null)
        {
            m_LoadingScreen = Create(Table.loadingScreen) as LoadingScreen;
        }
        bool loading = action.loading && m_LoadingScreen != null;
        if (loading)
        {
            bool shown = false;
            m_LoadingScreen.Show(() => shown = true);
            while (!shown)
            {
                yield return null;
            }
        }

        View previous = CurrentView;
        string fromKey = previous != null ? previous.ViewKey : string.Empty;
        if (!parameters.ContainsKey(FROM_KEY))
        {
            parameters[FROM_KEY] = fromKey;
        }
        string lastActiveViewKey = m_LastActiveViewKey;
        m_LastActiveViewKey = fromKey;

        View view = entry != null ? Create(entry) as View : null;
        if (view == null)
        {
            Debug.LogError("FlowManager: " + action.action + " leads to no View (" + action.view + ")");
            m_LastActiveViewKey = lastActiveViewKey;
            if (loading)
            {
                m_LoadingScreen.Hide();
            }
            m_IsBusy = false;
            RunPendingActions();
            yield break;
        }
        // Any other view closes the open ones in the frame of the action, before the new one loads,
        // while what they destroyed on leaving is still there.
        for (int i = m_Views.Count - 1; i >= 0 && !entry.popup; i--)
        {
            View closing = m_Views[i];
            m_Views.RemoveAt(i);
            closing.CloseView(parameters);
        }
        view.ViewKey = entry.key;
        view.FromViewKey = fromKey;
        // A view opens taking touches.
        TakeTouches();
        view.OnViewLoaded(parameters);

        // One frame lets the view's Start run; a view still loading is waited for.
        yield return null;
        while (view != null && view.IsLoading)
        {
            yield return null;
        }

        if (entry.popup && previous != null)
        {
            previous.LoseFocus(parameters);
        }
        m_Views.Add(view);

        if (loading)
        {
            m_LoadingScreen.Hide();
        }
        m_IsBusy = false;

        // What the view triggers while opening, and the entry's next, wait until it has been the
        // current view for a frame.
        Debug.Log("FlowManager: " + action.action + " -> " + entry.key + " (" + view.GetType().Name + ")");
        m_IsOpening = true;
        try
        {
            view.OpenView();
        }
        finally
        {
            m_IsOpening = false;
        }
        if (!string.IsNullOrEmpty(entry.next))
        {
            m_PendingActions.Add(() => TriggerAction(entry.next));
        }
        if (onDone != null)
        {
            onDone();
        }
        if (m_PendingActions.Count > 0)
        {
            yield return null;
        }
        RunPendingActions();
    }

    protected void
    RunPendingActions()
    {
        List<Action> pending = new List<Action>(m_PendingActions);
        m_PendingActions.Clear();
        foreach (Action pendingAction in pending)
        {
            pendingAction();
        }
    }

    /// <summary>
    /// Creates an entry's object from its scene (Resources Scenes/&lt;name&gt;) holding its class.
    /// </summary>
    protected Component
    Create(ViewEntry entry)
    {
        Type type = typeof(FlowManager).Assembly.GetType(entry.type);
        if (type == null)
        {
            Debug.LogError("FlowManager: class " + entry.type + " of " + entry.key + " is not in the build");
            return null;
        }
        Component scene = (Component)Resources.Load(SCENES_PATH + entry.name, type);
        GameObject copy = Instantiate(scene.gameObject);
        copy.name = entry.name;
        return copy.GetComponent(type);
    }
}
