/*
 * Holds one constant, the intent action string used for crossing a road.
 */
namespace CrosswalkAssistant.Droid
{
    public static class CustomActions
    {
        public const string CrossRoad = "crosswalkassistant.actions.intent.CROSS_ROAD";
    }
}
