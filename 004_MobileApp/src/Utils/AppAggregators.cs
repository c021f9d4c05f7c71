using System;
using AlleRo;

namespace MobileApp.Utils
{
    /// <summary>
    /// App-wide add, edit and delete events per object type (e.g. a saved database profile), one
    /// event aggregator per kind. Handlers are held weakly and called with the exact runtime type
    /// of the published object.
    /// </summary>
    public class AppAggregators
    {
        private readonly JalrotorEventAggregator _addAggregator = new JalrotorEventAggregator();
        private readonly JalrotorEventAggregator _editAggregator = new JalrotorEventAggregator();
        private readonly JalrotorEventAggregator _deleteAggregator = new JalrotorEventAggregator();

        public void PublishAddEvent<T>(T item) => _addAggregator.Publish(item);
        public void PublishEditEvent<T>(T item) => _editAggregator.Publish(item);
        public void PublishDeleteEvent<T>(T item) => _deleteAggregator.Publish(item);

        public void SubscribeAddEvent<T>(Action<T> action) => _addAggregator.Subscribe(action);
        public void SubscribeEditEvent<T>(Action<T> action) => _editAggregator.Subscribe(action);
        public void SubscribeDeleteEvent<T>(Action<T> action) => _deleteAggregator.Subscribe(action);

        public void UnsubscribeAddEvent<T>(Action<T> action) => _addAggregator.UnSubscribe(action);
        public void UnsubscribeEditEvent<T>(Action<T> action) => _editAggregator.UnSubscribe(action);
        public void UnsubscribeDeleteEvent<T>(Action<T> action) => _deleteAggregator.UnSubscribe(action);
    }
}
