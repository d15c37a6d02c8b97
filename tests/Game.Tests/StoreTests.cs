using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AppStore;
using UnityEngine;
using Xunit;

public class StoreTests
{
    /// <summary>
    /// Every test here buys, restores or checks this one pack.
    /// </summary>
    private const string PACK = "SPOOKY_FOREST";

    /// <summary>
    /// A fresh scene and save, a store that owns nothing, the store opened by touch on the pack's
    /// box from the menu.
    /// </summary>
    private static StoreLorvoliaView
    OpenStore()
    {
        FlowManager flow = TestScene.NewMarketScene();
        return TestScene.OpenStoreBox(flow, TestScene.OpenMainMenu(flow), PACK);
    }

    [Fact]
    public void
    PurchaseWithoutOwnerActionIsUnpaidAndUnlocksNothing()
    {
        // The returned view is not needed here. Opening the store only puts the purchase below in
        // the same state as a real buy from the store box.
        OpenStore();
        List<string> cancelled = new List<string>();
        InAppStore.Instance.m_PurchaseCancelled += cancelled.Add;

        InAppStore.Instance.BuyProduct(PACK);

        // The pack is cancelled exactly once. A second report would show up as a second entry in
        // the list.
        Assert.Equal(new[] { PACK }, cancelled);
        // Nothing is unlocked by the unpaid buy, whether checked as a store item or in the list of
        // free and unlocked items.
        Assert.True(GenericFunctions.IsItemLockedInStore("WITCH_CAULDRON"));
        Assert.DoesNotContain("WoodenBridgeVertical", WinnableObjectManager.Instance.FreeAndUnlockedItems);
        Assert.False(InAppStore.Instance.ArePurchasesPending);
    }

    [Fact]
    public void
    RestoreGivesBackOnlyWhatIsOwned()
    {
        StoreLorvoliaView store = OpenStore();
        AppStoreStandIn.SetOwned(PACK);
        Assert.True(GenericFunctions.IsPackLockedInStore(PACK));

        TestScene.TapAt(TestScene.FieldOf<UIButton>(store, "m_RestoreButton"));

        Assert.False(GenericFunctions.IsPackLockedInStore(PACK));
        Assert.True(GenericFunctions.IsPackLockedInStore("CITY_BLOCK"));
        Assert.Equal(new[] { PACK }, InAppStore.Instance.GetAllPurchasedProducts().ConvertAll(p => p.ProductName));
    }

    [Fact]
    public void
    VoiceOverQueuesAndCheerKeepsItsCooldown()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        SaveManager.Instance.Save("FTUX_COMPLETED", true);
        // The cheer cooldown is static and outlives other tests. Setting it to -1 lets the first
        // cheer below play.
        typeof(VOController).GetField("m_LastTimeCheerPlayed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1f);
        List<string> ended = new List<string>();

        VOController.PlayVoiceOver("READY_SET_BUILD", vo => ended.Add(vo.Name));
        VOController.PlayVoiceOverQueuedOnce("HINT_SWIPE_TRAY");
        VOController.PlayVoiceOver("BOMB_PROMPT_HINT", vo => ended.Add(vo.Name));
        EngineLoop.Step();
        // One step ends only the first voice-over. The queued ones keep the controller playing.
        Assert.Equal(new[] { "READY_SET_BUILD" }, ended);
        Assert.True(VOController.IsPlaying);
        EngineLoop.Step();
        Assert.False(VOController.IsPlaying);

        VOController.PlayCheerVo();
        Assert.True(VOController.IsPlaying);
        // At 30 steps a second, 900 steps is 30 s. A cheer this soon is refused.
        EngineLoop.Step(30 * 30);
        VOController.PlayCheerVo();
        Assert.False(VOController.IsPlaying);
        // 930 more steps puts 61 s after the first cheer, and by then a cheer plays again.
        EngineLoop.Step(31 * 30);
        VOController.PlayCheerVo();
        Assert.True(VOController.IsPlaying);
    }
}
