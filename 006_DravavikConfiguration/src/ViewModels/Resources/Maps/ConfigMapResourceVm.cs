/*
 * Serves both as a grid resource and as the live link to the map page hosted in a browser control.
 * Editor actions call RunScript, which pushes a script name and its arguments onto a subject the
 * control observes through ScriptChannel. Page callbacks arrive as JSON strings, are deserialized
 * into payload types and passed to the matching command if one is set. GetResourceList matches the
 * ids of the map's items against the service's resource models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Newtonsoft.Json;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.Resources.Maps;

/// <summary>
/// A map in a configuration view's grid, and the map being edited in the maps section. The editor
/// drives the map page through ScriptChannel (MapControl runs each script name with its
/// arguments); the page calls back the public methods of the "Map page calls" region, as
/// MapControl registers this view model for its scripts.
/// </summary>
public class ConfigMapResourceVm : MapResourceVm, IConfigResource
{
    /// <summary>
    /// A plain Subject: a script pushed before the control subscribes is lost, and each subscriber
    /// sees only later scripts.
    /// </summary>
    private readonly Subject<Tuple<string, object[]>> _scriptChannel = new();

    public object MetaInfo { get; set; }

    public bool ShowCustomHeader { get; set; }

    public IChangeNotifier ChangeNotifier { get; }

    /// <summary>
    /// Explicit implementation, so IConfigResource's settable ResourceModel maps onto the base
    /// class property.
    /// </summary>
    ResourceModel IConfigResource.ResourceModel
    {
        get => ResourceModel;
        set => ResourceModel = value;
    }

    public IObservable<Tuple<string, object[]>> ScriptChannel => _scriptChannel;

    /// <summary>
    /// The server's page of this map, which MapControl loads (the address is assumed: README).
    /// </summary>
    public string Url => Resolve<IAppConfigService>()?.ServerUrl + $"/#/configuration/network/maps/{ResourceModel?.Id}?client=thick_client&isHideConfigNav=True";

    public ICommand AddMapResourceCommand { get; set; }
    public ICommand RemoveMapResourceCommand { get; set; }
    public ICommand SaveCommand { get; set; }
    public ICommand MapItemFeatureCommand { get; set; }
    public ICommand MapItemdbclickCommand { get; set; }
    public ICommand SetMapDirtyCommand { get; set; }
    public ICommand ShowConfirmtionDialogCommand { get; set; }

    #region Editor requests to the map page

    /// <summary>
    /// Every editor request goes through here, and its arguments are passed on exactly as given.
    /// </summary>
    private void RunScript(string name, params object[] args) => _scriptChannel.OnNext(Tuple.Create(name, args));

    public void AddStickyNote() => RunScript("addStickyNote");

    public void AddUnlinkedHighLight(string text) => RunScript("addHighlight", text);

    /// <summary>
    /// A linked highlight sends the target map's id as a string, together with its name.
    /// </summary>
    public void AddlinkedHighLight(MapOptionVm map) => RunScript("addLinkedHighlight", map.Id.ToString(), map.Name);

    public void ChangeBackgroudImage((string file, string name) image) => RunScript("changeBackgroundImage", new Uri(image.file).AbsoluteUri, image.name);

    public void ChangeBackgroudSize(string fit) => RunScript("changeBackgroundSize", fit);

    public void ChangeHighlightColor(string color) => RunScript("changeHighlightColor", color);

    public void ChangeHighlightOpacity(string opacity) => RunScript("changeHighlightOpacity", opacity);

    /// <summary>
    /// Only the shape's key is sent; its value goes unused.
    /// </summary>
    public void ChangeHighlightShape(KeyValuePair<string, string> shape) => RunScript("changeHighlightShape", shape.Key);

    /// <summary>
    /// The size goes as an int, unlike the string arguments of the other calls.
    /// </summary>
    public void ChangeIconSize(int size) => RunScript("changeIconSize", size);

    /// <summary>
    /// The icons are serialized into one JSON string, so the page receives a single argument.
    /// </summary>
    public void ChangeResourceIcon1(ResourceIconPayload[] icons) => RunScript("changeResourceIcon", JsonConvert.SerializeObject(icons));

    public void ChangeStickyNoteColor(string color) => RunScript("changeStickyNoteColor", color);

    public void ChangeStickyNoteFontSize(string size) => RunScript("changeStickyNoteFontSize", size);

    public void ChangeStickyNoteFontStyle(string font) => RunScript("changeStickyNoteFontStyle", font);

    /// <summary>
    /// Returns the id and type from the page's confirmation request together with the user's
    /// action.
    /// </summary>
    public void HideConfirmationDialog(ConfirmationPayload payload, string action) => RunScript("confirmationResult", payload.Id, payload.Type, action);

    /// <summary>
    /// The page answers with SaveObject.
    /// </summary>
    public void RequestSaveObject() => RunScript("requestSaveObject");

    public void SaveStickyOrlinkNoteText(string id, string text, string type) => RunScript("saveNoteText", id, text, type);

    public void SetHomePosition(string position) => RunScript("setHomePosition", position);

    /// <summary>
    /// The resources placed on this map.
    /// </summary>
    public List<ResourceModel> GetResourceList()
    {
        // Item resource ids are strings, so the service's Guid ids are compared through ToString;
        // items without data add a null that never matches, and no model or no items gives an
        // empty set.
        var ids = ResourceModel?.MapItems?.Select(v => v.Data?.ResourceId).ToHashSet() ?? [];
        // Gives an empty list when the resource service can't be resolved.
        return Resolve<IResourceService>()?.ResourceStreamModels.Where(v => ids.Contains(v.Id.ToString())).ToList() ?? [];
    }

    #endregion

    #region Map page calls

    /// <summary>
    /// Each callback does nothing while its command is unset, and malformed JSON throws from
    /// DeserializeObject.
    /// </summary>
    public void SaveObject(string json) => SaveCommand?.Execute(JsonConvert.DeserializeObject<MapUpdateModel>(json));

    public void MapItemFeature(string json) => MapItemFeatureCommand?.Execute(JsonConvert.DeserializeObject<MapFeaturePayload>(json));

    public void MapItemDoubleClick(string json) => MapItemdbclickCommand?.Execute(JsonConvert.DeserializeObject<FeaturePostionPayload>(json));

    public void ShowConfirmation(string json) => ShowConfirmtionDialogCommand?.Execute(JsonConvert.DeserializeObject<ConfirmationPayload>(json));

    public void AddMapResource(string json) => AddMapResourceCommand?.Execute(JsonConvert.DeserializeObject<MapItemsVm>(json));

    public void RemoveMapResource(string json) => RemoveMapResourceCommand?.Execute(JsonConvert.DeserializeObject<MapItemsVm>(json));

    /// <summary>
    /// The one callback with no payload, so the command receives null.
    /// </summary>
    public void SetMapDirty() => SetMapDirtyCommand?.Execute(null);

    #endregion
}
