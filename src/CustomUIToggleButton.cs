/// Wrapper class to override UIToggleButton methods to enable
/// toggle button functionality ONLY FOR when the BuilderModeFtuxController
/// class is active.
/// Only Researchers should be using the CustomUIToggleButton class.
public class CustomUIToggleButton : UIToggleButton
{
        public override void SetButtonOn(bool buttonOn)
        {
                // Because && binds before ||, the change passes through when the FTUX controller
                // exists and is activated, or else when the game UI is listening to tray tabs;
                // otherwise the call is ignored.
                if (ToolProvider.GetBuilderModeFtuxController() != null && ToolProvider.GetBuilderModeFtuxController().FtuxActivated || 
                    ToolProvider.GetGameUIController().IsListeningToTrayTabs)
                {
                        base.SetButtonOn(buttonOn);
                }
        }

        public override bool OnButtonDown()
        {
                // This uses the same gate as SetButtonOn; when it is closed, the press is reported
                // as not handled by returning false.
                if (ToolProvider.GetBuilderModeFtuxController() != null && ToolProvider.GetBuilderModeFtuxController().FtuxActivated || 
                    ToolProvider.GetGameUIController().IsListeningToTrayTabs)
                {
                        return base.OnButtonDown();
                }

                return false;
        }

        public override void OnButtonUp()
        {
                // This uses the same gate; a blocked release skips the base release handling
                // entirely.
                if (ToolProvider.GetBuilderModeFtuxController() != null && ToolProvider.GetBuilderModeFtuxController().FtuxActivated || 
                    ToolProvider.GetGameUIController().IsListeningToTrayTabs)
                {
                        base.OnButtonUp();
                }
        }

        public override void OnButtonFire()
        {
                // This uses the same gate; when it is closed, the base fire handling is skipped.
                if (ToolProvider.GetBuilderModeFtuxController() != null && ToolProvider.GetBuilderModeFtuxController().FtuxActivated ||
                    ToolProvider.GetGameUIController().IsListeningToTrayTabs)
                {
                    base.OnButtonFire();
                }
        }
}
