namespace CrosswalkAssistant.Enums
{
    /// <summary>
    /// Stored value of a three-state setting; Disabled names the Off state.
    /// </summary>
    public enum TriStatePreferenceValue
    {
        Off,
        On,
        Auto,
        Disabled = Off
    }
}
