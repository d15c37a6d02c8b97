using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The start's input lines played on the touch screen and keys, as a player types them.
/// </summary>
public class HostTests
{
    private const string MINI = "MINI_PACK_1";

    [Fact]
    public void
    TapWhereTheScreenShowsTheCloseButtonClosesThePhotoframe()
    {
        FlowManager flow = TestScene.NewFirstScene();
        flow.TriggerAction("GO_TO_DIALOG_PROMPT");
        EngineLoop.Step(2);
        bool? saved = null;
        flow.TriggerAction("GO_TO_PHOTOFRAME", new Dictionary<string, object> { { PhotoframeView.PHOTOFRAME_CALLBACK_KEY, (Action<bool>)(s => saved = s) } });
        EngineLoop.Step(2);
        // The close button's collider in front of the interface camera, as the photoframe's layout has it.
        UIButton close = TestScene.FieldOf<UIButton>(flow.CurrentView, "m_CloseButton");
        close.transform.position = CameraManager.Instance.GUICamera.ScreenToWorldPoint(new Vector3(300f, 200f, 50f));
        close.gameObject.AddComponent<BoxCollider>();

        StringWriter screen = new StringWriter();
        HostDevice device = new HostDevice(screen);
        device.Play("screen");
        string[] place = screen.ToString().Split('\n').Single(l => l.StartsWith("touch") && l.Contains("/m_CloseButton")).Split(' ');
        device.Play("tap " + place[2] + " " + place[3]);
        EngineLoop.Step();

        Assert.Equal("DIALOG_PROMPT", flow.CurrentView.ViewKey);
        Assert.Equal("CLOSE", flow.LastUsedActionKey);
        Assert.False(saved);
    }

    [Fact]
    public void
    BackKeyClosesTheStore()
    {
        FlowManager flow = TestScene.NewMarketScene();
        TestScene.SeedStore(MINI);
        flow.TriggerAction("GO_TO_STORE", new Dictionary<string, object> { { StoreLorvoliaView.STORE_PRODUCT_KEY, MINI } });
        EngineLoop.Step(90);
        View store = Assert.IsType<StoreLorvoliaView>(flow.CurrentView);

        HostDevice device = new HostDevice(TextWriter.Null);
        device.Play("back");
        device.Play("wait 60");

        Assert.True(store == null);
        Assert.Equal("DIALOG_PROMPT", flow.CurrentView.ViewKey);
    }
}
