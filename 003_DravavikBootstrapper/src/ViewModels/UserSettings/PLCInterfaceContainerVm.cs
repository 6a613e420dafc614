/*
 * Wraps one PLC interface entry for editing. Choosing a SelectedPLCInterfaceType builds a matching
 * concrete interface view model with fresh PLCInterfaceData typed from the choice, and installs it
 * as ActivePLCInterfaceVm. Changes inside the active view model are re-raised as a change of
 * ActivePLCInterfaceVm, so bindings on the container refresh. UpdateClonedObject snapshots a clone
 * of the active view model; IsDirty compares against it through that view model's own Equals, and
 * Validate delegates to it. Deletion only sets a flag, kept on the active interface data when
 * present and on the container otherwise.
 */
using Prism.Commands;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

using Dravavik.Common.Models.PLC;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
    /// <summary>
    /// PLC Interface Container Viewmodel
    /// </summary>
    public class PLCInterfaceContainerVm : LocaleVm, IEquatable<PLCInterfaceContainerVm>
    {
        private ICommand _deleteCommand;

        [Newtonsoft.Json.JsonIgnore]
        public ICommand DeleteCommand
        {
            get
            {
                // Built lazily; the command parameter is the container to flag, which need not be
                // this instance.
                return _deleteCommand ?? (_deleteCommand = new DelegateCommand<PLCInterfaceContainerVm>(Delete, CanExecuteDelete));
            }
        }

        private bool CanExecuteDelete(PLCInterfaceContainerVm arg)
        {
            return true;
        }

        private void Delete(PLCInterfaceContainerVm obj)
        {
            // A null parameter is ignored; nothing is removed from any list here, only IsDeleted
            // is set.
            if (obj != null)
            {
                obj.IsDeleted = true;
            }
        }

        /// <summary>
        /// The original/inital object provided for edit
        /// </summary>
        protected PLCInterfaceContainerVm Cloned;
        bool _isDeleted;

        /// <summary>
        /// Set to delete
        /// </summary>
        public bool IsDeleted
        {
            get
            {
                // While an active view model exists, its interface data holds the flag, so
                // _isDeleted is read only before any interface type has been chosen.
                return ActivePLCInterfaceVm?.PLCInterface.IsDeleted ?? _isDeleted;
            }
            set
            {
                // The setter mirrors the getter: it writes to the interface data when present,
                // otherwise to the local field, and raises the change in both cases.
                if (ActivePLCInterfaceVm?.PLCInterface != null)
                {
                    ActivePLCInterfaceVm.PLCInterface.IsDeleted = value;
                }
                else
                {
                    _isDeleted = value;
                }

                RaisePropertyChanged(nameof(IsDeleted));
            }
        }

        /// <summary>
        /// The List of PLC Interface types
        /// </summary>
        public List<PLCInterfaceType> ListPLCInterfaceTypes { get; set; }

        PLCInterfaceType _selectedPLCInterfaceType;
        /// <summary>
        /// The selected PLC Interface type
        /// </summary>
        public PLCInterfaceType SelectedPLCInterfaceType
        {
            get => _selectedPLCInterfaceType;
            set
            {
                SetProperty(ref _selectedPLCInterfaceType, value);

                // Runs whatever SetProperty reports, so setting the same type again still swaps in
                // a fresh view model with default values.
                InterfaceVmFactory(value);
            }
        }

        PLCInterfaceVm _activePLCInterfaceVm;
        /// <summary>
        /// The active PLC Interface VM
        /// </summary>
        public PLCInterfaceVm ActivePLCInterfaceVm
        {
            get => _activePLCInterfaceVm;
            set
            {
                // Unhooking the old view model first keeps a replaced view model from still
                // raising changes on this container.
                if(_activePLCInterfaceVm != null) 
                { 
                    _activePLCInterfaceVm.PropertyChanged -= _activePLCInterfaceVm_PropertyChanged; 
                }

                _activePLCInterfaceVm = value;

                if(_activePLCInterfaceVm != null) 
                { 
                    _activePLCInterfaceVm.PropertyChanged += _activePLCInterfaceVm_PropertyChanged;
                }

                RaisePropertyChanged(nameof(ActivePLCInterfaceVm));
            }
        }

        /// <summary>
        /// Forwards every inner change as a change of ActivePLCInterfaceVm, whichever property
        /// actually changed.
        /// </summary>
        private void _activePLCInterfaceVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(ActivePLCInterfaceVm));
        }

        private void InterfaceVmFactory(PLCInterfaceType plcInterfaceType)
        {
            if (plcInterfaceType == null)
            {
                return;
            }

            // A type string not listed here leaves the current ActivePLCInterfaceVm in place. In
            // each case ReferenceType is the choice cast to its concrete class, and it is null if
            // the choice is some other subclass.
            switch (plcInterfaceType.Type)
            {
                case "PLC_Serial":
                    ActivePLCInterfaceVm = new PLC_SerialInterfaceVm()
                    {
                        PLCInterface = new PLCInterfaceData()
                        {
                            Type = plcInterfaceType.Type
                        },

                        ReferenceType = plcInterfaceType as PLCSerial
                    };
                    break;

                case "PLC_Tcp":
                    // The TCP-based kinds get an empty TcpPort here. The serial-based and keypad
                    // kinds create their port objects lazily in their own getters.
                    ActivePLCInterfaceVm = new PLC_TCPInterfaceVm()
                    {
                        PLCInterface = new PLCInterfaceData()
                        {
                            Tcp = new TcpPort(),
                            Type = plcInterfaceType.Type
                        },

                        ReferenceType = plcInterfaceType as PLCTcp
                    };
                    break;

                case "Vn_14XX":
                    ActivePLCInterfaceVm = new PLC_Vn14XXInterfaceVm()
                    {
                        PLCInterface = new PLCInterfaceData()
                        {
                            Type = plcInterfaceType.Type
                        },

                        ReferenceType = plcInterfaceType as Vn14XX
                    };
                    break;

                case "Vn_Keypad":
                    ActivePLCInterfaceVm = new PLC_VnKeypadInterfaceVm()
                    {
                        PLCInterface = new PLCInterfaceData()
                        {
                            Type = plcInterfaceType.Type
                        },

                        ReferenceType = plcInterfaceType as VnKeypad
                    };
                    break;

                case "Vn_1500SCCS":
                    ActivePLCInterfaceVm = new PLC_Vn1500SCCSInterfaceVm()
                    {
                        PLCInterface = new PLCInterfaceData()
                        {
                            Tcp = new TcpPort(),
                            Type = plcInterfaceType.Type
                        },

                        ReferenceType = plcInterfaceType as Vn1500SCCS
                    };
                    break;
            }
        }

        private void ActivePLCInterfaceVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(ActivePLCInterfaceVm));
        }

        /// <summary>
        /// Copies the current object
        /// </summary>
        public void UpdateClonedObject()
        {
            // The snapshot is a new container holding only a clone of the active view model; the
            // type list and the selection are not copied.
            Cloned = new PLCInterfaceContainerVm()
            {
                ActivePLCInterfaceVm = ActivePLCInterfaceVm?.Clone() as PLCInterfaceVm
            };
        }

        /// <summary>
        /// IsDirty flag indicating if the current state of the object differs from the original
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsDirty => !Equals(Cloned);

        public bool Equals(PLCInterfaceContainerVm other)
        {
            // Reports equal when there is no active view model or no snapshot, so IsDirty is false
            // in both cases.
            if (ActivePLCInterfaceVm == null || other == null)
            {
                return true;
            }

            // Otherwise the concrete view model decides, and each returns false for another
            // concrete type, so switching the interface kind makes the container dirty.
            return ActivePLCInterfaceVm.Equals(other.ActivePLCInterfaceVm);
        }

        public bool Validate()
        {
            // With no active view model the entry is invalid.
            return ActivePLCInterfaceVm?.Validate() ?? false;
        }
    }
}
