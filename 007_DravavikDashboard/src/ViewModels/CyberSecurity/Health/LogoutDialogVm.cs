/*
 * Holds the logged-in users listed in a logout dialog and exposes them through the bindable Items
 * property; LoadData swaps in a new list from the caller.
 */
namespace Dravavik.Dashboard.ViewModels.CyberSecurity.Health
{
    using Prism.Commands;
    using Prism.Mvvm;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using Dravavik.Common.Contracts;
    using Dravavik.Common.UI.ViewModels;
    using Dravavik.Dashboard.Contracts;
    using Dravavik.Dashboard.Helper;
    using Dravavik.Dashboard.Models;

    public class LogoutDialogVm : BindableBase
    {
        private List<LoggedInUser> _items = new List<LoggedInUser>();

        public LogoutDialogVm()
        {
            Items = new List<LoggedInUser>();
        }

        public List<LoggedInUser> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        /// <summary>
        /// Builds ten sample rows with MachineId "1" to "10" and MachineName "Item 1" to "Item 10".
        /// </summary>
        private List<UserMachineDetailsVm> GetItems() => Enumerable.Range(1, 10).Select(v => new UserMachineDetailsVm { MachineId = v.ToString(), MachineName = $"Item {v}" }).ToList();

        /// <summary>
        /// Stores the caller's list reference itself, so the dialog and the caller share one list;
        /// Prism's SetProperty raises a change only when a different list instance is passed.
        /// </summary>
        internal void LoadData(List<LoggedInUser> data)
        {
            Items = data;
        }
    }
}
