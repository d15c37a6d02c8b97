/*
 * Plays text commands through a HostDevice against a market scene and checks where the flow
 * manager ends up. In one test, a tap at the close button's listed screen place closes the
 * photoframe; in the other, the back key closes an open store and returns to the menu.
 */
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
        FlowManager flow = TestScene.NewMarketScene();
        flow.TriggerAction("GO_TO_DIALOG_PROMPT");
        EngineLoop.Step(2);
        bool? saved = null;
        // The callback records the flag it is given; saved stays null until then, so the final
        // Assert.False also fails if the callback never ran.
        flow.TriggerAction("GO_TO_PHOTOFRAME", new Dictionary<string, object> { { PhotoframeView.PHOTOFRAME_CALLBACK_KEY, (Action<bool>)(s => saved = s) } });
        EngineLoop.Step(30);

        StringWriter screen = new StringWriter();
        HostDevice device = new HostDevice(screen);
        device.Play("screen");
        // From the screen listing, picks the one touch line naming the close button and splits it
        // by spaces; fields 2 and 3 become the tap's arguments.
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
        MainMenuView menu = TestScene.OpenMainMenu(flow);
        View store = TestScene.OpenStoreBox(flow, menu, MINI);

        HostDevice device = new HostDevice(TextWriter.Null);
        device.Play("back");
        device.Play("wait 90");

        // Written with == so that, if the store is a Unity object, a destroyed store counts as
        // null.
        Assert.True(store == null);
        Assert.Same(menu, flow.CurrentView);
    }
}
