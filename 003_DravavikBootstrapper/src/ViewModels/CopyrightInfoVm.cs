using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using System.Text.Json;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.Extensions;


namespace Dravavik.Bootstrapper.ViewModels
{
    public class CopyrightInfoVm : LocaleVm
    {
        /// <summary>
        /// Raised with null EventArgs; the subscriber decides how to close the dialog.
        /// </summary>
        public event EventHandler OnAction;

        private ICommand _cancelDialogCommand;

        public ICommand CancelDialogCommand => _cancelDialogCommand ?? (_cancelDialogCommand = new DelegateCommand(ExecuteCancelCommand));

        /// <summary>
        /// The collection is getter-only, so bindings keep one instance. Load appends to it, so
        /// calling Load twice adds each library twice.
        /// </summary>
        public ObservableCollection<CopyrightItemVm> Libraries { get; } = new ObservableCollection<CopyrightItemVm>();

        private string _content;

        public string Content
        {
            get => _content;
            set => SetProperty(ref _content, value);
        }

        public void Load()
        {
            try
            {
                // The pack URI points at a resource in the Dravavik.Bootstrapper assembly; a null
                // resource info yields a null stream, which returns below with nothing loaded.
                using (Stream stream = Application.GetResourceStream(new Uri("pack://application:,,,/Dravavik.Bootstrapper;component/Resources/Copyright.json", UriKind.Absolute))?.Stream)
                {
                    if (stream == null)
                    {
                        return;
                    }

                    using (StreamReader reader = new StreamReader(stream))
                    {
                        var result = reader.ReadToEnd();

                        // Case-insensitive matching lets JSON keys such as "lib" or "licenseUrl"
                        // bind to the Pascal-case properties.
                        var options = new JsonSerializerOptions()
                        {
                            PropertyNameCaseInsensitive = true
                        };
                        List<CopyrightItemVm> list = JsonSerializer.Deserialize<List<CopyrightItemVm>>(result, options);

                        Libraries.AddRange(list);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Cancel only notifies the owner and does not close anything itself.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            OnAction?.Invoke(this, null);
        }
    }

    /// <summary>
    /// Plain data for one library entry; the auto-properties raise no change notifications, so
    /// values are meant to be set once during deserialization.
    /// </summary>
    public class CopyrightItemVm : BindableBase
    {
        public string Copyright { get; set; }
        public string Lib { get; set; }
        public string License { get; set; }
        public string LicenseUrl { get; set; }
        public string Url { get; set; }
    }
}
