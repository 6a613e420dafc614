/*
 * Builds the LPR criteria rows for an access control filter. Each row is a RuleWrapperVm offering
 * the same eight plate and vehicle fields. GetCriteria creates a row, optionally preloaded from
 * saved AdvancedFilterConditions, and subscribes to its validation changes. The constructor
 * creates one permanent default row, and the add and remove commands grow or shrink
 * RuleWrapperVmCollection. After every change, the save command's can-execute state and
 * HasValidItem are refreshed so bindings re-check whether the filter can be saved.
 */
using System.Collections.Generic;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Search;
using Prism.Commands;

namespace Dravavik.Search.ViewModels
{
    /// <seealso cref="Dravavik.Search.ViewModels.AccessControlVm" />
    public class LPRAccessControlVm : AccessControlVm
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LPRAccessControlVm" /> class.
        /// </summary>
        /// <param name="_localeService">The locale service.</param>
        public LPRAccessControlVm(ILocaleService _localeService)
                                    : base(_localeService)
        {
            AddCriteriaCommand = new DelegateCommand(ExecuteAddCriteriaCommand);
            RemoveCriteriaCommand = new DelegateCommand<RuleWrapperVm>(ExecuteRemoveCriteriaCommand);

            // The default row gets no remove command because isDefault is true. It starts reset
            // because no saved conditions are passed.
            DefaultRuleWrapperVm = GetCriteria(null, true);
        }
        #endregion Constructors

        /// <summary>
        /// Executes the add criteria command.
        /// </summary>
        private void ExecuteAddCriteriaCommand()
        {
            // IsAnd is forced to true only when the first row goes into an empty collection; later
            // additions keep whatever combination is already set.
            if (RuleWrapperVmCollection.Count == 0)
            {
                IsAnd = true;
            }

            RuleWrapperVmCollection.Add(GetCriteria(null, false));
            // Refresh save availability and HasValidItem so bindings re-evaluate with the new row
            // included.
            SaveCommand?.RaiseCanExecuteChanged();
            RaisePropertyChanged(nameof(HasValidItem));
        }

        /// <summary>
        /// Executes the remove criteria command.
        /// </summary>
        /// <param name="ruleWrapperVm">The rule wrapper vm.</param>
        private void ExecuteRemoveCriteriaCommand(RuleWrapperVm ruleWrapperVm)
        {
            // The default row is never taken out, only cleared back to its reset state, and it
            // keeps its validation subscription.
            if (DefaultRuleWrapperVm == ruleWrapperVm)
            {
                DefaultRuleWrapperVm.Reset();
            }
            else
            {
                // Unsubscribe before removal so the discarded row no longer triggers save
                // re-evaluation through RuleWrapperVm_ValidationChanged.
                ruleWrapperVm.ValidationChanged -= RuleWrapperVm_ValidationChanged;
                RuleWrapperVmCollection.Remove(ruleWrapperVm);
            }

            SaveCommand?.RaiseCanExecuteChanged();
            RaisePropertyChanged(nameof(HasValidItem));
        }

        /// <summary>
        /// Gets the criteria.
        /// </summary>
        /// <param name="advancedFilterConditions">The advanced filter conditions.</param>
        /// <param name="isDefault">if set to <c>true</c> [is default].</param>
        /// <returns></returns>
        public override RuleWrapperVm GetCriteria(AdvancedFilterConditions advancedFilterConditions, bool isDefault)
        {
            List<BaseRule> ruleCollection = new List<BaseRule>();


            BaseRule ruleToSelect = null;

            // Every row offers eight fields. PlateNumber, Country, VehicleVendorName,
            // VehicleClass, VehicleColor and PlateType use the text prompt and the three text
            // operators. CountryId and Confidence use the numeric prompt, the seven-operator set
            // and an extra true argument.
            LPRRule plateNumber = new LPRRule(_localeService.GetLocaleString("_Plate_Number_"), "PlateNumber", _localeService.GetLocaleString("enter_val"), GetLPRTextConfigOperators());
            LPRRule countryId = new LPRRule(_localeService.GetLocaleString("_Country_Id_"), "CountryId", _localeService.GetLocaleString("enter_numeric_val"), GetLPRConfigOperators(), true);
            LPRRule country = new LPRRule(_localeService.GetLocaleString("_Country_"), "Country", _localeService.GetLocaleString("enter_val"), GetLPRTextConfigOperators());
            LPRRule vehicleVendorName = new LPRRule(_localeService.GetLocaleString("_Vehicle_Vendor_Name_"), "VehicleVendorName", _localeService.GetLocaleString("enter_val"), GetLPRTextConfigOperators());
            LPRRule vehicleClass = new LPRRule(_localeService.GetLocaleString("_Vehicle_Class_"), "VehicleClass", _localeService.GetLocaleString("enter_val"), GetLPRTextConfigOperators());
            LPRRule vehicleColor = new LPRRule(_localeService.GetLocaleString("_Vehicle_Color_"), "VehicleColor", _localeService.GetLocaleString("enter_val"), GetLPRTextConfigOperators());
            LPRRule plateType = new LPRRule(_localeService.GetLocaleString("_Plate_Type_"), "PlateType", _localeService.GetLocaleString("enter_val"), GetLPRTextConfigOperators());
            LPRRule confidence = new LPRRule(_localeService.GetLocaleString("_Confidence_"), "Confidence", _localeService.GetLocaleString("enter_numeric_val"), GetLPRConfigOperators(), true);


            // With saved conditions, ConditionOn picks which field to preload. An unknown key
            // matches no case, so ruleToSelect stays null and the row is reset below. Example:
            // ConditionOn "Confidence", an Operator whose ToString() is "GreaterThan" and a Value
            // of 80 set confidence.SelectedRule from GetValue("GreaterThan") and SelectedValue to
            // 80, and the row selects Confidence.
            if (advancedFilterConditions != null)
            {
                switch (advancedFilterConditions.ConditionOn)
                {
                    case "PlateNumber":
                        {
                            plateNumber.SelectedRule = plateNumber.GetValue(advancedFilterConditions.Operator.ToString());
                            plateNumber.SelectedValue = advancedFilterConditions.Value;
                            ruleToSelect = plateNumber;
                            break;
                        }
                    case "CountryId":
                        {
                            countryId.SelectedRule = countryId.GetValue(advancedFilterConditions.Operator.ToString());
                            countryId.SelectedValue = advancedFilterConditions.Value;
                            ruleToSelect = countryId;
                            break;
                        }
                    case "Country":
                        {
                            country.SelectedRule = country.GetValue(advancedFilterConditions.Operator.ToString());
                            country.SelectedValue = advancedFilterConditions.Value;
                            ruleToSelect = country;
                            break;
                        }
                    case "VehicleVendorName":
                        {
                            vehicleVendorName.SelectedRule = vehicleVendorName.GetValue(advancedFilterConditions.Operator.ToString());
                            vehicleVendorName.SelectedValue = advancedFilterConditions.Value;
                            ruleToSelect = vehicleVendorName;
                            break;
                        }
                    case "VehicleClass":
                        {
                            vehicleClass.SelectedRule = vehicleClass.GetValue(advancedFilterConditions.Operator.ToString());
                            vehicleClass.SelectedValue = advancedFilterConditions.Value;
                            ruleToSelect = vehicleClass;
                            break;
                        }
                    case "VehicleColor":
                        {
                            vehicleColor.SelectedRule = vehicleColor.GetValue(advancedFilterConditions.Operator.ToString());
                            vehicleColor.SelectedValue = advancedFilterConditions.Value;
                            ruleToSelect = vehicleColor;
                            break;
                        }
                    case "PlateType":
                        {
                            plateType.SelectedRule = plateType.GetValue(advancedFilterConditions.Operator.ToString());
                            plateType.SelectedValue = advancedFilterConditions.Value;
                            ruleToSelect = plateType;
                            break;
                        }
                    case "Confidence":
                        {
                            confidence.SelectedRule = confidence.GetValue(advancedFilterConditions.Operator.ToString());
                            confidence.SelectedValue = advancedFilterConditions.Value;
                            ruleToSelect = confidence;
                            break;
                        }
                }
            }

            // The list is always built in this fixed order, whichever field was preloaded.
            ruleCollection.Add(plateNumber);
            ruleCollection.Add(countryId);
            ruleCollection.Add(country);
            ruleCollection.Add(vehicleVendorName);
            ruleCollection.Add(vehicleClass);
            ruleCollection.Add(vehicleColor);
            ruleCollection.Add(plateType);
            ruleCollection.Add(confidence);


            // Default rows get a null RemoveCriteriaCommand. Other rows share this view model's
            // command, which takes a RuleWrapperVm parameter.
            RuleWrapperVm ruleWrapperVm = new RuleWrapperVm(ruleCollection)
            {
                IsLpr = true,
                RemoveCriteriaCommand = isDefault ? null : RemoveCriteriaCommand
            };

            // A preloaded field becomes the row's selection; otherwise Reset puts the row into its
            // initial state.
            if (ruleToSelect != null)
            {
                ruleWrapperVm.SelectedRule = ruleToSelect;
            }
            else
            {
                ruleWrapperVm.Reset();
            }

            // DefaultRuleOperations is taken from the CountryId rule, which was built with the
            // seven-operator set.
            ruleWrapperVm.DefaultRuleOperations = countryId.RuleOperations;
            // Every row, including the default one, reports validation changes to this view model;
            // only removal of a non-default row undoes this.
            ruleWrapperVm.ValidationChanged += RuleWrapperVm_ValidationChanged;

            return ruleWrapperVm;
        }

        /// <summary>
        /// Gets the LPR configuration operators.
        /// </summary>
        /// <returns>The configuration operators.</returns>
        private Dictionary<string, string> GetLPRConfigOperators()
        {
            // Keys are localized display texts and values are operator names. A new dictionary is
            // built on each call, so every rule gets its own. If two locale strings resolved to
            // the same text, the collection initializer's Add would throw ArgumentException.
            return new Dictionary<string, string>
            {
               { _localeService.GetLocaleString("equals"), "Equal"},
               { _localeService.GetLocaleString("notEquals"), "NotEqual"},
               { _localeService.GetLocaleString("greaterThan"), "GreaterThan"},
               { _localeService.GetLocaleString("greaterThanEqualTo"), "GreaterThanOrEqual"},
               { _localeService.GetLocaleString("smallerThan"), "LessThan"},
               { _localeService.GetLocaleString("smallerThanEqualTo"), "LessThanOrEqual"},
               { _localeService.GetLocaleString("contains"), "Contains"},
            };
        }

        /// <summary>
        /// Text fields get only equality, inequality and contains; the four comparison operators
        /// are left out.
        /// </summary>
        private Dictionary<string, string> GetLPRTextConfigOperators()
        {
            return new Dictionary<string, string>
            {
               { _localeService.GetLocaleString("equals"), "Equal"},
               { _localeService.GetLocaleString("notEquals"), "NotEqual"},              
               { _localeService.GetLocaleString("contains"), "Contains"},
            };
        }

        /// <summary>
        /// Raised by any row whose validation changes, so save availability and HasValidItem follow
        /// the current state of every row.
        /// </summary>
        private void RuleWrapperVm_ValidationChanged()
        {
            SaveCommand?.RaiseCanExecuteChanged();
            RaisePropertyChanged(nameof(HasValidItem));
        }
    }
}
