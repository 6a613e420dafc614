using System.Collections.Generic;
using Dravavik.Common.Models.Configuration;

namespace Dravavik.Configuration.ViewModels.Common
{
    /// <summary>
    /// The event conditions that the specify-events dialog edits (for example the events that start
    /// a recording plan).
    /// </summary>
    public class SpecifyEventModel
    {
        public List<EventCondition> EventConditions { get; set; }
    }
}
