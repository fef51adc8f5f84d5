// Stand-in for the AdDeals plugin's AddealHandler: no ad network; it keeps whether ads may show.
using System;

public static class AddealHandler {
    public static bool IsShown { get; private set; } = true;

    public static void Show(bool show) {
        IsShown = show;
        Console.WriteLine("[AdDeals] ads " + (show ? "shown" : "hidden"));
    }
}
