/*
 * Holds reseller contact details for the licensing forms. LoadModel clears change tracking, fills
 * the four fields from a Reseller or blanks them, then snapshots them as the unchanged baseline.
 * GetModel maps the fields back to a Reseller. The company, email and phone setters revalidate.
 * The error is set when company or phone is blank or when the email fails IsValidEmailAddress.
 */
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.App;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.SystemSettings.Licensing
{
	public class BaseInfoVm : ChangeNotifier
	{
		private string _companyName;
		private string _contactName;
		private string _email;
		private string _phone;

		private void VaidateErrors()
		{
			// Runs after every single assignment. While LoadModel fills fields one at a time, the
			// flag reflects a partial state until Phone, the last validated field, has been set.
			var isInvalid = string.IsNullOrWhiteSpace(CompanyName) || !Email.IsValidEmailAddress() || string.IsNullOrWhiteSpace(Phone);
			SetError(isInvalid);
		}

		public void LoadModel(Reseller reseller, bool clear)
		{
			ClearRegistries();
			ResetChangeStatus();

			// A null reseller is handled like a clear request and gives four empty fields.
			if (clear || reseller == null)
			{
				CompanyName = string.Empty;
				ContactName = string.Empty;
				Email = string.Empty;
				Phone = string.Empty;
			}
			else
			{
				CompanyName = reseller.Company;
				ContactName = reseller.Contact;
				Email = reseller.Email;
				Phone = reseller.Phone;
			}
			RegisterProp();
		}

		/// <summary>
		/// Captures each current value as the baseline; each lambda returns true once the live
		/// value differs from it.
		/// </summary>
		private void RegisterProp()
		{
			var companyName = CompanyName;
			RegisterProp(nameof(CompanyName), () => CompanyName != companyName);
			var contactName = ContactName;
			RegisterProp(nameof(ContactName), () => ContactName != contactName);
			var email = Email;
			RegisterProp(nameof(Email), () => Email != email);
			var phone = Phone;
			RegisterProp(nameof(Phone), () => Phone != phone);
		}

		internal Reseller GetModel()
		{
			var model = new Reseller()
			{
				Phone = Phone,
				Company = CompanyName,
				Contact = ContactName,
				Email = Email
			};
			return model;
		}

		public string CompanyName
		{
			get => _companyName;
			set { SetProperty(ref _companyName, value, nameof(CompanyName)); VaidateErrors(); }
		}

		public string ContactName
		{
			get => _contactName;
			set => SetProperty(ref _contactName, value, nameof(ContactName));
		}

		public string Email
		{
			get => _email;
			set { SetProperty(ref _email, value, nameof(Email)); VaidateErrors(); }
		}

		public string Phone
		{
			get => _phone;
			set { SetProperty(ref _phone, value, nameof(Phone)); VaidateErrors(); }
		}

		/// <summary>
		/// Applies the same rule as the validation, computed directly from the fields instead of
		/// being read from the error flag.
		/// </summary>
		public bool CanHaveFreeVersion()
		{
			return !string.IsNullOrWhiteSpace(CompanyName)
				&& Email.IsValidEmailAddress()
				&& !string.IsNullOrWhiteSpace(Phone);
		}
	}
}
