// Stand-in for the remote content server's client: it answers with the JSON files the game ships in
// Resources/Configs (here, not in stubs/, because its answer is the game's own JSONFile).
using TelraTia.JsonUtilities;
using UnityEngine;

/// <summary>
/// Serves content files by key.
/// </summary>
public class DataServerClient : SingletonComponent<DataServerClient>
{
    /// <summary>
    /// The file the game ships for the key (Resources/Configs/key), or null when it ships none.
    /// The second argument is not used by this stand-in.
    /// </summary>
    public JSONFile
    GetJSONFileForKey(string key, object parameters)
    {
        string path = "Configs/" + key;
        if (Resources.Load<TextAsset>(path) == null)
        {
            return null;
        }
        JSONFile file = ScriptableObject.CreateInstance<JSONFile>();
        file.Initialize(path);
        return file;
    }
}
