namespace ServicePOS.Dialogs
{
    /// <summary>
    /// The icon names MsgBox.Show matches, case-insensitively.
    /// </summary>
    public static class MsgIcon
    {
        public const string error = "error";
        public const string question = "question";
        public const string Info = "info";
        public const string Warning = "warning";
    }
}
