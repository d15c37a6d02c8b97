// Stand-in for the analytics service: every event is written to the log with its arguments.
using System.Runtime.CompilerServices;
using UnityEngine;

public static class Telemetry
{
    public static void
    AR_Chest_Found(string mode, string itemId)
    {
        Send(mode, itemId);
    }

    public static void
    AR_Chest_Presented(string mode, string itemId)
    {
        Send(mode, itemId);
    }

    public static void
    AR_Compatibility(string compatibility)
    {
        Send(compatibility);
    }

    public static void
    AR_Photo_Taken()
    {
        Send();
    }

    public static void
    AR_Tapped()
    {
        Send();
    }

    public static void
    Blueprint_Completed(string blueprintId)
    {
        Send(blueprintId);
    }

    public static void
    Blueprint_Deleted()
    {
        Send();
    }

    public static void
    Blueprint_Started(string blueprintId)
    {
        Send(blueprintId);
    }

    public static void
    Blueprint_Tapped(string blueprintId)
    {
        Send(blueprintId);
    }

    public static void
    Blueprint_Unlocked(string blueprintId)
    {
        Send(blueprintId);
    }

    public static void
    Camera_Showcase_Entered(string mode)
    {
        Send(mode);
    }

    public static void
    Camera_Showcase_Photo_Taken()
    {
        Send();
    }

    public static void
    Collection_LockedBox_Clicked(string packId)
    {
        Send(packId);
    }

    public static void
    Collection_Tapped()
    {
        Send();
    }

    public static void
    DriverMode_Entered()
    {
        Send();
    }

    public static void
    EngineShelf_TrainLocked_Clicked(string itemId)
    {
        Send(itemId);
    }

    public static void
    FTUX_Completed()
    {
        Send();
    }

    public static void
    FTUX_Started()
    {
        Send();
    }

    public static void
    FTUX_Steps(string step)
    {
        Send(step);
    }

    public static void
    Gears_Collected()
    {
        Send();
    }

    public static void
    Item_Gift_Received(string itemId, string mode)
    {
        Send(itemId, mode);
    }

    public static void
    Item_Train_Used(string trainId)
    {
        Send(trainId);
    }

    public static void
    MainMenu_LockedBox_Clicked(string packId)
    {
        Send(packId);
    }

    public static void
    NewGrid_Started()
    {
        Send();
    }

    public static void
    PurchaseFunnel(string fromView)
    {
        Send(fromView);
    }

    public static void
    Settings_StoreBanner_Clicked()
    {
        Send();
    }

    public static void
    Upsell_First_Time_Seen()
    {
        Send();
    }

    public static void
    Upsell_Seen_Before_Purchase(string seenBefore)
    {
        Send(seenBefore);
    }

    private static void
    Send(string a = null, string b = null, [CallerMemberName] string eventName = null)
    {
        // The caller's method name fills eventName, so AR_Tapped() logs "Telemetry: AR_Tapped()"
        // and Item_Gift_Received("a", "b") logs "Telemetry: Item_Gift_Received(a, b)"; the event
        // is only logged and goes to no service.
        Debug.Log("Telemetry: " + eventName + "(" + (b != null ? a + ", " + b : a) + ")");
    }
}
