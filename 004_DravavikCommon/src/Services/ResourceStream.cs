/*
 * Holds the latest list of resource models of one type and replays it to subscribers; OnNext
 * filters each pushed list by the constructor's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;

namespace Dravavik.Common.Services
{
    public class ResourceStream 
    {
        private ResourceType _resourceType;

        private readonly ReplaySubject<List<ResourceModel>> _resourceStream;

        /// <summary>
        /// Filters based on resource type and sets the stream for that resource type
        /// </summary>
        /// <param name="resourceType"></param>
        public ResourceStream(ResourceType resourceType)
        {
            _resourceType = resourceType;
            // Buffer of one: a late subscriber at once gets the last filtered list.
            _resourceStream = new ReplaySubject<List<ResourceModel>>(1);
        }

        /// <summary>
        /// Non-empty lists reach each subscriber as a fresh copy; empty ones pass through
        /// unchanged.
        /// </summary>
        public IObservable<List<ResourceModel>> Stream => _resourceStream.Select(v=> v.Any()? v.ToList() : v);

        public void OnNext(List<ResourceModel> models)
        {
            _resourceStream.OnNext(models.Where(v => v.ResourceType == _resourceType).ToList());
        }
    }
}
