/*
 * Extends the reseller form with end-user site and address fields and a country picker, for
 * license customer information. LoadModel rebuilds the country list behind a localized placeholder
 * entry, fills every field from a CustomerInfo or blanks them, and snapshots the values as the
 * unchanged baseline. GetModel turns the fields back into a CustomerInfo, storing the country as
 * its code. The three-argument LoadModel sits beside the base two-argument one, and this GetModel
 * hides the base GetModel, so a BaseInfoVm reference still returns a Reseller.
 */
using System.Collections.Generic;
using System.Linq;
using Dravavik.Common.Models.App;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.SystemSettings.Licensing
{
	public class EndUserInfoVm : BaseInfoVm
	{
		private string _projectSiteName;
		private List<Country> _countryList;
		private Country _selectedCountry;
		private string _state;
		private string _city;
		private string _address1;
		private string _address2;
		private string _zipCode;
		private string _fax;

		public EndUserInfoVm()
		{
			// Sets TrackErrors on; BaseInfoVm only sets the error flag and never sets TrackErrors
			// itself.
			TrackErrors = true;
		}

		public void LoadModel(List<Country> countries, CustomerInfo custInfo, bool clear)
		{
			ClearRegistries();
			ResetChangeStatus();

			// A new list is built on every load. The placeholder is always at index 0 and has a
			// null Code, so the clear path selects it and GetModel later writes an empty country
			// for it.
			CountryList = new List<Country> {
				new() {
					Name = _localeService.GetLocaleString("select_country"),
					Code = null
				}
			};
			if (countries is not null && countries.Any())
			{
				CountryList.AddRange(countries);
			}

			if (clear || custInfo == null)
			{
				CompanyName = string.Empty;
				ContactName = string.Empty;
				Email = string.Empty;
				Phone = string.Empty;
				SelectedCountry = CountryList.FirstOrDefault();
				ProjectSiteName = string.Empty;
				State = string.Empty;
				City = string.Empty;
				Address1 = string.Empty;
				Address2 = string.Empty;
				ZipCode = string.Empty;
				Fax = string.Empty;
			}
			else
			{
				CompanyName = custInfo.Company;
				ContactName = custInfo.Contact;
				Email = custInfo.Email;
				Phone = custInfo.Phone;
				// Matches the stored country against either the name or the code. A stored null
				// country matches the placeholder through its null Code. A value that matches no
				// entry leaves SelectedCountry null. Example: a stored "DE" selects the entry
				// whose Code is "DE".
				SelectedCountry = CountryList.FirstOrDefault(c => c.Name == custInfo.Country || c.Code == custInfo.Country);
				ProjectSiteName = custInfo.ProjectSite;
				State = custInfo.State;
				City = custInfo.City;
				Address1 = custInfo.StreetAddress1;
				Address2 = custInfo.StreetAddress2;
				ZipCode = custInfo.ZIP;
				Fax = custInfo.Fax;
			}

			RegisterProp();
		}

		/// <summary>
		/// Separate from the base RegisterProp, which is private to BaseInfoVm and called only by
		/// the base LoadModel; here all twelve fields get a baseline, including the four inherited
		/// ones.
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
			var selectedCountry = SelectedCountry;
			RegisterProp(nameof(SelectedCountry), () => SelectedCountry != selectedCountry);
			var projectSiteName = ProjectSiteName;
			RegisterProp(nameof(ProjectSiteName), () => ProjectSiteName != projectSiteName);
			var state = State;
			RegisterProp(nameof(State), () => State != state);
			var city = City;
			RegisterProp(nameof(City), () => City != city);
			var address1 = Address1;
			RegisterProp(nameof(Address1), () => Address1 != address1);
			var address2 = Address2;
			RegisterProp(nameof(Address2), () => Address2 != address2);
			var zipCode = ZipCode;
			RegisterProp(nameof(ZipCode), () => ZipCode != zipCode);
			var fax = Fax;
			RegisterProp(nameof(Fax), () => Fax != fax);
		}

		internal CustomerInfo GetModel()
		{
			// Country is written as the selected entry's code, so both the placeholder and a null
			// selection produce an empty string.
			var model = new CustomerInfo()
			{
				City = City,
				Company = CompanyName,
				Contact = ContactName,
				Country = SelectedCountry?.Code ?? string.Empty,
				Email = Email,
				Fax = Fax,
				Phone = Phone,
				ProjectSite = ProjectSiteName,
				State = State,
				StreetAddress1 = Address1,
				StreetAddress2 = Address2,
				ZIP = ZipCode
			};
			return model;
		}

		public string ProjectSiteName
		{
			get => _projectSiteName;
			set => SetProperty(ref _projectSiteName, value, nameof(ProjectSiteName));
		}

		public List<Country> CountryList
		{
			get => _countryList;
			set => SetProperty(ref _countryList, value, nameof(CountryList));
		}

		public Country SelectedCountry
		{
			get => _selectedCountry;
			set => SetProperty(ref _selectedCountry, value, nameof(SelectedCountry));
		}

		public string State
		{
			get => _state;
			set => SetProperty(ref _state, value, nameof(State));
		}

		public string City
		{
			get => _city;
			set => SetProperty(ref _city, value, nameof(City));
		}

		public string Address1
		{
			get => _address1;
			set => SetProperty(ref _address1, value, nameof(Address1));
		}

		public string Address2
		{
			get => _address2;
			set => SetProperty(ref _address2, value, nameof(Address2));
		}

		public string ZipCode
		{
			get => _zipCode;
			set => SetProperty(ref _zipCode, value, nameof(ZipCode));
		}

		public string Fax
		{
			get => _fax;
			set => SetProperty(ref _fax, value, nameof(Fax));
		}
	}
}
