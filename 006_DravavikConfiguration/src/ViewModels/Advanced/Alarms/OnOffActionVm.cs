using System.Collections.Generic;
using System.Windows.Input;
using Prism.Mvvm;
using Dravavik.Configuration.ViewModels.Advanced.Actions;

namespace Dravavik.Configuration.ViewModels.Advanced.Alarms
{
    /// <summary>
    /// The start (on) and end (off) actions of an alarm, one ActionManagerVm per configured action.
    /// </summary>
    public class OnOffActionVm : BindableBase
    {
        private List<ActionManagerVm> _actionOn;
        private List<ActionManagerVm> _actionOff;

        /// <summary>
        /// Adds a start ("On") or end action while the set is edited in the actions dialog.
        /// </summary>
        public ICommand AddActionCommand { get; set; }

        public List<ActionManagerVm> ActionOn
        {
            get => _actionOn;
            set => SetProperty(ref _actionOn, value);
        }

        public List<ActionManagerVm> ActionOff
        {
            get => _actionOff;
            set => SetProperty(ref _actionOff, value);
        }

        /// <summary>
        /// Appends an end action to ActionOff, any other to ActionOn.
        /// </summary>
        public void Add(ActionManagerVm action)
        {
            if (action.EventActionType == EventActionType.Off)
                ActionOff = [.. ActionOff, action];
            else
                ActionOn = [.. ActionOn, action];
        }

        public void Remove(ActionManagerVm action)
        {
            ActionOn = ActionOn.Where(a => a != action).ToList();
            ActionOff = ActionOff.Where(a => a != action).ToList();
        }
    }
}
