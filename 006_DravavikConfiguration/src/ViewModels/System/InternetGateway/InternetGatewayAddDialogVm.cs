/*
 * Backs a dialog for adding one internet gateway. LoadModel must run first: it stores the
 * addresses already in use, resets the fields and snapshots them as the unchanged baseline. Each
 * edit goes through SetProperty, and the IP address is revalidated on every change. SaveCommand is
 * enabled only when a field differs from the baseline and no error is set. Saving rejects a
 * duplicate address, sends a one-endpoint AddGatewaysModel to the gateway service and hands the
 * new id to CloseCommand. Every failure message appears in one reused error dialog.
 */
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.Controls;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;

namespace Dravavik.Configuration.ViewModels.SystemSettings.InternetGateway
{
	public class InternetGatewayAddDialogVm : ChangeNotifier
	{
		private readonly IInternetGatewayService _gatewayService;
		private readonly DialogVm _errorDialog;
		private List<string> _existingIpAddresses;
		private string _name;
		private string _ipAddress;
		/// <summary>
		/// Starts at the same 9080 that LoadModel restores, so a new instance and a reloaded one
		/// show the same default port.
		/// </summary>
		private int _port = 9080;
		private bool _secured;
		private DelegateCommand _saveCommand;

		public InternetGatewayAddDialogVm(IInternetGatewayService gatewayService)
		{
			_gatewayService = gatewayService;
			TrackErrors = true;
			// Built once and reused; ShowError swaps the alert text, and both OK and cancel only
			// hide the dialog.
			_errorDialog = new DialogVm
			{
				Margin = new Thickness(0, 200, 0, 0),
				Width = 400,
				Height = 200,
				Content = new AlertVm()
				{
					Content = "IP Address already exists in the system",
					OkContent = "Ok",
					IsAddonButtonVisible = false,
					IsCancelVisible = false
				},
				ShowHeader = true,
				Header = "Error on Internet Gateway",
				CancelCommand = new DelegateCommand(() => HideDialog(_errorDialog)),
				OkCommand = new DelegateCommand(() => HideDialog(_errorDialog))
			};
		}

		public void LoadModel(List<string> existingIpAddresses)
		{
			_existingIpAddresses = existingIpAddresses;

			// Clearing runs before the assignments and registering runs after them, so the reset
			// values become the baseline and a freshly loaded dialog does not count as changed.
			ClearRegistries();
			ResetChangeStatus();

			Name = string.Empty;
			IpAddress = string.Empty;
			Port = 9080;
			Secured = false;

			RegisterProps();
		}

		private void RegisterProps()
		{
			// Each lambda closes over a local copy taken now, so it returns true once the live
			// value differs. Example: Port loads as 9080, an edit to 443 makes the Port check
			// true, and an edit back to 9080 makes it false again.
			var name = Name;
			RegisterProp(nameof(Name), () => name != Name);
			var ipAddress = IpAddress;
			RegisterProp(nameof(IpAddress), () => ipAddress != IpAddress);
			var port = Port;
			RegisterProp(nameof(Port), () => port != Port);
			var secured = Secured;
			RegisterProp(nameof(Secured), () => secured != Secured);
		}

		public AddGatewaysModel GetModel()
		{
			var addGatewayModel = new AddGatewaysModel()
			{
				EndPoints = new List<EndPoint>(1)
				{
					new() {
						Host = IpAddress,
						Port = Port,
						Secured = Secured
					}
				},
				Name = _name
			};
			return addGatewayModel;
		}

		public string Name
		{
			get => _name;
			set
			{
				SetProperty(ref _name, value, nameof(Name));
			}
		}

		public string IpAddress
		{
			get => _ipAddress;
			set
			{
				SetProperty(ref _ipAddress, value, nameof(IpAddress));
				ValidateErrors();
			}
		}

		private void ValidateErrors()
		{
			var isInvalid = !IpAddress.IsValidIpAddress();
			SetError(isInvalid);
		}

		public int Port
		{
			get => _port;
			set => SetProperty(ref _port, value, nameof(Port));
		}

		public bool Secured
		{
			get => _secured;
			set => SetProperty(ref _secured, value, nameof(Secured));
		}

		public ICommand CloseCommand { get; set; }

		/// <summary>
		/// Created on first read and then cached; ObservesProperty makes Prism re-query
		/// CanExecuteAddInternetGateway whenever one of the four observed properties raises a
		/// change.
		/// </summary>
		public DelegateCommand SaveCommand => _saveCommand ??= new DelegateCommand(AddInternetGateway, CanExecuteAddInternetGateway)
			.ObservesProperty(() => Name)
			.ObservesProperty(() => IpAddress)
			.ObservesProperty(() => Port)
			.ObservesProperty(() => Secured);

		private bool CanExecuteAddInternetGateway()
		{
			// The constructor sets TrackErrors to true, so in practice the command needs both a
			// change and no error.
			return IsDirty && (!TrackErrors || !HasError);
		}

		private async void AddInternetGateway()
		{
			try
			{
				if (_existingIpAddresses.Contains(IpAddress))
				{
					ShowError("IP Address already exists in the system");
					return;
				}

				var model = GetModel();

				ShowProgressSpinner();
				var res = await _gatewayService.AddInternetGateway(model);
				HideProgressSpinner();
				// res is null-checked, so a null reply from the service still closes the dialog,
				// passing a null id.
				CloseCommand.Execute(res?.Id);
			}
			catch (Exception)
			{
				// The spinner is hidden here as well because the exception can arrive after the
				// spinner was shown but before the normal hide ran.
				HideProgressSpinner();
				ShowError("The Internet Gateway could not be added");
			}
		}

		/// <summary>
		/// The one error dialog shows the given text.
		/// </summary>
		private void ShowError(string text)
		{
			((AlertVm)_errorDialog.Content).Content = text;
			ShowDialog(_errorDialog);
		}

	}
}
