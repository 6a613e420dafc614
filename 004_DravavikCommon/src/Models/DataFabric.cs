/*
 * Publishes fabric content to subscribers over two Rx channels. The command channel passes items
 * only to current subscribers. The state channel replays its latest value, which starts as null,
 * to each new subscriber. The class also registers sessions in a player-service sync group under a
 * random GroupId and keeps a subscriber count. While sync mode is on, dropping the last state
 * subscription publishes null state, and Dispose deletes the group.
 */
using Prism.Ioc;
using System;
using System.Reactive.Subjects;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;

namespace Dravavik.Common.Models
{
    public class DataFabric
    {
        private readonly Subject<FabricContent> _subject = new Subject<FabricContent>();
        private readonly BehaviorSubject<FabricContent> _stateSubject = new BehaviorSubject<FabricContent>(null);
        private readonly IPlayerService _playerService;

        public IObservable<FabricContent> CommandChannel => _subject;
        public IObservable<FabricContent> StateChannel => _stateSubject;
        public string GroupId { get; } = Guid.NewGuid().ToString();
        public MonitorInfoResponse MonitorInfoResponse { get; set; }

        private int _count = default(int);

        private IDisposable _disposable = null;

        public bool IsVmdcParticipant => MonitorInfoResponse?.GridId != null && MonitorInfoResponse.GridId > -1;
        public bool IsSyncModeOn { get; set; }
        public bool SuppressVmdcNotifications { get; set; }
        public DataFabric()
        {
            // Resolves the player service from the Prism container when the object is built, so
            // the container must be ready before any DataFabric is created.
            _playerService = ContainerLocator.Container.Resolve<IPlayerService>();
        }

        public void Notify(FabricContent fabricContent)
        {
            _subject.OnNext(fabricContent);
        }

        /// <summary>
        /// Publishes the content only when sync mode is on and publishes null otherwise. Passing
        /// null also resets the subscriber count to zero.
        /// </summary>
        public void NotifyState(FabricContent fabricContent)
        {
            if (fabricContent == null)
                _count = default;

            _stateSubject.OnNext(IsSyncModeOn ? fabricContent : null);
        }

        /// <summary>
        /// A blank session id is skipped, and the count is left unchanged.
        /// </summary>
        public void AddToGroup(string sessionId)
        {
            if (!string.IsNullOrWhiteSpace(sessionId))
            {
                _playerService.AddToSyncGroup(GroupId, sessionId);
                AddSubscriberCount();
            }
        }

        public void AddSubscriberCount()
        {
            _count++;
        }
        public void RemoveSubcriberCount()
        {
            _count--;
        }

        public void DeleteGroup()
        {
            if (IsSyncModeOn)
            {
                _playerService.DeleteSyncGroup(GroupId);
            }
        }

        /// <summary>
        /// Decrements the count only in sync mode. After two AddToGroup calls and two removals the
        /// count reaches exactly zero, and null state is published to subscribers.
        /// </summary>
        public void RemoveStateSusbcription()
        {
            if (IsSyncModeOn)
            {
                RemoveSubcriberCount();
                if (_count == 0)
                    NotifyState(null);
            }
        }

        /// <summary>
        /// Resets the count before deleting the group, so later removals start counting from zero.
        /// </summary>
        public void Dispose()
        {
            _count = 0;
            DeleteGroup();
            _disposable?.Dispose();
            _disposable = null;
        }
    }
}
