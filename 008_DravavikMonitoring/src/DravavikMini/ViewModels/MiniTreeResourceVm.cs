/*
 * Builds a filterable tree of .mp4 and .mp3 files. At construction it scans the parent of the
 * assembly's folder: loose files become ResourceTreeItems, and each subfolder with matching files
 * becomes one artificial ResourceTreeGroupItem. Dropped paths are split into folders and files and
 * follow the same two routes. Every change to _collection ends in PrepareTreeview, which rebuilds
 * _resourceTreeRoot and publishes it through SelectedResourceTreeRoot. Setting FilterText re-marks
 * items on a worker thread, then refreshes the root on the UI thread.
 */
using System.IO;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows.Input;
using Dravavik.Common;
using Dravavik.Common.Contracts;

using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Extensions;
using Dravavik.Common.UI.Helpers;



using ILoggerFactory = Dravavik.Common.Contracts.ILoggerFactory;

namespace Dravavik.Monitoring.DravavikMini.ViewModels;

public class MiniTreeResourceVm : BindableBase
{
    #region Fields

    /// <summary>
    /// Flat backing list for the tree. Loose files are inserted at the front and folder groups are
    /// appended at the end.
    /// </summary>
    private readonly List<ICollectionObject> _collection = new List<ICollectionObject>();
    private readonly ISystemLogger _logger;
    private readonly ResourceTreeRoot _resourceTreeRoot = new ResourceTreeRoot();
    private readonly IResourceVmFactory _resourceVmFactory;
    private readonly MiniResourceHelper _miniResourceHelper;
    private ICommand _clearFilterTextCommand;
    private ICommand _dropResourceCommand;
    private string _filterText = string.Empty;
    private bool _isExpanded;
    private bool _isTreeviewExpanded;
    private ICommand _removeResourceCommand;
    private ResourceTreeRoot _selectedResourceTreeRoot;
    private ICommand _toggleSliderCommand;

    #endregion Fields

    #region Constructors

    public MiniTreeResourceVm(IResourceVmFactory resourceVmFactory, ILoggerFactory loggerFactory, IResourceService resourceService)
    {
        _logger = loggerFactory.GetSystemLogger(Modules.ShellModule);
        _resourceVmFactory = resourceVmFactory;
        _miniResourceHelper = new MiniResourceHelper(resourceService);
        // Starts expanded; ToggleSliderCommand flips this flag.
        IsExpanded = true;
        LoadDefaultData();
    }

    #endregion Constructors

    #region Properties

    public ICommand ClearFilterTextCommand => _clearFilterTextCommand ??= new DelegateCommand(ExecuteClearFilterText);

    public ICommand DropResourceCommand => _dropResourceCommand ??= new DelegateCommand<string[]>(ExecuteDropResourceCommand);

    public string FilterText
    {
        get => _filterText;
        // The callback runs only when the value actually changes. Marking runs on the thread pool,
        // and any exception from it or from the dispatch is swallowed.
        set => SetProperty(ref _filterText, value, async () =>
        {
            try
            {
                await Task.Run(() =>
                {
                    Mark(_collection);
                });
                // Refresh touches bound views, so it is posted to the dispatcher; it is not
                // awaited.
                System.Windows.Application.Current?.Dispatcher?.InvokeAsync(() =>
                {
                    _resourceTreeRoot.Refresh();
                    IsTreeviewExpanded = true;
                });
            }
            catch (Exception)
            {
            }
        });
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetProperty(ref _isExpanded, value);
    }

    public bool IsTreeviewExpanded
    {
        get => _isTreeviewExpanded;
        set => SetProperty(ref _isTreeviewExpanded, value);
    }

    public ICommand RemoveResourceCommand => _removeResourceCommand ??= new DelegateCommand<ResourceTreeGroupItem>(ExecuteRemoveResourceCommand);

    public ResourceTreeRoot SelectedResourceTreeRoot
    {
        get => _selectedResourceTreeRoot;
        set => SetProperty(ref _selectedResourceTreeRoot, value);
    }

    public ICommand ToggleSliderCommand => _toggleSliderCommand ??= new DelegateCommand(() => { IsExpanded = !IsExpanded; });

    #endregion Properties

    #region Methods

    /// <summary>
    /// Extensions are compared lower-cased, so "Clip.MP4" gives ".mp4" and is kept, while
    /// "notes.txt" is skipped. New items start marked, so they show before any filter is applied.
    /// </summary>
    private void ExecuteBrowseFileCommand(string[] filesName)
    {
        var temp = new List<ICollectionObject>();
        foreach (var file in filesName)
        {
            var extension = Path.GetExtension(file).ToLower();
            if (extension is ".mp4" or ".mp3")
            {
                temp.Add(new ResourceTreeItem(_miniResourceHelper.CreateResourceModel(file), _logger, _resourceVmFactory) { IsMarked = true });
            }
        }
        // Inserting at index 0 keeps loose files ahead of folder groups, whichever order the two
        // calls run in.
        _collection.InsertRange(0, temp.ToList());

        PrepareTreeview();
    }

    /// <summary>
    /// Only the folder's top-level files are scanned, not subfolders. A folder with no matching
    /// media adds no group.
    /// </summary>
    private void ExecuteBrowseFolderCommand(string[] directoryPathList)
    {
        foreach (var directoryPath in directoryPathList)
        {
            var parent = new DirectoryInfo(directoryPath);
            var childern = parent.GetFiles();
            var temp = new List<ICollectionObject>();
            foreach (var child in childern)
            {
                var extension = Path.GetExtension(child.Name).ToLower();
                if (extension is ".mp4" or ".mp3")
                {
                    temp.Add(new ResourceTreeItem(_miniResourceHelper.CreateResourceModel(child.FullName), _logger, _resourceVmFactory) { IsMarked = true });
                }
            }

            if (temp.Any())
            {
                // The group is labelled with the folder name and carries the remove command, so
                // the tree can offer removal per group.
                var groupItem = new ResourceTreeGroupItem
                {
                    IsArtificialGroup = true,
                    Items = temp,
                    Type = parent.Name,
                    IsMarked = true,
                    RemoveResourceCommand = RemoveResourceCommand
                };
                groupItem.MapChildren();
                _collection.Add(groupItem);
            }
        }


        PrepareTreeview();
    }

    private void ExecuteClearFilterText()
    {
        FilterText = string.Empty;
    }

    /// <summary>
    /// Paths are classified by their file attributes; folders are handled first, then files.
    /// </summary>
    private void ExecuteDropResourceCommand(string[] obj)
    {
        var directories = new List<string>();
        var files = new List<string>();
        foreach (var item in obj)
        {
            if ((File.GetAttributes(item) & FileAttributes.Directory) == FileAttributes.Directory)
            {
                directories.Add(item);
            }
            else
            {
                files.Add(item);
            }
        }

        if (directories.Any())
        {
            ExecuteBrowseFolderCommand(directories.ToArray());
        }

        if (files.Any())
        {
            ExecuteBrowseFileCommand(files.ToArray());
        }
    }

    private void ExecuteRemoveResourceCommand(ResourceTreeGroupItem groupItem)
    {
        // Children are cleared before the group is dropped, then the tree is rebuilt without it.
        groupItem.Items.Clear();
        _collection.Remove(groupItem);
        PrepareTreeview();
    }

    private void LoadDefaultData()
    {
        // Scans the parent of the directory holding the executing assembly.
        var directory = Directory.GetParent(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) ?? string.Empty);
        if (directory is { })
        {
            var childern = directory.GetFiles();
            var childernDirectory = directory.GetDirectories();
            if (childern.Any())
            {
                // All files are passed, and ExecuteBrowseFileCommand filters them down to media.
                ExecuteBrowseFileCommand(childern.Select(item => item.FullName).ToArray());
            }
            if (childernDirectory.Any())
            {
                ExecuteBrowseFolderCommand(childernDirectory.Select(item => item.FullName).ToArray());
            }
        }
    }

    /// <summary>
    /// Recursive marking. Leaves decide for themselves via Mark(_filterText). A group is reset, its
    /// children are marked, then it is marked only if some child is both marked and visible. For
    /// example, a group with one matching visible leaf and one non-matching leaf ends marked.
    /// ForAll blocks until every element is processed.
    /// </summary>
    private void Mark(IEnumerable<ICollectionObject> collection)
    {
        if (collection is { })
        {
            collection.AsParallel().ForAll(v =>
            {
                if (v.Items is null)
                {
                    v.Mark(_filterText);
                }
                else
                {
                    v.IsMarked = false;
                    Mark(v.Items);
                    v.IsMarked = v.Items.Any(c => c.IsMarked && c.IsVisible);
                }
            });
        }
    }

    /// <summary>
    /// async void with errors swallowed. SelectedResourceTreeRoot is always set to the same root
    /// instance, and Refresh then updates its views.
    /// </summary>
    private async void PrepareTreeview()
    {
        try
        {
            await _resourceTreeRoot.MaterializeViews(_collection);
            SelectedResourceTreeRoot = _resourceTreeRoot;
            _resourceTreeRoot.Refresh();
        }
        catch (Exception)
        {
        }
    }

    #endregion Methods
}
