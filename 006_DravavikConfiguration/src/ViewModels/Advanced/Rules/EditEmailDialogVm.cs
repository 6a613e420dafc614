/*
 * Backs an email-style dialog by holding message, recipients and subject text, each raising change
 * notification through SetProperty, plus a fixed list of label-to-token pairs that can be inserted
 * into that text.
 */
using System.Collections.Generic;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.Advanced.Rules
{
    public class EditEmailDialogVm : ChangeNotifier
    {
        private string _message;
        private string _recipients;
        private string _subject;

        /// <summary>
        /// The flag is set only here, because IsEmailEditor has no setter.
        /// </summary>
        public EditEmailDialogVm(bool isEmailEditor)
        {
            IsEmailEditor = isEmailEditor;
            // Each pair maps a label (Key) to a %-delimited token (Value); the label Rule Remarks
            // maps to %Rule_Description%, so the two strings differ.
            TokenList =
            [
                new KeyValuePair<string, string>("Trigger Time", "%Trigger_Time%"),
                new KeyValuePair<string, string>("Source Name", "%Source_Name%"),
                new KeyValuePair<string, string>("Rule Name", "%Rule_Name%"),
                new KeyValuePair<string, string>("Rule Remarks", "%Rule_Description%")
            ];
        }

        public bool IsEmailEditor { get; }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public string Recipients
        {
            get => _recipients;
            set => SetProperty(ref _recipients, value);
        }

        public string Subject
        {
            get => _subject;
            set => SetProperty(ref _subject, value);
        }

        public List<KeyValuePair<string, string>> TokenList { get; }

        public void LoadModel()
        {
        }
    }
}
