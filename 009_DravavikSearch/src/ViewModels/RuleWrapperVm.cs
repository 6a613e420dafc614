using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Prism.Commands;
using Dravavik.Search.Helpers;

namespace Dravavik.Search.ViewModels;

/// <summary>
/// Wraps a list of rules the user can choose from, with a text filter over them, and turns the
/// single chosen rule into filter conditions.
/// </summary>
public class RuleWrapperVm : LocaleVm
{
	private ICommand _removeCriteriaCommand;
	private DelegateCommand _clearEventFilterCommand;

	private ICollectionView _ruleCollectionView;

	private string _selectedText;

	private ObservableCollection<BaseRule> _ruleCollection;

	private BaseRule _selectedRule;
    private List<SelectableVm<string>> _ruleOperations;

    /// <summary>
    /// Raised when the selected text changes or when any rule in the collection reports a property
    /// change.
    /// </summary>
    public event Action ValidationChanged;

	private string _filterText = string.Empty;

	public bool IsLpr { get; set; }

	/// <summary>
	/// Initializes a new instance of the <see cref="RuleWrapperVm"/> class.
	/// </summary>
	/// <param name="rules">The rules.</param>
	public RuleWrapperVm(List<BaseRule> rules)
	{
		// Goes through the RuleCollection setter so each rule is hooked to V_PropertyChanged and
		// the filtered view is built.
		RuleCollection = new ObservableCollection<BaseRule>(rules);
	}

	/// <summary>
	/// Gets or sets the remove criteria command.
	/// </summary>
	/// <value>
	/// The remove criteria command.
	/// </value>
	public ICommand RemoveCriteriaCommand
	{
		get { return _removeCriteriaCommand; }
		set { SetProperty(ref _removeCriteriaCommand, value); }
	}

	public DelegateCommand ClearEventFilterTextCommand
		=> _clearEventFilterCommand ?? (_clearEventFilterCommand = new DelegateCommand(() => FilterText = string.Empty));

	public string FilterText
	{
		get => _filterText;
		// Only refreshes the view when the text actually changed; before RuleCollection is set the
		// view is null and nothing is refreshed.
		set => SetProperty(ref _filterText, value, () => RuleCollectionView?.Refresh());
	}

	public ICollectionView RuleCollectionView
	{
		get => _ruleCollectionView;
		set => SetProperty(ref _ruleCollectionView, value);
	}

	/// <summary>
	/// Gets or sets the selected text.
	/// </summary>
	/// <value>
	/// The selected text.
	/// </value>
	public string SelectedText
	{
		// A null selection shows the localized prompt, so this getter never returns null while the
		// locale lookup returns a value.
		get => _selectedText ?? _localeService.GetLocaleString(ResourceKeys.SelectAnParameter);
		set
		{
			SetProperty(ref _selectedText, value);
			ValidationChanged?.Invoke();
		}
	}

	/// <summary>
	/// Gets or sets the rule list.
	/// </summary>
	/// <value>
	/// The rule.
	/// </value>
	public ObservableCollection<BaseRule> RuleCollection
	{
		get => _ruleCollection;
		set
		{
			SetProperty(ref _ruleCollection, value);

			// Handlers are attached only to rules present now; rules added to the collection later
			// raise no ValidationChanged.
			_ruleCollection?.ToList()
				.ForEach(v => v.PropertyChanged += V_PropertyChanged);
			RuleCollectionView = CollectionViewSource.GetDefaultView(_ruleCollection);
			RuleCollectionView.Filter = Filter;
		}
	}

	/// <summary>
	/// Gets or sets the default rule.
	/// </summary>
	/// <value>
	/// The default rule.
	/// </value>
	public BaseRule DefaultRule { get; set; }

	/// <summary>
	/// Gets or sets the rule selected.
	/// </summary>
	/// <value>
	/// The rule selected.
	/// </value>
	public BaseRule SelectedRule
	{
		get => _selectedRule;
		set
		{
			// A null assignment is ignored, so the selection can only be cleared through Reset,
			// which writes the field directly.
			if (value == null) return;

			// The previous rule is reset before the new one is stored, so at most one rule keeps
			// its selected state.
			_selectedRule?.Reset();
			SetProperty(ref _selectedRule, value);
			if (_selectedRule != null)
			{
				_selectedRule.IsRuleSelected = true;
				SelectedText = _selectedRule.DisplayText;
			}
		}
	}

    /// <summary>
    /// Gets or sets the rule operation.
    /// </summary>
    /// <value>
    /// The rule operation.
    /// </value>
    public List<SelectableVm<string>> DefaultRuleOperations
    {
        get => _ruleOperations;
        set => SetProperty(ref _ruleOperations, value);
    }

    /// <summary>
    /// Filters the specified object.
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <returns></returns>
    private bool Filter(object obj)
	{
		// FilterText starts as empty and must not be set to null, or Trim throws here.
		if (string.IsNullOrEmpty(FilterText.Trim())) return true;
		if (obj is not BaseRule baseRule) return false;
		return baseRule.DisplayText.Contains(FilterText.Trim(), StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Clones this instance.
	/// </summary>
	/// <returns></returns>
	internal RuleWrapperVm Clone()
	{
		// MemberwiseClone shares the event handlers and commands; the setter below gives the clone
		// its own collection, view and rule hooks.
		var clone = (RuleWrapperVm)this.MemberwiseClone();
		var clonedRules = new ObservableCollection<BaseRule>();
		for (var i = 0; i < RuleCollection.Count; i++)
		{
			clonedRules.Add(RuleCollection[i].Clone());
		}
		clone.RuleCollection = clonedRules;

		if (SelectedRule != null)
		{
			// The clone's selection is matched by display text, so with duplicate texts the first
			// match wins, and with none the clone has no selection.
			clone._selectedRule = clone.RuleCollection.FirstOrDefault(
				d => d.DisplayText.Equals(SelectedRule.DisplayText));
			clone._selectedRule?.Restore(SelectedRule);
			// This notifies bindings on the original instance, not on the clone.
			RaisePropertyChanged(nameof(SelectedRule));
		}

		return clone;
	}

	/// <summary>
	/// Handles the PropertyChanged event of the V control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
	private void V_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		ValidationChanged?.Invoke();
	}

	/// <summary>
	/// Resets this instance.
	/// </summary>
	public void Reset()
	{
		if (_selectedRule != null)
		{
			_selectedRule.Reset();
		}

		// The field is cleared directly because the SelectedRule setter ignores null.
		_selectedRule = null;
		SelectedText = null;
		RaisePropertyChanged(nameof(SelectedRule));
		RaisePropertyChanged(nameof(RuleCollection));
	}

	/// <summary>
	/// Determines whether this instance is valid.
	/// </summary>
	/// <returns></returns>
	internal bool IsValid()
	{
		// No selected rule counts as invalid.
		return SelectedRule?.IsValid() ?? false;
	}

	/// <summary>
	/// Restores the specified rule wrapper vm.
	/// </summary>
	/// <param name="ruleWrapperVm">The rule wrapper vm.</param>
	internal void Restore(RuleWrapperVm ruleWrapperVm)
	{
		SelectedRule?.Restore(ruleWrapperVm.SelectedRule);
	}

	/// <summary>
	/// Gets the state.
	/// </summary>
	/// <returns></returns>
	internal List<AdvancedFilterConditions> GetState()
	{
		var result = new List<AdvancedFilterConditions>();
		var model = new AdvancedFilterConditions();
		if (SelectedRule != null)
		{
			var strResult = SelectedRule.GetState();

			// The rule state is read as condition, operator and value; fewer than three parts
			// yields one condition with its default values.
			if (strResult != null && strResult.Count() >= 3)
			{
				model.ConditionOn =  strResult[0];
				// Throws if the second part is not an Operator member name.
				model.Operator = Enum.Parse<Operator>(strResult[1]);
				// A comma-separated value becomes one condition per item with the same field and
				// operator, e.g. "a,b" gives two conditions.
				if (!strResult[2].Contains(","))
				{
					model.Value =  strResult[2];
					result.Add(model);
				}
				else
				{
					foreach ( var value in strResult[2].Split(","))
					{
						var valueModel = new AdvancedFilterConditions();
						valueModel.ConditionOn = model.ConditionOn;
						valueModel.Operator =model.Operator;
						valueModel.Value = value;
						result.Add(valueModel);
					}
				}
			}
			else
			{
				result.Add(model);
			}
		}

		return result;
	}

	public override void Dispose()
	{
		base.Dispose();
		// Unhooks the same rules that were hooked when the collection was set, so the rules keep
		// no reference to this instance.
		_ruleCollection?.ToList().ForEach(v => v.PropertyChanged -= V_PropertyChanged);
	}
}
