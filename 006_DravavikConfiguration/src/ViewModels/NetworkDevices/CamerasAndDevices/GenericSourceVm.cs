using System.Collections.ObjectModel;
using System.Windows.Input;
using Prism.Mvvm;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices;

/// <summary>
/// One video or audio source of a generic RTSP device in the manual add form: its stream paths,
/// each sent as the "rtsp://address:port/" prefix followed by the typed path.
/// </summary>
public class GenericSourceVm : BindableBase
{
    public GenericSourceVm(int sourceType)
    {
        SourceType = sourceType;
        StreamUris.Add(new GenericStreamUriVm());
    }

    public int SourceType { get; }

    public ObservableCollection<GenericStreamUriVm> StreamUris { get; } = new();

    /// <summary>
    /// The prefix shown before every stream path of this source.
    /// </summary>
    public string DefaultStream
    {
        get;
        set
        {
            SetProperty(ref field, value);
            foreach (var stream in StreamUris)
            {
                stream.DefaultStream = value;
            }
        }
    }

    public bool ShowDeleteButton
    {
        get;
        set => SetProperty(ref field, value);
    }

    public ICommand DeleteSourceCommand { get; set; }
}

/// <summary>
/// One stream path of a generic source.
/// </summary>
public class GenericStreamUriVm : BindableBase
{
    public string DefaultStream
    {
        get;
        set => SetProperty(ref field, value);
    }

    public string StreamUri
    {
        get;
        set => SetProperty(ref field, value);
    }
}
