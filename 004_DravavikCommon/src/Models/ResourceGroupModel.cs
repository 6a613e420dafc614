/*
 * A node in a tree of resource groups. Children holds the nested groups, ParentId and
 * ResourceGroupItemID are optional, and Order holds an ordering value.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Dravavik.Common.Models
{
    public class ResourceGroupModel
    {
        public List<ResourceGroupModel> Children { get; set; }
        public string HasGroupUpdate { get; set; }
        public string Name { get; set; }
        public Guid Id { get; set; }
        public int Order { get; set; }
        public ResourceType Type { get; set; }
        public Guid? ResourceGroupItemID { get; set; }
        public Guid? ParentId { get; set; }
    }
}
