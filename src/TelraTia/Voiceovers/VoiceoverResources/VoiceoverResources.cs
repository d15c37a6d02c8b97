using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace TelraTia.Voiceovers.VoiceoverResources
{
    /// <summary>
    /// Builds the voice-over resources by name (there are no asset files here) from the names
    /// VoiceOverData lists; any other name has none (null). "X_RANDOM" picks among its variants X
    /// and X_&lt;word&gt;, "X_SEQUENCE" plays X_A, X_B... in order; a name without parts is one line.
    /// </summary>
    public static class VoiceoverResources
    {
        private const string RANDOM_SUFFIX = "_RANDOM";
        private const string SEQUENCE_SUFFIX = "_SEQUENCE";

        public static VoiceoverResource BLUEPRINT_BOOK_EXPLANATION_A { get { return Load("BLUEPRINT_BOOK_EXPLANATION_A"); } }
        public static VoiceoverResource BLUEPRINT_BOOK_FTUX_INTRO_SEQUENCE { get { return Load("BLUEPRINT_BOOK_FTUX_INTRO_SEQUENCE"); } }
        public static VoiceoverResource BOMB_PROMPT_HINT { get { return Load("BOMB_PROMPT_HINT"); } }
        public static VoiceoverResource MAIN_MENU_CHOOSE_MAP_INACTIVE { get { return Load("MAIN_MENU_CHOOSE_MAP_INACTIVE"); } }
        public static VoiceoverResource MAIN_MENU_CHOOSE_MAP_INACTIVE_B { get { return Load("MAIN_MENU_CHOOSE_MAP_INACTIVE_B"); } }
        public static VoiceoverResource READY_SET_BUILD { get { return Load("READY_SET_BUILD"); } }
        public static VoiceoverResource WELCOME_FTUX_INTRO_SEQUENCE { get { return Load("WELCOME_FTUX_INTRO_SEQUENCE"); } }
        public static VoiceoverResource WELCOME_RANDOM { get { return Load("WELCOME_RANDOM"); } }

        public static VoiceoverResource
        Load(string voName)
        {
            if (typeof(VoiceOverData).GetField(voName) == null)
            {
                return null;
            }
            bool isRandom = voName.EndsWith(RANDOM_SUFFIX);
            bool isSequence = voName.EndsWith(SEQUENCE_SUFFIX);
            List<VoiceoverResource> parts = new List<VoiceoverResource>();
            if (isRandom || isSequence)
            {
                string baseName = voName.Substring(0, voName.LastIndexOf('_'));
                foreach (FieldInfo field in typeof(VoiceOverData).GetFields())
                {
                    string rest = field.Name.StartsWith(baseName + "_") ? field.Name.Substring(baseName.Length + 1) : null;
                    bool isPart = isSequence ? rest != null && rest.Length == 1
                        : field.Name == baseName || rest != null && !rest.Contains("_") && rest != "RANDOM" && rest != "SEQUENCE";
                    if (isPart)
                    {
                        parts.Add(Create<VoiceoverResource>(field.Name));
                    }
                }
            }

            if (parts.Count == 0)
            {
                return Create<VoiceoverResource>(voName);
            }
            if (isRandom)
            {
                RandomVoiceover random = Create<RandomVoiceover>(voName);
                random.Voiceovers = parts;
                return random;
            }
            VoiceoverSequence sequence = Create<VoiceoverSequence>(voName);
            sequence.Voiceovers = parts;
            return sequence;
        }

        private static T
        Create<T>(string voName) where T : VoiceoverResource
        {
            T resource = ScriptableObject.CreateInstance<T>();
            resource.name = voName;
            return resource;
        }
    }
}
