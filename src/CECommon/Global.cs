namespace CECommon
{
    public enum ExecutingAssembly
    {
        Desktop,
        ActConvert
    }

    public enum RulePasteLogic
    {
        Skip,
        Rename,
        Replace
    }

    /// <summary>
    /// Process-wide values that the host sets at start.
    /// </summary>
    public static class Global
    {
        public static ExecutingAssembly ExecutingAssembly { get; set; } = ExecutingAssembly.Desktop;
    }
}
