using System.Collections.Generic;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.Contracts;
using Dravavik.Search.Helpers;

namespace Dravavik.Search.ViewModels
{
    /// <summary>
    /// View model class for Forensic Search Window.
    /// </summary>
    public class ForensicSearchVm
    {
        #region Field
        /// <summary>
        /// Created on first access of SearchCommand, so every binding shares one command instance
        /// and one CanExecute source.
        /// </summary>
        private DelegateCommand _searchCommand;
        #endregion Field

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ForensicSearchVm" /> class.
        /// </summary>
        public ForensicSearchVm(IResourceService resourceService, ISearchProvider searchProvider, IDialogService dialogService, IUserSettingsService userSettingsService)
        {
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the VM for ResultGrid
        /// </summary>
        public SearchControlVm SearchControlVm { get; set; }

        /// <summary>
        /// Gets the list of result layouts that can be applied in resultpane. There may be multiple types of layouts.
        /// </summary>
        public List<ResultLayout> ResultLayouts { get; private set; }

        /// <summary>
        /// Gets the view command.
        /// </summary>
        /// <value>
        /// The view command.
        /// </value>
        public DelegateCommand SearchCommand => _searchCommand ?? (_searchCommand = new DelegateCommand(ExecuteSearchCommand, CanExecuteSearchCommand));

        #endregion Properties

        #region Command Methods

        /// <summary>
        /// Determines whether the search command can execute.
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteSearchCommand()
        {
            // Bound controls stay disabled while this returns false, and nothing here raises
            // CanExecuteChanged to re-query it.
            return false;
        }

        private void ExecuteSearchCommand()
        {
            
        }

        #endregion Command Methods
    }
}
