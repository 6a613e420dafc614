/*
 * Backs the About dialog. The constructor builds one DialogVm and reads the app and player file
 * versions. ShowAboutUsView puts this view model into that dialog and shows it through the dialog
 * service, and CloseDialogCommand hides the same dialog again.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.UI.ViewModels;
using Contracts = Dravavik.Common.UI.Contracts;

namespace Dravavik.Mini.ViewModels
{
    public class AboutUSVm : LocaleVm
    {
        private readonly DialogVm _dialogVm;
        private readonly Contracts.IDialogService _dialogService;
        private string _miniAppVersion;
        private string _playerVersion;

        public string MiniAppVersion
        {
            get => _miniAppVersion;
            set => SetProperty(ref _miniAppVersion, value);
        }
        
        public string PlayerVersion
        {
            get => _playerVersion;
            set => SetProperty(ref _playerVersion, value);
        }

        private DelegateCommand _showAboutUsView;
        public DelegateCommand ShowAboutUsView =>
            _showAboutUsView ?? (_showAboutUsView = new DelegateCommand(ExecuteAboutUsView));

        private ICommand _closeDialogCommand;
        /// <summary>
        /// Created lazily on first read, so the dialog's CancelCommand set in the constructor and
        /// any later binding share one command instance.
        /// </summary>
        public ICommand CloseDialogCommand =>
            _closeDialogCommand ?? (_closeDialogCommand = new DelegateCommand(ExecuteCloseCommand));

        public AboutUSVm(Contracts.IDialogService dialogService)
        {
            _dialogService = dialogService;
            _dialogVm = new DialogVm
            {
                Margin = new Thickness(0, 100, 0, 0),
                Width = 500,
                Height = 370,
                ShowHeader = true,
                Header = "about_dravavik",
                CancelCommand = CloseDialogCommand
            };
            
            // Uses the FileVersion of the running assembly's file, which is null when that file
            // carries no version resource.
            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            MiniAppVersion = versionInfo.FileVersion;
            
            // Reads the player DLL from the current working directory; GetVersionInfo throws if
            // the file is not there, and a null or empty version falls back to "1.0".
            PlayerVersion =
                FileVersionInfo.GetVersionInfo(Directory.GetCurrentDirectory() + @"\valnebexPlayerWinCoreLib.dll")
                    .FileVersion;
            if (string.IsNullOrEmpty(PlayerVersion))
            {
                PlayerVersion = "1.0";
            }
            
        }

        private void ExecuteCloseCommand()
        {
            _dialogService.HideDialog(_dialogVm);
        }

        private void ExecuteAboutUsView()
        {
            // Content is assigned on each show so the dialog renders this view model.
            _dialogVm.Content = this;
            _dialogService.ShowDialog(_dialogVm);
        }
    }
}
