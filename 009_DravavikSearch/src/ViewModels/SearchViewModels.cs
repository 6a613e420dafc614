using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Search;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Search.ViewModels
{
    /// <summary>
    /// Entry for a saved search that can be run again; holds the resource it was run on and the
    /// query to replay.
    /// </summary>
    public class SearchHistory
    {
        /// <summary>
        /// Resource name 
        /// </summary>
        public string ResourceName { get; set; } = null!;

        /// <summary>
        /// Resource ID 
        /// </summary>
        public Guid ResourceId { get; set; }

        public string? Key { get; set; }
        /// <summary>
        /// Bound per entry; takes a string parameter when the entry is rerun.
        /// </summary>
        public DelegateCommand<string> RunHistoryCommand { get; set; } = null!;

        /// <summary>
        /// Represent the search criteria
        /// </summary>
        public ThumbnailSearchQuery Query { get; set; } = null!;
    }

    /// <summary>
    /// One choice of result layout; the layout decides how many results a search asks for.
    /// </summary>
    public class ResultLayout
    {
        /// <summary>
        /// Number of result requested based on layout
        /// </summary>
        public short RequestCount { get; set; }

        /// <summary>
        /// Caption of layout button
        /// </summary>
        public string Caption { get; set; } = null!;

        /// <summary>
        /// Receives the chosen layout itself as its parameter, so one command can serve every
        /// layout button.
        /// </summary>
        public DelegateCommand<ResultLayout> ChangeLayoutCommand { get; set; } = null!;
    }

    /// <summary>
    /// Notice shown when a search finds nothing, closed by the OK command.
    /// </summary>
    public class NoSearchResultsVm
    {
        /// <summary>
        /// Error message string
        /// </summary>
        public string? ErrorMessage { get; set; }

        public DelegateCommand OkCommand { get; set; } = null!;

        public string OkButtonCaption { get; set; } = "OK";
    }
}
