using System.Collections.Generic;
using System.Threading;

namespace ZENRIVAN.Common.Example
{
    /// <summary>
    /// Plays the engine's main-thread SynchronizationContext: what WebClient posts from a request
    /// started on this thread, progress and then completion, is queued and run in that order by the
    /// frame loop.
    /// </summary>
    public class FrameContext : SynchronizationContext
    {
        private readonly Queue<KeyValuePair<SendOrPostCallback, object>> _posted = new Queue<KeyValuePair<SendOrPostCallback, object>>();

        public override void Post(SendOrPostCallback callback, object state)
        {
            lock (_posted)
            {
                _posted.Enqueue(new KeyValuePair<SendOrPostCallback, object>(callback, state));
            }
        }

        /// <summary>
        /// Runs what was posted, in order, as one frame would.
        /// </summary>
        public void Update()
        {
            while (true)
            {
                KeyValuePair<SendOrPostCallback, object> item;
                lock (_posted)
                {
                    if (_posted.Count == 0)
                    {
                        return;
                    }
                    item = _posted.Dequeue();
                }
                item.Key(item.Value);
            }
        }
    }
}
