using System;
using System.Collections.Generic;

namespace Mivavia.Logging
{
    /// <summary>
    /// A named set of observers with one level threshold; a message that passes the threshold goes
    /// to every observer in the order they were added.
    /// </summary>
    class Channel
    {
        List<IChannelObserver> observer;
        private string name;
        private LoggingLevel level;

        public Channel(string name, LoggingLevel level)
        {
            this.name = name;
            this.level = level;
            observer = new List<IChannelObserver>();
        }

        /// <summary>
        /// Changes the log level of the channel
        /// </summary>
        /// <param name="level"></param>
        public void SetLogLevel(LoggingLevel level)
        {
            this.level = level;
        }

        /// <summary>
        /// Prints the message to the entire observer.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        public void Log(LoggingLevel level, Fio.ITree message)
        {
            // A channel without observers has no one to tell, so the message is dropped.
            if (observer.Count == 0)
            {
                return;
            }
            // Check the log level
            if (level > this.level)
            {
                // A message whose level value is higher than the channel's is dropped.
                return;
            }
            foreach (IChannelObserver obs in observer)
            {
                obs.Trigger(message, level);
            }
        }

        /// <summary>
        /// Adds another observer to the channel. Do not add duplicates!
        /// </summary>
        /// <param name="handler"></param>
        public void AddHandler(IChannelObserver handler)
        {
            // Validate that iChannel handler is not already added to the list. If it is already there this does nothing.
            foreach (IChannelObserver obs in observer)
            {
                // Identity is the observer's name, not the instance, so a second observer of the
                // same class (for example a file observer with another path) is silently ignored.
                if (obs.GetName() == handler.GetName())
                {
                    // The observer is already in the list
                    return;
                }
            }
            observer.Add(handler);
        }

    }
}
