using System.Collections.Generic;
using System.Linq;

namespace Simian.Pattern
{
    public delegate void EventHandlerDelegate(Event e);

    /// <summary>
    /// Central event processing unit.  Event handlers can be registered by delegate, 
    /// and are all processed in the order that they are registered.
    /// 
    /// Blindly complying to the Observer Pattern
    /// </summary>
    public class EventHub
    {
        /// <summary>
        /// Maps an event type to its handlers in registration order; a type gets a list only once a
        /// handler for it has been registered through Update.
        /// </summary>
        private Dictionary<string, List<EventHandlerDelegate>> _listeners =
            new Dictionary<string, List<EventHandlerDelegate>>();
        /// <summary>
        /// Pairs of handler and event type in the order they were queued, so one handler can be
        /// queued for several event types in a frame.
        /// </summary>
        private List<KeyValuePair<EventHandlerDelegate, string>> _pendingListenerAdd =
            new List<KeyValuePair<EventHandlerDelegate, string>>();
        /// <summary>
        /// Removals are queued the same way.
        /// </summary>
        private List<KeyValuePair<EventHandlerDelegate, string>> _pendingListenerRemove = 
            new List<KeyValuePair<EventHandlerDelegate, string>>();

        /// <summary>
        /// Immediately invoke event handlers for a given event type
        /// </summary>
        /// <param name="type"></param>
        /// <param name="e"></param>
        public void RaiseEvent(string type, Event e)
        {
            List<EventHandlerDelegate> list;
            // Types with no registered handlers are ignored silently rather than treated as
            // errors.
            if (_listeners.TryGetValue(type, out list))
            {
                //call _all_ event handlers for this event type
                foreach (EventHandlerDelegate handler in list)
                {
                    // Registrations never touch this list directly, so a handler that subscribes
                    // or unsubscribes here cannot change the list while it is being walked.
                    handler(e);
                }
            }
        }

        /// <summary>
        /// Immediately invoke event handlers for this event
        /// </summary>
        /// <param name="e"></param>
        public void RaiseEvent(Event e)
        {
            RaiseEvent(e.EventTypeUID, e);
        }

        /// <summary>
        /// Should be called at the end of each frame, applies pending handler registrations and removals
        /// </summary>
        public void Update()
        {
            //process all pending event listener additions
            List<EventHandlerDelegate> list;
            // Additions run before removals, so a handler added and removed in the same frame ends
            // up unregistered.
            foreach (KeyValuePair<EventHandlerDelegate, string> kvp in _pendingListenerAdd)
            {
                if (_listeners.TryGetValue(kvp.Value, out list))
                {
                    //append to existing list
                    list.Add(kvp.Key);
                }
                else
                {
                    //create new list
                    list = new List<EventHandlerDelegate>();
                    list.Add(kvp.Key);
                    _listeners.Add(kvp.Value, list);
                }
            }
            _pendingListenerAdd.Clear();

            //process all pending event listener removals
            foreach (KeyValuePair<EventHandlerDelegate, string> kvp in _pendingListenerRemove)
            {
                if (_listeners.TryGetValue(kvp.Value, out list))
                {
                    // Removes only the first matching entry; a delegate registered twice over
                    // separate frames stays once.
                    list.Remove(kvp.Key);
                }
            }
            _pendingListenerRemove.Clear();
        }

        /// <summary>
        /// Register a delegate `eventHandler` to operate on event `eventType`
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="eventHandler"></param>
        public void RegisterEventHandler(string eventType, EventHandlerDelegate eventHandler)
        {
            // Takes effect only at the next Update, not for events raised earlier.
            _pendingListenerAdd.Add(new KeyValuePair<EventHandlerDelegate, string>(eventHandler, eventType));
        }

        /// <summary>
        /// Unsubscribes delegate `eventHandler` from `eventType`
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="eventHandler"></param>
        public void UnregisterEventHandler(string eventType, EventHandlerDelegate eventHandler)
        {
            // Deferred like registration; the handler keeps receiving events until Update runs.
            _pendingListenerRemove.Add(new KeyValuePair<EventHandlerDelegate, string>(eventHandler, eventType));
        }
    }
}
