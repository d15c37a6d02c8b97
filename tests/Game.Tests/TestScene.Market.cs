using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public static partial class TestScene
{
    /// <summary>
    /// The first scene as the start makes it, on a save past the tutorial whose blueprint shots are
    /// taken, a store that owns nothing; no view open yet.
    /// </summary>
    public static FlowManager NewMarketScene()
    {
        EngineLoop.Reset();
        Program.Setup(Directory.CreateTempSubdirectory("market").FullName);
        SaveManager.Instance.Save("FTUX_COMPLETED", true);
        foreach (string blueprint in Global.Blueprints.BlueprintIds)
        {
            SaveManager.Instance.Save(blueprint + FirstInstallView.BLUEPRINT_SCREENSHOT_SAVED, true);
        }
        return FlowManager.Instance;
    }

    /// <summary>
    /// A finger taps the part where the screen shows it.
    /// </summary>
    public static void TapAt(Component part)
    {
        Touch(OnScreen(part));
    }

    /// <summary>
    /// The player swipes the menu's tray to the pack's store box and taps the menu's buy button at
    /// its place; the store opens its box.
    /// </summary>
    public static StoreLorvoliaView OpenStoreBox(FlowManager flow, MainMenuView menu, string pack)
    {
        BuilderModeTrayController tray = menu.BuilderModeTrayController;
        List<string> items = TrayItems(menu);
        Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
        for (int swipe = 0; swipe < items.Count && tray.SelectedItemId != pack; swipe++)
        {
            Vector2 way = new Vector2(items.IndexOf(pack) > items.IndexOf(tray.SelectedItemId) ? -200f : 200f, 0f);
            Touch(centre - way, centre + way);
            EngineLoop.Step(100);
        }
        TapAt(FieldOf<IconedActionButton>(FieldOf<MainMenuUIController>(menu, "m_MainMenuUIController"), "m_ShowcasePlayButton"));
        EngineLoop.Step(200);
        return Assert.IsType<StoreLorvoliaView>(flow.CurrentView);
    }

    /// <summary>
    /// The adult reads the age gate's sum and taps the right number, or a wrong one.
    /// </summary>
    public static void AnswerAgeGate(FlowManager flow, bool right)
    {
        TelraTia.AgeGates.AgeGateView gate = Assert.IsType<TelraTia.AgeGates.AgeGateView>(flow.CurrentView);
        string[] sum = gate.transform.Find("Question").GetComponent<TextMesh>().text.Split(' ');
        string answer = (int.Parse(sum[0]) * int.Parse(sum[2])).ToString();
        TapAt(System.Array.Find(gate.GetComponentsInChildren<UIButton>(), b => b.name.StartsWith("Number") && (b.GetComponent<TextMesh>().text == answer) == right));
    }

    /// <summary>
    /// The message of the dialog popup on top, which the player then confirms at its button.
    /// </summary>
    public static string ConfirmDialog(FlowManager flow)
    {
        EngineLoop.Step(2);
        DialogPromptView dialog = Assert.IsType<DialogPromptView>(flow.CurrentView);
        string message = FieldOf<TextMesh>(dialog, "m_MessageText").text;
        TapAt(FieldOf<UIButton>(dialog, "m_ConfirmButton"));
        return message;
    }

    /// <summary>
    /// The app starts again on the same device: the save is written and read back.
    /// </summary>
    public static void Relaunch()
    {
        Object.Destroy(SaveManager.Instance.gameObject);
        EngineLoop.Step();
        Assert.False(SaveManager.Instance.IsFirstLauch);
    }
}
