/*
 * Gives named access to voice-over assets, each property loading its asset from Resources under
 * VOController.VO_Path plus the property's own name.
 */
using UnityEngine;

namespace TelraTia.Voiceovers.VoiceoverResources
{
    /// <summary>
    /// The voice-over assets the menus play by property; each is Resources "Voiceovers/&lt;name&gt;".
    /// </summary>
    public static class VoiceoverResources
    {
        public static VoiceoverResource BLUEPRINT_BOOK_EXPLANATION_A { get { return Load("BLUEPRINT_BOOK_EXPLANATION_A"); } }
        public static VoiceoverResource BLUEPRINT_BOOK_FTUX_INTRO_SEQUENCE { get { return Load("BLUEPRINT_BOOK_FTUX_INTRO_SEQUENCE"); } }
        public static VoiceoverResource BOMB_PROMPT_HINT { get { return Load("BOMB_PROMPT_HINT"); } }
        public static VoiceoverResource MAIN_MENU_CHOOSE_MAP_INACTIVE { get { return Load("MAIN_MENU_CHOOSE_MAP_INACTIVE"); } }
        public static VoiceoverResource MAIN_MENU_CHOOSE_MAP_INACTIVE_B { get { return Load("MAIN_MENU_CHOOSE_MAP_INACTIVE_B"); } }
        public static VoiceoverResource READY_SET_BUILD { get { return Load("READY_SET_BUILD"); } }
        public static VoiceoverResource WELCOME_FTUX_INTRO_SEQUENCE { get { return Load("WELCOME_FTUX_INTRO_SEQUENCE"); } }
        public static VoiceoverResource WELCOME_RANDOM { get { return Load("WELCOME_RANDOM"); } }

        /// <summary>
        /// Nothing is cached here, so every property read loads again; a missing asset, or one that
        /// is not a VoiceoverResource, comes back null through the as cast, and
        /// VoiceoverManager.Play ignores null.
        /// </summary>
        private static VoiceoverResource
        Load(string voName)
        {
            return Resources.Load(VOController.VO_Path + voName) as VoiceoverResource;
        }
    }
}
