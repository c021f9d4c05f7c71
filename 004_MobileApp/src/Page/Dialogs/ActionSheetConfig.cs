/*
 * Plain data holders for an action sheet (a title, labelled commands and an optional cancel entry)
 * and for a single text-and-command choice.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace MobileApp.Page.Dialogs
{
    public class ActionSheetConfig
    {
        public string Title { get; set; }
        /// <summary>
        /// Labels are dictionary keys, so two buttons cannot share a label.
        /// </summary>
        public Dictionary<string, ICommand> Buttons { get; set; }
        /// <summary>
        /// Null means no cancel entry is configured.
        /// </summary>
        public KeyValuePair<string, ICommand>? Cancel { get; set; }
        public bool NeedTranslation { get; set; }
    }

    public class ChoiceButton : Utils.BindableBase
    {
        public string Text { get; set; }
        public ICommand Command { get; set; }        
    }
}
