/*
 * Holds one resource's row in a role's authorization tree: which optional rights the resource
 * offers and which of five rights the role currently grants on it. The constructor fixes the
 * offered rights from the resource model. LoadModel then fills the five granted flags from an
 * AuthorizationRole. RegisterProp captures those flags as the baseline that changes are measured
 * against, and ResetChanges drops that baseline and the dirty flag. The order is load, then
 * register, so that freshly loaded values do not count as edits.
 */
using Dravavik.Common.Models;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.UserManagement.AuthorizationRules;

/// <summary>
/// The rights a role grants on one resource of the authorization tree. A right is supported when the
/// resource lists it in its own Permissions; the default (super) role, and a copy of it, hold every right.
/// </summary>
public class AuthTreeItemVm : ChangeNotifier
{
    private bool _isSelected;
    private bool _isViewEnable;
    private bool _isLiveEnable;
    private bool _isPlaybackEnable;
    private bool _isPTZEnable;
    private bool _isAuxEnable;

    public AuthTreeItemVm(ResourceModel resourceModel)
    {
        Id = resourceModel.Id;
        // A null Permissions list counts as empty, so the resource then offers none of Live, PTZ
        // or AUX. View and playback have no supported flag here.
        var permissions = resourceModel.Permissions ?? [];
        IsLiveSupported = permissions.Contains(ResourcePermission.Live);
        IsPTZSupported = permissions.Contains(ResourcePermission.PTZ);
        IsAuxSupported = permissions.Contains(ResourcePermission.AUX);
    }

    public Guid Id { get; }
    public bool IsLiveSupported { get; }
    public bool IsPTZSupported { get; }
    public bool IsAuxSupported { get; }

    public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }
    public bool IsViewEnable { get => _isViewEnable; set => SetProperty(ref _isViewEnable, value); }
    public bool IsLiveEnable { get => _isLiveEnable; set => SetProperty(ref _isLiveEnable, value); }
    public bool IsPlaybackEnable { get => _isPlaybackEnable; set => SetProperty(ref _isPlaybackEnable, value); }
    public bool IsPTZEnable { get => _isPTZEnable; set => SetProperty(ref _isPTZEnable, value); }
    public bool IsAuxEnable { get => _isAuxEnable; set => SetProperty(ref _isAuxEnable, value); }

    public void LoadModel(AuthorizationRole permission, bool isDefaultRole, bool isCopyFromSuperRole)
    {
        // The default role and a copy of it get every flag set, even when the role has no entry
        // for this resource.
        var all = isDefaultRole || isCopyFromSuperRole;
        // The match is an exact string comparison with Guid.ToString(), which gives the lowercase
        // hyphenated form. A missing or differently written entry, or a null list, grants nothing.
        var granted = permission.ResourcePermission?.FirstOrDefault(v => v.ResourceId == Id.ToString())?.Permission ?? [];
        IsViewEnable = all || granted.Contains(ResourcePermission.ViewResource);
        IsLiveEnable = all || granted.Contains(ResourcePermission.Live);
        IsPlaybackEnable = all || granted.Contains(ResourcePermission.Playback);
        IsPTZEnable = all || granted.Contains(ResourcePermission.PTZ);
        IsAuxEnable = all || granted.Contains(ResourcePermission.AUX);
    }

    /// <summary>
    /// Each check compares the live flag with the value captured here. For example, if Live was
    /// true when this ran and is then unticked, that property reports a change.
    /// </summary>
    public void RegisterProp()
    {
        var view = IsViewEnable;
        RegisterProp(nameof(IsViewEnable), () => IsViewEnable != view);
        var live = IsLiveEnable;
        RegisterProp(nameof(IsLiveEnable), () => IsLiveEnable != live);
        var playback = IsPlaybackEnable;
        RegisterProp(nameof(IsPlaybackEnable), () => IsPlaybackEnable != playback);
        var ptz = IsPTZEnable;
        RegisterProp(nameof(IsPTZEnable), () => IsPTZEnable != ptz);
        var aux = IsAuxEnable;
        RegisterProp(nameof(IsAuxEnable), () => IsAuxEnable != aux);
    }

    /// <summary>
    /// After this no check remains, so RegisterProp must run again before later edits are tracked.
    /// </summary>
    internal void ResetChanges()
    {
        ClearRegistries();
        SetDirty(false);
    }
}
