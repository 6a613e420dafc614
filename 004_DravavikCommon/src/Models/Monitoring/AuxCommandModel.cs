/*
 * Models for auxiliary commands: an AuxModel holds raw command strings for the item given by Id,
 * and its parsed form nests ParsedCommand entries, each with AuxCommandAction items whose Prism
 * DelegateCommand<string> can be bound and invoked with a string argument.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Prism.Commands;

namespace Dravavik.Common.Models.Monitoring
{
    public class AuxModel
    {
        public Guid Id { get; set; }
        public string[] Commands { get; set; }
        
        /// <summary>
        /// System.Text.Json's JsonIgnore keeps the parsed list out of serialized output, and it
        /// stays null unless code fills it.
        /// </summary>
        [JsonIgnore] public List<ParsedCommand> ParsedCommands { get; set; }
    }
    public class AuxCommand
    {
        public string Command { get; set; }
        public Guid SourceId { get; set; }
    }
    
    public class ParsedCommand
    {
        public string Command { get; set; }
        public string Action { get; set; }
        public string FullCommand { get; set; }
        public List<AuxCommandAction> AuxCommands { get; set; }
    }
    
    public class AuxCommandAction
    {
        public string Action { get; set; }
        public string FullCommand { get; set; }
        public DelegateCommand<string> ActionCommand { get; set; }
    }
}
