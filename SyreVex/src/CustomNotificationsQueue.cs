/*
 * Keeps custom notifications in a first-in, first-out queue and displays at most one at a time.
 * addToQueue stores an item once. processQueue passes processQueueInMainThread to
 * AppCore.dispExec, which runs displayNextItem and calls AppCore.checkStateAndClose when no item
 * was started. _current and _queue are shared and are only read or changed under _guard. The
 * displayed item must call removeItem when it is finished; that clears _current and starts the
 * next round.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using ToolboxCommon;

using ToolboxCommon.License;
using System.Linq;

namespace SyreVex
{
    internal static class CustomNotificationsQueue
    {
        internal static IPNCustomNotification Current
        {
            get
            {
                lock (_guard)
                    return _current;
            }
        }

        internal static bool IsInProgress
        {
            get {
                // Reports busy while an item is displayed or still waiting, which
                // IPNManager.IsInProgress relies on.
                lock (_guard)
                    return _current != null || _queue.Count > 0; }
        }

        internal static void processItem(IPNCustomNotification item)
        {
            addToQueue(item);
            processQueue();
        }

        internal static void addToQueue(IPNCustomNotification item)
        {
            lock (_guard)
            {
                // Contains uses the item's equality, so queuing the same notification twice keeps
                // one entry; an item that is already in _current has left the queue and can be
                // added again.
                if (!_queue.Contains(item))
                    _queue.Enqueue(item);
            }
        }

        static Queue<IPNCustomNotification> _queue = new Queue<IPNCustomNotification>();

        internal static void processQueue()
        {
            AppCore.dispExec(new Action(processQueueInMainThread));
        }

        static void processQueueInMainThread()
        {
            if (!displayNextItem())
                AppCore.checkStateAndClose();
        }

        static bool displayNextItem()
        {
            lock (_guard)
            {
                if (_current != null)
                    // Something is processing
                    return false;

                if (_queue.Count <= 0)
                    // No items
                    return false;

                _current = _queue.Dequeue();
                // displayContent runs while _guard is held. C# locks are re-entrant, so a call
                // back into removeItem from it on the same thread does not deadlock.
                _current.displayContent();
            }

            return true;
        }

        internal static void removeItem(IPNCustomNotification item)
        {
            lock (_guard)
            {
                // Exactly reference check
                if (_current == item)
                    _current = null;
            }

            // Runs even when the item was not current, so an idle queue is checked again and can
            // lead to the close check.
            processQueue();
        }

        static IPNCustomNotification _current = null;

        static object _guard = new object();

    }
}
