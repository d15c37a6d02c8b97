using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using static TestScene;

/// <summary>
/// The main menu's tray of packs and maps: where a swipe leaves it.
/// </summary>
public class ScrollTests
{
    [Fact]
    public void
    MainMenuTraySnapsToTheItemNearestWhereTheSwipeLeftIt()
    {
        BuilderModeTrayController tray = OpenMainMenu(NewMainMenuScene()).BuilderModeTrayController;
        List<string> snapped = new List<string>();
        tray.m_OnSnapped += snapped.Add;

        // A swipe 1100 pixels to the left on a tray of 512 pixels per item is let go nearest the
        // third box; the swipe's speed would carry it further.
        Swipe(-1100f);

        Assert.Equal(new[] { "MINI_PACK_3" }, snapped);
        Assert.Equal("MINI_PACK_3", tray.SelectedItemId);
        Assert.Equal(tray.CenterPoint.position.x, tray.SelectedItem.transform.position.x, 3);
        Assert.Same(tray.SelectedItem, tray.GetSelectedComponent().m_ToBeDisplayed.transform.parent.gameObject);
    }

    [Fact]
    public void
    ShortSwipeOnTheSnappedMainMenuTrayMovesItOneItemPastTheThreshold()
    {
        BuilderModeTrayController tray = OpenMainMenu(NewMainMenuScene()).BuilderModeTrayController;
        List<string> snapped = new List<string>();
        tray.m_OnSnapped += snapped.Add;

        // 20 pixels is under the menu's threshold: the tray goes back. 100 is over it, though far
        // nearer the first box: the tray goes on to the next one.
        Swipe(-20f);
        Swipe(-100f);

        Assert.Equal(new[] { "MINI_PACK_1", "MINI_PACK_2" }, snapped);
        Assert.Equal("MINI_PACK_2", tray.SelectedItemId);
    }

    /// <summary>
    /// A finger across the tray, in steps of at most 100 pixels a frame; then the tray is left a
    /// second to settle.
    /// </summary>
    private static void
    Swipe(float distance)
    {
        Vector2 finger = new Vector2(Screen.width / 2f, Screen.height / 2f + 200f);
        Input.QueueTouch(0, finger, TouchPhase.Began);
        EngineLoop.Step();
        for (float moved = 0f; moved != distance; )
        {
            float step = Mathf.Clamp(distance - moved, -100f, 100f);
            moved += step;
            finger.x += step;
            Input.QueueTouch(0, finger, TouchPhase.Moved);
            EngineLoop.Step();
        }
        Input.QueueTouch(0, finger, TouchPhase.Ended);
        EngineLoop.Step(30);
    }
}
