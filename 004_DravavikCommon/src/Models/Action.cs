/*
 * Holds an action with its lists of steps and documents and a deletion flag, each kept as a plain
 * settable property.
 */
using System;
using System.Collections.Generic;

namespace Dravavik.Common.Models
{
    /// <summary>
    /// Inside this namespace the name Action refers to this class, not to System.Action.
    /// </summary>
    public class Action
    {
        public string Id { get; set; }

        public string ActionName { get; set; }

        public List<Step> Steps { get; set; }
        public List<Document> Documents { get; set; }

        public bool IsDeleted { get; set; }
    }

    public class Step
    {
        public string Id { get; set; }
    }

    public class Document
    {
        public string Id { get; set; }

        public string DocumentName { get; set; }

        public string DocumentSize { get; set; }

    }
}
