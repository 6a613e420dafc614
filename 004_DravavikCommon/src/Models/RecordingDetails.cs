/*
 * Returns a list of recording sections together with the search token and the search state string.
 */
using System.Collections.Generic;

namespace Dravavik.Common.Models
{
    public class RecordingDetails
    {
        public List<RecordingSection> RecordingSections { get; set; }

        public string SearchState { get; set; }

        public string SearchToken { get; set; }
    }
}
