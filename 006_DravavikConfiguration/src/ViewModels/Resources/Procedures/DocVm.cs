/*
 * Represents one document attached to a procedure action. Load fills the name, size and id from a
 * Document, and GetDoc writes just those three back. A download fetches the bytes through
 * IProcedureService by id and keeps them in _data. It then shows a dialog whose OK button saves
 * the bytes to a folder the user picks and whose Cancel button opens a temporary copy. Saving and
 * previewing therefore both rely on an earlier successful download.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Unity;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;

namespace Dravavik.Configuration.ViewModels.Resources.Procedures;
internal class DocVm : ChangeNotifier
{
    private readonly IProcedureService _procedureService;
    private readonly DialogVm _confirmationDialogVm;
    private string _fileName;
    private string _size;
    private string _filePath;
    private ICommand _removeCommand;
    private byte[] _data; 
    private ICommand _downloadFileCommand;
    private ICommand _filePreviewCommand;
    private ICommand _fileSaveCommand;

    public DocVm(IProcedureService procedureService)
    {
        _procedureService = procedureService;
        // The dialog's OK and Cancel buttons run FileSaveCommand and FilePreviewCommand, and each
        // of these hides the dialog before doing anything else.
        _confirmationDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 200,
            Content = new AlertVm()
            {
                Content = _localeService.GetLocaleString("_download_or_preview"),
                OkContent = "Download",
                CancelContent = "Preview"
            },
            ShowHeader = true,
            Header = "Download File",
            OkCommand = FileSaveCommand,
            CancelCommand = FilePreviewCommand
        };
    }

    public void Load(Document document)
    {
        FileName = document.DocumentName;
        Size = document.DocumentSize;
        Id = new Guid(document.Id);

        RegisterProp();
    }

    public Document GetDoc()
    {
        return new Document
        {
            DocumentName = FileName,
            DocumentSize = Size,
            Id = Id.ToString(),
        };
    }

    public string FileName
    {
        get => _fileName;
        set => SetProperty(ref _fileName, value);
    }

    public string Size
    {
        get => _size;
        set => SetProperty(ref _size, value);
    }

    public string FilePath
    {
        get => _filePath;
        set => SetProperty(ref _filePath, value);
    }

    public Guid Id { get; set; }

    public ICommand RemoveCommand { get; set; }

    public ICommand DownloadFileCommand
    {
        get => _downloadFileCommand ??= new DelegateCommand<DocVm>(ExecuteDownloadFileCommand);
    }

    private async void ExecuteDownloadFileCommand(DocVm docVm)
    {
        try
        {
            // The id comes from the command parameter, but the bytes are stored on this instance
            // and this instance's dialog is shown. Null or empty data is still stored, but no
            // dialog appears. An exception leaves _data as it was and shows nothing.
            var data = await _procedureService.DownloadProcedureFile(docVm.Id).ConfigureAwait(true);
            _data = data;
            if (data != null && data.Length > 0)
                ShowDialog(_confirmationDialogVm);
        }
        catch (Exception)
        {
        }
    }

    public ICommand FilePreviewCommand
    {
        get => _filePreviewCommand ?? (_filePreviewCommand = new DelegateCommand(ExecuteFilePreviewCommand));
    }

    private void ExecuteFilePreviewCommand()
    {
        HideDialog(_confirmationDialogVm);
        // Preview files go in a Temp folder next to the running assembly. Existing files there are
        // deleted first, and any that cannot be deleted, such as one still open, are left in
        // place.
        var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Temp";
        if (Directory.Exists(dir))
        {
            DirectoryInfo di = new DirectoryInfo(dir);

            foreach (FileInfo file in di.GetFiles())
            {
                try
                {
                    file.Delete();
                }
                catch (Exception)
                {
                }
            }
        }
        else
            Directory.CreateDirectory(dir);

        // A random number from 1 to 9999 is put in front of the name, giving for example
        // 4821report.pdf, so a leftover file that could not be deleted is unlikely to share the
        // name.
        Random r = new Random();
        dir = $"{dir}\\{r.Next(1, 10000)}{GetLocalFileName()}";
        SaveByteArrayToFileWithBinaryWriter(_data, dir);
        // UseShellExecute lets the operating system open the file with the program associated with
        // its extension.
        new Process
        {
            StartInfo = new ProcessStartInfo(dir)
            {
                UseShellExecute = true
            }
        }.Start();
    }

    public ICommand FileSaveCommand
    {
        get => _fileSaveCommand ?? (_fileSaveCommand = new DelegateCommand(ExecuteFileSaveCommand));
    }

    private void ExecuteFileSaveCommand()
    {
        HideDialog(_confirmationDialogVm);
        // A cancelled folder dialog returns null, and then nothing is written.
        var path = GetFolderPath();
        if (!string.IsNullOrWhiteSpace(path))
            SaveByteArrayToFileWithBinaryWriter(_data, path + "\\" + GetLocalFileName());
    }

    private string GetLocalFileName()
    {
        // Removes any directory part from FileName. A null name gives an empty file name.
        return Path.GetFileName(FileName ?? string.Empty);
    }

    public string GetFolderPath()
    {
        using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
        {
            dialog.RootFolder = Environment.SpecialFolder.Desktop;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.SelectedPath))
            {
                return dialog.SelectedPath;
            }
            return null;
        }
    }

    private void RegisterProp()
    {
        // Only FilePath is tracked, against the value it has when Load runs. Load itself does not
        // set FilePath.
        var filePath = FilePath;
        RegisterProp(nameof(FilePath), () => FilePath != filePath);
    }

    public static void SaveByteArrayToFileWithBinaryWriter(byte[] data, string filePath)
    {
        try
        {
            // File.Create replaces any existing file at the path. Any exception, including one
            // from writing a null array after the file is created, ends the write without a
            // message.
            using (BinaryWriter writer = new BinaryWriter(File.Create(filePath)))
            {
                writer.Write(data);
                writer.Flush();
                writer.Close();
            }
        }
        catch (Exception)
        {
        }
    }
}
