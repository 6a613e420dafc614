/*
 * Specializes the access-control editor for licence-plate fields. GetCriteria builds a wrapper
 * offering eight LPRRule choices and preselects the one named by a saved condition. It also hooks
 * the wrapper's ValidationChanged event, so any edit runs SaveCommand and refreshes HasValidItem.
 * The add and remove commands change the list of extra wrappers and save immediately. The default
 * wrapper is reset rather than removed, so one rule card always remains.
 */
using System.Collections.Generic;
using Prism.Commands;

namespace Dravavik.Configuration.ViewModels.Advanced.Actions
{
    using Dravavik.Common.Models.Alarms;
    using Dravavik.Common.Models.Search;

    public class LPRAccessControlVm : ConfigAccessControlVm
    {
        public LPRAccessControlVm()
        {
            AddCriteriaCommand = new DelegateCommand(ExecuteAddCriteriaCommand);
            RemoveCriteriaCommand = new DelegateCommand<RuleWrapperVm>(ExecuteRemoveCriteriaCommand);
            // Built with no condition, so the default wrapper starts in its reset state with no
            // rule chosen.
            DefaultRuleWrapperVm = GetCriteria(null);
        }
        private void ExecuteAddCriteriaCommand()
        {
            // Adding the first extra criterion switches the combination to And; later additions
            // leave IsAnd as the user set it.
            if (RuleWrapperVmCollection.Count == 0)
            {
                IsAnd = true;
            }
            RuleWrapperVmCollection.Add(GetCriteria(null));
            // SaveCommand, if assigned, runs right after the list changes, and HasValidItem is
            // raised because validity may have changed.
            SaveCommand?.Execute();
            RaisePropertyChanged(nameof(HasValidItem));
        }

        /// <summary>
        /// Method for remove criteria.
        /// </summary>
        /// <param name="ruleWrapperVm">Represents value of RuleWrapperVm.</param>
        private void ExecuteRemoveCriteriaCommand(RuleWrapperVm ruleWrapperVm)
        {
            if (DefaultRuleWrapperVm == ruleWrapperVm)
            {
                //there should be display atleast one rule card
                DefaultRuleWrapperVm.Reset();
            }
            else
            {
                // Unsubscribing first stops a removed wrapper from running SaveCommand later
                // through RuleWrapperVm_ValidationChanged.
                ruleWrapperVm.ValidationChanged -= RuleWrapperVm_ValidationChanged;
                RuleWrapperVmCollection.Remove(ruleWrapperVm);
            }

            SaveCommand?.Execute();
            RaisePropertyChanged(nameof(HasValidItem));
        }


        /// <summary>
        /// Method for get criteria.
        /// </summary>
        /// <param name="advancedFilterConditions">Value of AdvanceFilterConditions.</param>
        /// <returns>The new instance of RuleWrapperVm.</returns>
        public override RuleWrapperVm GetCriteria(AdvancedFilterConditions advancedFilterConditions)
        {
            var listRules = new List<BaseRule>();
            BaseRule editItemRule = null;
            // Fresh rules are built on every call, with labels fetched from the locale service at
            // call time, so wrappers never share rule objects. CountryId and Confidence get the
            // full operator set and pass true as the last argument. The other six offer only
            // equals, not equals and contains, and pass false.
            LPRRule plateNumberRule = new LPRRule(
                _localeService.GetLocaleString("_Plate_Number_"),
                "PlateNumber",_localeService.GetLocaleString("enter_val"), GetLPRConfigOperators1(), false);

            LPRRule countryIDRule = new LPRRule(
                _localeService.GetLocaleString("_Country_Id_"),
                "CountryId",
                _localeService.GetLocaleString("enter_numeric_val"),
                GetLPRConfigOperators(), true);

            LPRRule countryNameRule = new LPRRule(
                _localeService.GetLocaleString("_Country_"),
                "Country",
                _localeService.GetLocaleString("enter_val"), GetLPRConfigOperators1(), false);

            LPRRule vehicleVendorNameRule = new LPRRule(
                _localeService.GetLocaleString("_Vehicle_Vendor_Name_"),
                "VehicleVendorName",_localeService.GetLocaleString("enter_val"), GetLPRConfigOperators1(), false);
            LPRRule vehicleClassRule = new LPRRule(
                _localeService.GetLocaleString("_Vehicle_Class_"),
                "VehicleClass",
                _localeService.GetLocaleString("enter_val"), GetLPRConfigOperators1(), false);
            LPRRule vehicleColorRule = new LPRRule(
                _localeService.GetLocaleString("_Vehicle_Color_"),
                "VehicleColor",
                _localeService.GetLocaleString("enter_val"), GetLPRConfigOperators1(), false);
            LPRRule plateTypeRule = new LPRRule(
                _localeService.GetLocaleString("_Plate_Type_"),
                "PlateType",
                _localeService.GetLocaleString("enter_val"), GetLPRConfigOperators1(), false);
            LPRRule confidenceRule = new LPRRule(_localeService.GetLocaleString("_Confidence_"),
                "Confidence",
                _localeService.GetLocaleString("enter_numeric_val"), GetLPRConfigOperators(), true);

            if (advancedFilterConditions != null)
            {
                // Contains is passed to GetValue as its localized label, and every other operator
                // as its enum name. For example, a Confidence condition with Operator.GreaterThan
                // passes "GreaterThan" to confidenceRule.GetValue and sets the condition's value.
                string rule = advancedFilterConditions.Operator == Operator.Contains ? _localeService.GetLocaleString("contains") : advancedFilterConditions.Operator.ToString();
                // An unknown ConditionOn matches no case and leaves editItemRule null, so the
                // wrapper is reset at the end.
                switch (advancedFilterConditions.ConditionOn)
                {
                    case "PlateNumber":
                        plateNumberRule.SelectedRule = plateNumberRule.GetValue(rule);
                        plateNumberRule.SelectedValue = advancedFilterConditions.Value;
                        editItemRule = plateNumberRule;
                        break;
                    case "CountryId":
                        countryIDRule.SelectedRule = countryIDRule.GetValue(rule);
                        countryIDRule.SelectedValue = advancedFilterConditions.Value;
                        editItemRule = countryIDRule;
                        break;
                    case "Country":
                        countryNameRule.SelectedRule = countryNameRule.GetValue(rule);
                        countryNameRule.SelectedValue = advancedFilterConditions.Value;
                        editItemRule = countryNameRule;
                        break;
                    case "VehicleVendorName":
                        vehicleVendorNameRule.SelectedRule = vehicleVendorNameRule.GetValue(rule);
                        vehicleVendorNameRule.SelectedValue = advancedFilterConditions.Value;
                        editItemRule = vehicleVendorNameRule;
                        break;
                    case "VehicleClass":
                        vehicleClassRule.SelectedRule = vehicleClassRule.GetValue(rule);
                        vehicleClassRule.SelectedValue = advancedFilterConditions.Value;
                        editItemRule = vehicleClassRule;
                        break;
                    case "VehicleColor":
                        vehicleColorRule.SelectedRule = vehicleColorRule.GetValue(rule);
                        vehicleColorRule.SelectedValue = advancedFilterConditions.Value;
                        editItemRule = vehicleColorRule;
                        break;
                    case "PlateType":
                        plateTypeRule.SelectedRule = plateTypeRule.GetValue(rule);
                        plateTypeRule.SelectedValue = advancedFilterConditions.Value;
                        editItemRule = plateTypeRule;
                        break;
                    case "Confidence":
                        confidenceRule.SelectedRule = confidenceRule.GetValue(rule);
                        confidenceRule.SelectedValue = advancedFilterConditions.Value;
                        editItemRule = confidenceRule;
                        break;
                }
            }

            // All eight rules are always offered in this fixed order, whichever one was
            // preselected.
            listRules.Add(plateNumberRule);
            listRules.Add(countryIDRule);
            listRules.Add(countryNameRule);
            listRules.Add(vehicleVendorNameRule);
            listRules.Add(vehicleClassRule);
            listRules.Add(vehicleColorRule);
            listRules.Add(plateTypeRule);
            listRules.Add(confidenceRule);

            var ruleWrapperVm = new RuleWrapperVm(listRules);
            ruleWrapperVm.IsLpr = true;
            if (editItemRule != null)
            {
                ruleWrapperVm.SelectedRule = editItemRule;
            }
            else
            {
                ruleWrapperVm.Reset();
            }
            // The default operation list comes from the CountryId rule, which has the full
            // seven-operator set.
            ruleWrapperVm.DefaultRuleOperations = countryIDRule.RuleOperations;
            ruleWrapperVm.ValidationChanged += RuleWrapperVm_ValidationChanged;
            return ruleWrapperVm;
        }

        /// <summary>
        /// Operators for numeric fields: the keys are localized labels and the values are Operator
        /// names. Two identical translations would make the initializer throw on a duplicate key.
        /// </summary>
        private Dictionary<string, string> GetLPRConfigOperators()

        {
            Dictionary<string, string> LprSectionOperators = new Dictionary<string, string>
            {
                { _localeService.GetLocaleString("equals"), nameof(Operator.Equal)},
                { _localeService.GetLocaleString("notEquals"), nameof(Operator.NotEqual)},
                { _localeService.GetLocaleString("greaterThan"), nameof(Operator.GreaterThan)},
                { _localeService.GetLocaleString("greaterThanEqualTo"), nameof(Operator.GreaterThanOrEqual)},
                { _localeService.GetLocaleString("smallerThan"), nameof(Operator.LessThan)},
                { _localeService.GetLocaleString("smallerThanEqualTo"), nameof(Operator.LessThanOrEqual)},
                { _localeService.GetLocaleString("contains"), nameof(Operator.Contains)}
            };
            return LprSectionOperators;
        }

        /// <summary>
        /// Subset for text fields: only equals, not equals and contains.
        /// </summary>
        private Dictionary<string, string> GetLPRConfigOperators1()

        {
            Dictionary<string, string> LprSectionOperators = new Dictionary<string, string>
            {
                { _localeService.GetLocaleString("equals"), nameof(Operator.Equal)},
                { _localeService.GetLocaleString("notEquals"), nameof(Operator.NotEqual)},
                { _localeService.GetLocaleString("contains"), nameof(Operator.Contains)}
            };
            return LprSectionOperators;
        }

        private void RuleWrapperVm_ValidationChanged()
        {
            // Every validation change on any wrapper created by GetCriteria runs SaveCommand and
            // refreshes the search-button state.
            SaveCommand?.Execute();
            RaisePropertyChanged(nameof(HasValidItem));
        }
    }
}
