namespace MobileApp.Page.Dialogs
{
    public class MessageBoxConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Text of the cancel button.
        /// </summary>
        public string NegativeText { get; set; }
        /// <summary>
        /// Text of the accept button; empty means the box shows no accept button.
        /// </summary>
        public string PositiveText { get; set; }
        public bool NeedTranslation { get; set; }
    }
}
