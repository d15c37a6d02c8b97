// Stand-in for the Chartboost wrapper: only the game's free-loop check is handed to it.
using System;

public static class CBWrapper
{
    public static Func<bool> IsFreeLoopCompleted;
}
