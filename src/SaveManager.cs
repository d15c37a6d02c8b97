using System;
using System.Collections;
using System.Globalization;
using System.IO;
using TelraTia.JsonUtilities;
using UnityEngine;

/// <summary>
/// Typed values kept across runs, in SaveData.json in Application.persistentDataPath. Values are
/// held in memory; Save() writes the file, as do app pause, quit and destroy. It gets those messages
/// after every other script, so what they save in their own pause and quit handlers is written.
/// </summary>
[DefaultExecutionOrder(1000)]
public class SaveManager : SingletonComponent<SaveManager>
{
    protected const string SAVE_FILE_NAME = "SaveData.json";
    protected const string IS_FIRST_LOOP_COMPLETE_KEY = "IsFirstLoopComplete";
    protected const string FIRST_REWARD_EARNED_KEY = "FirstRewardEarned";

    protected Hashtable m_Values = new Hashtable();
    protected string m_FilePath;
    protected bool m_IsDirty;
    protected bool m_IsFirstLaunch;

    /// <summary>
    /// True during the run that found no save file (the first launch).
    /// </summary>
    public bool IsFirstLauch { get { return m_IsFirstLaunch; } }

    public bool IsFirstLoopComplete
    {
        get { return Load(IS_FIRST_LOOP_COMPLETE_KEY, false); }
        set { Save(IS_FIRST_LOOP_COMPLETE_KEY, value); }
    }

    public bool FirstRewardEarned
    {
        get { return Load(FIRST_REWARD_EARNED_KEY, false); }
        set { Save(FIRST_REWARD_EARNED_KEY, value); }
    }

    protected override void
    Initialize()
    {
        base.Initialize();
        m_FilePath = Path.Combine(Application.persistentDataPath, SAVE_FILE_NAME);
        m_IsFirstLaunch = !File.Exists(m_FilePath);
        if (!m_IsFirstLaunch)
        {
            m_Values = SolnoLin.jsonDecode(File.ReadAllText(m_FilePath)) as Hashtable ?? new Hashtable();
        }
    }

    public bool
    Load(string aKey)
    {
        return Load(aKey, false);
    }

    public bool
    Load(string aKey, bool aDefaultValue)
    {
        return Load<bool>(aKey, aDefaultValue);
    }

    public int
    Load(string aKey, int aDefaultValue)
    {
        return Load<int>(aKey, aDefaultValue);
    }

    public string
    Load(string aKey, string aDefaultValue)
    {
        return Load<string>(aKey, aDefaultValue);
    }

    /// <summary>
    /// The saved value as T, or aDefaultValue when the key was never saved.
    /// </summary>
    public T
    Load<T>(string aKey, T aDefaultValue = default(T))
    {
        if (aKey == null || !m_Values.ContainsKey(aKey))
        {
            return aDefaultValue;
        }
        object value = m_Values[aKey];
        if (value is T typed)
        {
            return typed;
        }
        return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }

    public void
    Save(string aKey, bool aValue)
    {
        Save<bool>(aKey, aValue);
    }

    public void
    Save(string aKey, int aValue)
    {
        Save<int>(aKey, aValue);
    }

    public void
    Save(string aKey, string aValue)
    {
        Save<string>(aKey, aValue);
    }

    public void
    Save<T>(string aKey, T aValue)
    {
        m_Values[aKey] = aValue;
        m_IsDirty = true;
    }

    /// <summary>
    /// Writes the values to the file.
    /// </summary>
    public void
    Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(m_FilePath));
        File.WriteAllText(m_FilePath, SolnoLin.jsonEncode(m_Values, true));
        m_IsDirty = false;
    }

    protected void
    OnApplicationPause(bool aIsPaused)
    {
        if (aIsPaused && m_IsDirty)
        {
            Save();
        }
    }

    protected void
    OnApplicationQuit()
    {
        if (m_IsDirty)
        {
            Save();
        }
    }

    protected override void
    OnDestroy()
    {
        if (m_IsDirty)
        {
            Save();
        }
        base.OnDestroy();
    }
}
