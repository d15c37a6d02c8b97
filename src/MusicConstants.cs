/// <summary>
/// All the name of the musics to load/Play
/// </summary>
public static class MusicConstants
{
    /// <summary>
    /// Each value spells its own identifier exactly. Changing either the name or the string alone
    /// makes the constant and the music it loads disagree.
    /// </summary>
    public const string TM_AR_ChestIN_Jingle = "TM_AR_ChestIN_Jingle";
    public const string TM_Bag_Opening_Payoff = "TM_Bag_Opening_Payoff";
    public const string TM_Driver_Mode_1 = "TM_Driver_Mode_1";
    public const string TM_Driver_Mode_2 = "TM_Driver_Mode_2";
    public const string TM_Gear_Collection_Payoff = "TM_Gear_Collection_Payoff";
    public const string TM_Main_Menu = "TM_Main_Menu";
    public const string TM_New_Skin_Payoff = "TM_New_Skin_Payoff";

}
