/*
 * Turns one license module record into display strings for a license list. LoadModel copies the
 * id, the used flag and the value, then maps the raw module name through a fixed table of display
 * labels; names not in the table are shown unchanged. The Used and Value setters convert on
 * assignment, so their getters return the display form instead of the raw string. These are plain
 * properties with no change notification, so later assignments are not pushed to a bound view.
 */
using Dravavik.Common.Models.App;

namespace Dravavik.Configuration.ViewModels.SystemSettings.Licensing
{
	internal class LicensingModuleVm
	{
		private string _used;
		private string _val;

		/// <summary>
		/// module must be non-null, because its members are read without checks.
		/// </summary>
		public void LoadModel(LicenseModule module)
		{
			Id = module.Id;
			Used = module.Used;
			Value = module.Value;

			string moduleName = module.Name;

			// Matching is exact and case-sensitive, so a name spelled any other way falls to
			// default and keeps its raw text.
			switch (module.Name)
			{
				case "Media Devices":
					moduleName = "Any Devices";
					break;
				case "Valnebex Media Devices":
					moduleName = "Valnebex Devices";
					break;
				case "ValnebexNet Gateway":
					moduleName = "ValnebexNet Gateways";
					break;
				case "Failover NVRs":
					moduleName = "Failover NVR";
					break;
				case "Video Analytics Server":
					moduleName = "Analytics Services";
					break;
				case "Episode Search":
					moduleName = "Museum Search";
					break;
				case "Events Search":
					moduleName = "Event/Alarm Search";
					break;
				case "AuditLogs":
					moduleName = "Audit Logs";
					break;
				case "PartnerIntegration":
					moduleName = "Partner Integration";
					break;
				case "DravavikDecoder":
					moduleName = "Remote Monitor";
					break;
				case "GeoMaps":
					moduleName = "Geo-Map";
					break;
				case "CreatingSnapshot":
					moduleName = "Create a snapshot";
					break;
				case "MobileAppToSendStreamingVideo":
					moduleName = "Add Mobile Device";
					break;
				case "AlarmManagement":
					moduleName = "Alarm Management";
					break;
				case "IntegrationPartnerLPR_NeuralLabs":
					moduleName = "LPR";
					break;
				case "NotSync":
					moduleName = "Not Sync";
					break;
				case "VAXAccessControl":
					moduleName = "VAX - Access Control";
					break;
				case "AccessList":
					moduleName = "Access List";
					break;
				case "ThermalRadar":
					moduleName = "Thermal Radar";
					break;
				case "AutoArchive":
					moduleName = "Auto Archive";
					break;
				case "AlarmMonitorVmdc":
					moduleName = "Alarm Monitor";
					break;
				case "VmdcControl":
					moduleName = "VMDC Control";
					break;
				case "AutoArchiveOnCloud":
					moduleName = "Auto Archive On Cloud";
					break;
				case "IntegrationPartnerValnebexLPR":
					moduleName = "Valnebex LPR";
					break;
				case "IntegrationPartnerFR":
					moduleName = "Facial Recognition";
					break;
				default:
					break;
			}

			Name = moduleName;
		}

		public string Id
		{
			get; set;
		}

		public string Name
		{
			get; set;
		}

		public string Used
		{
			get => _used;
			set
			{
				// Only the exact strings "True" and "False" are translated; "true", null or any
				// other value is stored as given.
				switch (value)
				{
					case "True":
						_used = "Yes";
						break;
					case "False":
						_used = "No";
						break;
					default:
						_used = value;
						break;
				}
			}
		}

		public string Value
		{
			get => _val;
			set
			{
				// An int can never exceed int.MaxValue, so this branch runs only for text that
				// parses to exactly 2147483647, such as "2147483647" or "+2147483647".
				// "2147483648" overflows, TryParse returns false, and the text is kept unchanged.
				if (int.TryParse(value, out var result) && result >= int.MaxValue)
				{
					_val = "Unlimited";
				}
				else
				{
					_val = value;
				}
			}
		}
	}
}
