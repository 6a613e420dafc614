/*
 * Edits one procedure action in the configuration UI. Load copies an Action model into bindable
 * flags, a name and a list of DocVm children, then takes a snapshot of those values for change
 * tracking. GetAction builds a new Action from the current state. The four flags round-trip
 * through step ids, so a flag is true exactly when its id appears among the steps. Files are added
 * through an open-file dialog and removed through a command shared with every child, and
 * IsFileAttached is recomputed after each of these changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Unity;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;

namespace Dravavik.Configuration.ViewModels.Resources.Procedures;

internal class ActionItemVm : ChangeNotifier
{
    private ICommand _removeCommand;
    private string _name;
    private bool _userMustAck;
    private bool _userMustComment;
    private bool _nextActionAfterAck;
    private bool _isAttachmentAllowed;
    private bool _filePath;
    private bool _isDeleted;
    private ICommand _attachFileCommand;
    private readonly IProcedureService _procedureService;
    private readonly DialogVm _alertDialogVm;

    public ObservableCollection<DocVm> DocVms
    {
        get => _docVms;
        set => SetProperty(ref _docVms, value);
    }

    private ObservableCollection<DocVm> _docVms = [];

    public ActionItemVm(IProcedureService procedureService)
    {
        _procedureService = procedureService;

        // Built once for each instance and reused each time a picked file is over the size limit.
        // Its OK and Cancel buttons both just hide it.
        _alertDialogVm = new DialogVm
        {
            Margin = new Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 220,
            Content = new AlertVm()
            {
                Content = "File size must be less than 2MB",
                OkContent = "Ok",
                IsCancelVisible = false
            },
            ShowHeader = true,
            Header = "Invalid File",
            ShowCancelButton = false,
            OkCommand = new DelegateCommand(() => HideDialog(_alertDialogVm)),
            CancelCommand = new DelegateCommand(() => HideDialog(_alertDialogVm)),
        };
    }

    internal void Load(Dravavik.Common.Models.Action action)
    {
        // Tracking is cleared first and registered again only after every property is assigned, so
        // the captured baseline is the loaded state and not the previous one.
        ClearRegistry();
        Id = new Guid(action.Id);
        Name = action.ActionName;
        // Each flag is true when its step id appears anywhere in Steps, so the order and
        // duplicates of steps do not matter. GetAction writes the same ids back.
        UserMustAck = action.Steps.Any(l => l.Id == "ac5b419f-5822-458f-a200-37d5d19cfbc9");
        UserMustComment = action.Steps.Any(m => m.Id == "3a8646a0-fd78-4501-99c5-bac2b745fbef");
        NextActionAfterAck = action.Steps.Any(n => n.Id == "0bea9fa3-0204-4691-9952-31ffa9058bf1");
        IsAttachmentAllowed = action.Steps.Any(o => o.Id == "f4c58ae7-c8c0-415e-87ed-5355a9c6b095");
        IsDeleted = action.IsDeleted;

        var docs = action.Documents.Select(k =>
        {
            // Every child gets this instance's RemoveCommand, so its remove button passes the
            // child to ExecuteRemoveCommand, which takes it out of this DocVms.
            var doc = new DocVm(_procedureService) { RemoveCommand = RemoveCommand };
            doc.Load(k);
            return doc;
        }).ToList();
        // The collection is replaced rather than refilled, and RegisterProp below tracks this new
        // instance.
        DocVms = new ObservableCollection<DocVm>(docs);

        IsFileAttached = docs.Any();

        RegisterProp();
    }

    /// <summary>
    /// Sets only the name. Id, the flags and the documents keep whatever values they already have.
    /// </summary>
    public void InitData(string name)
    {
        Name = name;
    }

    public ICommand RemoveCommand
    {
        // Created on first access and reused afterwards, so every child shares the same command
        // object.
        get => _removeCommand ??= new DelegateCommand<DocVm>(ExecuteRemoveCommand);
    }
    public Guid Id { get; set; }
    public ICommand RemoveActionCommand { get; set; }

    /// <summary>
    /// Each document's "x" button passes its document, which alone is removed.
    /// </summary>
    protected void ExecuteRemoveCommand(DocVm doc)
    {
        // Removing a document that is not in the list leaves the list unchanged. IsFileAttached is
        // recomputed either way; for example, removing the only document sets it to false.
        DocVms.Remove(doc);
        IsFileAttached = DocVms.Any();
    }

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    public bool UserMustAck
    {
        get => _userMustAck;
        set => SetProperty(ref _userMustAck, value);
    }

    public bool UserMustComment
    {
        get => _userMustComment;
        set => SetProperty(ref _userMustComment, value);
    }

    public bool NextActionAfterAck
    {
        get => _nextActionAfterAck;
        set => SetProperty(ref _nextActionAfterAck, value);
    }

    public bool IsAttachmentAllowed
    {
        get => _isAttachmentAllowed;
        set => SetProperty(ref _isAttachmentAllowed, value);
    }

    public bool FilePath
    {
        get => _filePath;
        set => SetProperty(ref _filePath, value);
    }

    public bool IsDeleted
    {
        get => _isDeleted;
        set => SetProperty(ref _isDeleted, value);
    }

    public ICommand AttachFileCommand
    {
        get => _attachFileCommand ??= new DelegateCommand(ExecuteAttachFileCommand);
    }

    private bool _isFileAttached;

    public bool IsFileAttached
    {
        get => _isFileAttached;
        set => SetProperty(ref _isFileAttached, value);
    }

    private void ExecuteAttachFileCommand()
    {
        var openFileDialog = new System.Windows.Forms.OpenFileDialog
        {
            Title = "Open",
            CheckFileExists = true,
            CheckPathExists = true,
            Filter = "Files|*.jpg;*.jpeg;*.png;*.doc;*.docx;*.xls;*.xlsx;*.pdf",
            RestoreDirectory = true,
            Multiselect = false,
        };

        if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            var fileName = openFileDialog.FileName;
            var info = new FileInfo(fileName);
            // The size is converted to kilobytes and rounded to two decimals. For example,
            // 1,536,000 bytes gives 1500 KB and is accepted. 3,145,728 bytes gives 3072 KB, which
            // is over 2048, so the alert is shown and nothing is added. Exactly 2,097,152 bytes
            // (2048 KB) still passes.
            decimal len = info.Length;
            len /= 1024;
            len = Math.Round(len, 2);
            // An empty file is skipped without any message. So is a file of 5 bytes or fewer,
            // since it rounds to 0.00 KB.
            if (len > 0)
            {
                if (len > 2048)
                {
                    ShowDialog(_alertDialogVm);                    
                    return;
                }

                // New entries carry the local path and a size string of the rounded kilobyte value
                // followed by KB. They are not loaded from a Document, so their Id keeps its
                // default value.
                DocVms.Add(new DocVm(_procedureService)
                {
                    FileName = openFileDialog.SafeFileName, 
                    FilePath = openFileDialog.FileName,
                    Size = $"{len} KB",
                    RemoveCommand = RemoveCommand
                });
                IsFileAttached = true;
            }
        }
    }

    public Dravavik.Common.Models.Action GetAction()
    {
        // One step is added for each true flag, always in this fixed order. With all flags false,
        // the action gets an empty step list.
        var steps = new List<Step>();
        if (UserMustAck)
        {
            steps.Add(new Step()
            {
                Id = "ac5b419f-5822-458f-a200-37d5d19cfbc9"
            });
        }

        if (UserMustComment)
        {
            steps.Add(new Step()
            {
                Id = "3a8646a0-fd78-4501-99c5-bac2b745fbef"
            });
        }
        if (NextActionAfterAck)
        {
            steps.Add(new Step()
            {
                Id = "0bea9fa3-0204-4691-9952-31ffa9058bf1"
            });
        }
        if (IsAttachmentAllowed)
        {
            steps.Add(new Step()
            {
                Id = "f4c58ae7-c8c0-415e-87ed-5355a9c6b095"
            });
        }

        return new Dravavik.Common.Models.Action()
        {
            Id = Id.ToString(),
            ActionName = Name,
            Steps = steps,
            IsDeleted = IsDeleted,
            Documents = IsAttachmentAllowed ? DocVms?.Select(v => v.GetDoc()).ToList() : new List<Document>()
        };
    }

    /// <summary>
    /// Each local captures the value at registration time, and its lambda reports a change only
    /// while the property differs from that value. Turning a flag off and back on therefore counts
    /// as unchanged.
    /// </summary>
    private void RegisterProp()
    {
        var name = Name;
        RegisterProp(nameof(Name), () => Name != name);
        var userMustAck = UserMustAck;
        RegisterProp(nameof(UserMustAck), () => UserMustAck != userMustAck);
        var userMustComment = UserMustComment;
        RegisterProp(nameof(UserMustComment), () => UserMustComment != userMustComment);
        var actionAfterAck = NextActionAfterAck;
        RegisterProp(nameof(NextActionAfterAck), () => NextActionAfterAck != actionAfterAck);
        var isAttachmentAllowed = IsAttachmentAllowed;
        RegisterProp(nameof(IsAttachmentAllowed), () => IsAttachmentAllowed != isAttachmentAllowed);
        var isDeleted = IsDeleted;
        RegisterProp(nameof(IsDeleted), () => IsDeleted != isDeleted);

        RegisterCollection(DocVms);
    }

    /// <summary>
    /// The current collection is passed with the flag set before Load replaces it with a new one.
    /// </summary>
    private void ClearRegistry()
    {
        ClearRegistries();
        RegisterCollection(DocVms, true);
    }
}
