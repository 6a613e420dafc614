/*
 * Turns a flat list of event view models into a tree of groups, linked by the parent ID in each
 * event's order mapping. Group first indexes events by ID and collects every ID that some event
 * names as a parent. It then places each event under its parent's group, or at the top level when
 * it has no parent. Events that are parents get a TK group, created on first need, so the result
 * does not depend on dictionary order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Common.UI.Helpers
{
    public class EventItemVisitor<T, TK> where T : EventVm, IEventItem where TK : CommonEventGroupVm<EventVm>, new()
    {
        /// <summary>
        /// Pairs an event with the group made for it, if it is a parent.
        /// </summary>
        class ObjectMap(T configEventVm)
        {
            public T ConfigEventVm { get; } = configEventVm;
            public TK ConfigEventGroupVm { get; set; }
        }

        public List<IEventItem> Group(List<T> events)
        {
            var eventMap = new Dictionary<int, ObjectMap>();
            var parentMap = new HashSet<int>();
            events.ForEach(item =>
            {
                // Add throws ArgumentException when two events share an ID.
                eventMap.Add(item.Item.ID, new ObjectMap(item));
                if (item.Item.OperationalEventTypeOrderMapping.ParentTypeOperationalEventId.HasValue)
                {
                    parentMap.Add(item.Item.OperationalEventTypeOrderMapping.ParentTypeOperationalEventId.Value);
                }
            });
            var eventList = new List<IEventItem>();
            foreach (var e in eventMap)
            {
                var configRelationParentEventId =
                    e.Value.ConfigEventVm.Item.OperationalEventTypeOrderMapping.ParentTypeOperationalEventId;
                if (configRelationParentEventId.HasValue)
                {
                    // An event whose parent ID is not in the input is placed nowhere, neither at
                    // the top level nor in a group.
                    if (eventMap.TryGetValue(configRelationParentEventId.Value, out var parentMapObjValue))
                    {
                        if (parentMapObjValue.ConfigEventGroupVm == null)
                        {
                            // Activator passes the event's Item, so TK needs a public constructor
                            // taking it. The parent's group may be made here, before the parent
                            // itself is visited.
                            parentMapObjValue.ConfigEventGroupVm = (TK)Activator.CreateInstance(typeof(TK), parentMapObjValue.ConfigEventVm.Item);
                        }
                        //配置下钻关系
                        if (parentMap.Contains(e.Key))
                        {
                            // Reuses a group made earlier, when a child of this event was visited
                            // first.
                            if (e.Value.ConfigEventGroupVm == null)
                            {
                                e.Value.ConfigEventGroupVm = (TK)Activator.CreateInstance(typeof(TK), e.Value.ConfigEventVm.Item);
                            }
                            // For A(1), B(2, parent 1) and C(3, parent 2), B's group goes into A's
                            // group and C's view model into B's group. Only A's group reaches the
                            // top level.
                            parentMapObjValue.ConfigEventGroupVm?.EventList.Add(e.Value.ConfigEventGroupVm);
                        }
                        else
                        {
                            parentMapObjValue.ConfigEventGroupVm?.EventList.Add(e.Value.ConfigEventVm);
                        }
                    }
                }
                else
                {
                    if (parentMap.Contains(e.Key))
                    {
                        if (e.Value.ConfigEventGroupVm == null)
                        {
                            e.Value.ConfigEventGroupVm = (TK)Activator.CreateInstance(typeof(TK), e.Value.ConfigEventVm.Item);
                        }
                        eventList.Add(e.Value.ConfigEventGroupVm);
                    }
                    else
                    {
                        var eventTypeCode = e.Value.ConfigEventVm.Item.OperationalEventTypeOrderMapping.EventCode;
                        // Top-level leaves with a null or non-positive EventCode are dropped.
                        if ((eventTypeCode ?? 0) > 0)
                        {
                            eventList.Add(e.Value.ConfigEventVm);
                        }
                    }
                }
            }

            //防止组里面的子告警组不存在
            foreach (var item in parentMap)
            {
                // Finalizes only parents present in the input that got a group.
                if (eventMap.TryGetValue(item, out var v) && v.ConfigEventGroupVm is {} c)
                {
                    c.FinalizeEventList();
                }
            }

            // OrderBy is stable, so top-level items with equal Order keep their insertion order.
            return eventList.OrderBy(m => m.Item.OperationalEventTypeOrderMapping.Order).ToList();
        }
    }
}
