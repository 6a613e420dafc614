/*
 * Bindable entry for one linked resource in a device's expander list; DeviceInfoVm fills it from a
 * resource model and gives it the shared navigation command.
 */
using System;
using Prism.Commands;
using Prism.Mvvm;
using Dravavik.Common.Models;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices
{
    public class LinkedResourceVm : BindableBase
    {
        public bool NoResourceFound { get => field; set => SetProperty(ref field, value); }

        public string Name { get => field; set => SetProperty(ref field, value); }

        public Guid Id { get => field; set => SetProperty(ref field, value); }

        public ResourceType ResourceType { get => field; set => SetProperty(ref field, value); }

        /// <summary>
        /// Computed from ResourceType on each read and raises no change notification of its own.
        /// </summary>
        public string ResourceTypeDesc => ResourceType.ToString();

        public string DisplayCategory { get => field; set => SetProperty(ref field, value); }

        public DelegateCommand<LinkedResourceVm>? NevigateToResourceCommand { get; set; }
    }
}
