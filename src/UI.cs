/// <summary>
/// Interface data names: the builder tray's layouts are GameEnums.eBuilderTrayLayoutMode.
/// </summary>
public static class UI
{
    public static class BuilderModeTrayData
    {
        public static class LayoutMode
        {
            public const GameEnums.eBuilderTrayLayoutMode iPad = GameEnums.eBuilderTrayLayoutMode.IPAD_MODE;
        }
    }
}
