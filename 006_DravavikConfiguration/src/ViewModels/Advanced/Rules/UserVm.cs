/*
 * Wraps a UserModel for a selectable list. The display name is the credentials username, or the
 * first name when either is null. Only IsSelected raises change notifications.
 */
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Models.Rules;

namespace Dravavik.Configuration.ViewModels.Advanced.Rules
{
    public class UserVm : ChangeNotifier, ISupportLazyLoading
    {
        private bool _isSelected;
        public UserVm(UserModel m)
        {
            Id = m.Id;
            Name = m.Credentials?.Username ?? m.FirstName;
        }
        public string? Id { get; set; }
        public bool IsMarked { get; set; }
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
        public string? Name { get; set; }
    }
}
