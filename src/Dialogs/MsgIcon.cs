namespace ServicePOS.Dialogs
{
    /// <summary>
    /// The icon names MsgBox.Show matches, case-insensitively.
    /// </summary>
    public static class MsgIcon
    {
        public const string Error = "error";
        public const string Question = "question";
        public const string Info = "info";
        public const string Warning = "warning";
    }
}
