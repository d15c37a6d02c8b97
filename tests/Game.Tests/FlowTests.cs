/*
 * Drives the game frame by frame through the view flow and touch input, then reads the flow's
 * state back. Each test builds a scene with TestScene, triggers flow actions by key or taps UI,
 * and advances time with EngineLoop.Step. It then checks FlowManager's CurrentView,
 * LastActiveViewKey and LastUsedActionKey. Touches are queued on Input before the frame that reads
 * them, so a touch only takes effect after the next Step.
 */
using System;
using System.Collections.Generic;
using TelraTia.Settings.Configurations;
using UnityEngine;
using Xunit;

/// <summary>
/// The flow between views (FlowManager and its table) and touches reaching the game through the
/// TouchManager.
/// </summary>
public class FlowTests
{
    /// <summary>
    /// Sends one finger (id 0) through the given phases at a fixed position, one frame per phase,
    /// so each phase is read in its own frame; for example, Began then Ended gives two frames.
    /// </summary>
    private static void
    Touch(Vector2 position, params TouchPhase[] phases)
    {
        foreach (TouchPhase phase in phases)
        {
            Input.QueueTouch(0, position, phase);
            EngineLoop.Step();
        }
    }

    [Fact]
    public void
    LaunchGoesFromBenchmarkThroughSplashAndVideoToTheIntro()
    {
        // The stored rating must be saved before START so that the launch sees it when it reaches
        // the benchmark.
        FlowManager flow = TestScene.NewFirstScene();
        // A stored rating skips the one-second benchmark.
        UserPreferences.Save("ANDROID_QUALITY", 2);

        flow.TriggerAction("START");
        List<string> views = new List<string>();
        // Twelve frames are sampled, and a key is recorded only when it differs from the last one
        // recorded, so the list holds the distinct views in order; frames with no current view are
        // skipped.
        for (int i = 0; i < 12; i++)
        {
            EngineLoop.Step();
            string key = flow.CurrentView != null ? flow.CurrentView.ViewKey : null;
            if (key != null && (views.Count == 0 || views[views.Count - 1] != key))
            {
                views.Add(key);
            }
        }

        // Only the first three views are compared; GetRange throws if fewer than three views were
        // recorded, which fails the test.
        Assert.Equal(new[] { "BENCHMARK", "SPLASH", "CHARTBOOST_INTRO_VIDEO" }, views.GetRange(0, 3));
        Assert.Equal("GO_TO_INTRO", flow.LastUsedActionKey);
        Assert.Equal("CHARTBOOST_INTRO_VIDEO", flow.LastActiveViewKey);
        // The benchmark's GameObject must be gone once the flow has moved past it.
        Assert.Null(GameObject.Find("Benchmark"));
    }

    [Fact]
    public void
    PhotoframeCloseButtonTouchGoesBackToTheViewUnderIt()
    {
        FlowManager flow = TestScene.NewMarketScene();
        TestScene.OpenMainMenu(flow);
        bool? saved = null;
        // The photoframe gets its result callback through the action's parameter dictionary; saved
        // stays null until the callback runs.
        flow.TriggerAction("GO_TO_PHOTOFRAME", new Dictionary<string, object> { { PhotoframeView.PHOTOFRAME_CALLBACK_KEY, (Action<bool>)(s => saved = s) } });
        EngineLoop.Step(30);

        PhotoframeView photoframe = Assert.IsType<PhotoframeView>(flow.CurrentView);
        Assert.Equal("MAIN_MENU", flow.LastActiveViewKey);
        // The close button is read from a private field and tapped, so the touch goes through the
        // same path a player's tap would.
        TestScene.TapAt(TestScene.FieldOf<UIButton>(photoframe, "m_CloseButton"));
        EngineLoop.Step();

        Assert.Equal("MAIN_MENU", flow.CurrentView.ViewKey);
        Assert.Equal("PHOTOFRAME", flow.LastActiveViewKey);
        Assert.Equal("CLOSE", flow.LastUsedActionKey);
        // Assert.False on a bool? fails on null, so this also proves the callback ran, and ran
        // with false.
        Assert.False(saved);
        // The == goes through UnityEngine.Object's equality, so a destroyed view compares equal to
        // null even though the C# reference is kept.
        Assert.True(photoframe == null);
    }

    [Fact]
    public void
    MessageBoxConfirmedGivesTheFocusBackToThePhotoframeWhichClosesItself()
    {
        FlowManager flow = TestScene.NewFirstScene();
        flow.TriggerAction("GO_TO_DIALOG_PROMPT");
        EngineLoop.Step(2);
        View under = flow.CurrentView;
        flow.TriggerAction("GO_TO_PHOTOFRAME");
        EngineLoop.Step(2);

        GenericFunctions.ShowMessageBox("TITLE", "MESSAGE");
        EngineLoop.Step(2);
        View dialog = flow.CurrentView;
        // The dialog's data is not public; the DialogBuilder is read from the view's m_Parameters
        // dictionary under DialogBuilder.DIALOG_KEY.
        DialogBuilder builder = (DialogBuilder)TestScene.FieldOf<Dictionary<string, object>>(dialog, "m_Parameters")[DialogBuilder.DIALOG_KEY];
        Assert.Equal("PHOTOFRAME", flow.LastActiveViewKey);
        Assert.Equal("MESSAGE", builder.MessageText);

        builder.Confirm();
        EngineLoop.Step();

        // After the confirm, the view that was current before the photoframe opened is current
        // again.
        Assert.Same(under, flow.CurrentView);
        Assert.Equal("PHOTOFRAME", flow.LastActiveViewKey);
        Assert.True(dialog == null);
    }

    [Fact]
    public void
    AgeGatePassedRunsTheCallbackAndReturnsWithSuccess()
    {
        FlowManager flow = TestScene.NewFirstScene();
        flow.TriggerAction("GO_TO_DIALOG_PROMPT");
        EngineLoop.Step(2);
        bool passed = false;

        // The first gate is answered wrongly; the callback must not run, and the gate closes with
        // CLOSE rather than SUCCESS.
        GenericFunctions.ShowAgeGate(() => passed = true, "Store");
        EngineLoop.Step(2);
        TestScene.AnswerAgeGate(flow, false);
        EngineLoop.Step();
        Assert.False(passed);
        Assert.Equal("CLOSE", flow.LastUsedActionKey);

        // The same callback is shown again; only the passed answer sets passed.
        GenericFunctions.ShowAgeGate(() => passed = true, "Store");
        EngineLoop.Step(2);
        TestScene.AnswerAgeGate(flow, true);
        EngineLoop.Step();

        Assert.True(passed);
        Assert.Equal("DIALOG_PROMPT", flow.CurrentView.ViewKey);
        Assert.Equal("AGE_GATE", flow.LastActiveViewKey);
        Assert.Equal("SUCCESS", flow.LastUsedActionKey);
    }

    [Fact]
    public void
    ScreenTouchReachesUITouchHandlerUnlessABlockerOverTheFingerTakesIt()
    {
        TestScene.NewFirstScene();
        // Initialize(true) is called before the delegates are added, and the test relies on it to
        // make the handler take screen touches.
        UITouchHandler screen = new GameObject("Screen").AddComponent<UITouchHandler>();
        screen.Initialize(true);
        List<string> events = new List<string>();
        screen.m_ScreenTouchDownDelegate += p => events.Add("down");
        screen.m_ScreenDraggedDelegate += d => events.Add("drag");
        screen.m_ScreenReleaseDelegate += p => events.Add("release");
        screen.m_ScreenClickeDelegate += p => events.Add("click");
        GameObject blocker = new GameObject("Blocker");
        // The blocker sits at the world origin, ten units along z; the test relies on a touch at
        // the screen centre hitting its collider and on a touch at (100, 100) missing it.
        blocker.transform.position = new Vector3(0f, 0f, 10f);
        blocker.AddComponent<BoxCollider>();
        blocker.AddComponent<TouchBlocker>();

        Vector2 center = new Vector2(Screen.width / 2, Screen.height / 2);
        Touch(center, TouchPhase.Began, TouchPhase.Ended);
        // Neither down nor release reached the handler, so the blocker took the whole touch.
        Assert.Empty(events);

        Vector2 corner = new Vector2(100f, 100f);
        Touch(corner, TouchPhase.Began);
        // A 300-pixel move between Began and Ended must show as a drag; the expected list also
        // shows that a dragged touch ends with a release and no click.
        Input.QueueTouch(0, corner + new Vector2(300f, 0f), TouchPhase.Moved);
        EngineLoop.Step();
        Touch(corner + new Vector2(300f, 0f), TouchPhase.Ended);

        Assert.Equal(new[] { "down", "drag", "release" }, events);
    }
}
