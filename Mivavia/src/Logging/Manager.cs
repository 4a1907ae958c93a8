using System;
using System.Collections.Generic;
using Mivavia.Fio;

namespace Mivavia.Logging
{
    /// <summary>
    /// Process-wide hub of channels keyed by name; channels are only ever added, never removed.
    /// </summary>
    public class Manager
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode runs the constructor once, even when first accessed
        /// from several threads.
        /// </summary>
        private static readonly Lazy<Manager> lazy = new Lazy<Manager>(() => new Manager());

        public static Manager Instance { get => lazy.Value;}

        /// <summary>
        /// The name of the default cannell created automatically on initialization. 
        /// This is the only channel created automatically. Other channels must be created via
        ///  this API or by using channel observers.
        /// </summary>
        public static readonly string channelDefault = "default";

        // We store the channel by it's name in this dictionary
        private Dictionary<string, Channel> channel = new Dictionary<string, Channel>();

        /// <summary>
        /// Constructor for this class. This constructor is called the first time the instance is referenced
        /// </summary>
        private Manager()
        {
            // Create the default channel.
            AddChannel(channelDefault);
        }

      

        /// <summary>
        /// Adds a new channel to the list of channel. Be aware that duplicates will be ignored.
        /// </summary>
        /// <param name="channelName"></param>
        public void AddChannel(string channelName)
        {
            // An existing channel keeps its level and observers; a new channel starts at Info.
            if(!channel.ContainsKey(channelName)) channel.Add(channelName, new Channel(channelName, LoggingLevel.Info));
        }

        /// <summary>
        /// Adds a new channel to the list of channel. Be aware that duplicates will be ignored.
        /// </summary>
        /// <param name="channelName"></param>
        public void AddChannel(string channelName, LoggingLevel loglevel)
        {
            // If the channel already exists, loglevel is not applied; SetLogLevel changes it.
            if (!channel.ContainsKey(channelName)) channel.Add(channelName, new Channel(channelName, loglevel));
        }

        /// <summary>
        /// Adds a observer object to a certain channel by it's channel name.
        /// </summary>
        /// <param name="channelName"></param>
        /// <param name="observer"></param>
        public void AddChannelObserver(string channelName, IChannelObserver observer)
        {
            // An unknown name resolves to the default channel, so the observer is attached there
            // instead.
            GetChannel(channelName).AddHandler(observer);
        }
        /// <summary>
        /// Changes the log level of a specific channel (if thoe channel exits)
        /// </summary>
        /// <param name="channelName"></param>
        /// <param name="logLevel"></param>
        public void SetLogLevel(string channelName, LoggingLevel logLevel)
        {
            // Same fallback: an unknown name changes the default channel's level.
            GetChannel(channelName).SetLogLevel(logLevel);
        }

        /// <summary>
        /// Gte a specific channel object. Falls back to the default channel if the channel does not exist.
        /// </summary>
        /// <param name="channelName"></param>
        /// <returns></returns>
        private Channel GetChannel(string channelName)
        {
            Channel tmpChannel;
            // A null name makes TryGetValue throw ArgumentNullException.
            channel.TryGetValue(channelName, out tmpChannel);
            // The recursion ends after one step because the constructor creates the default
            // channel and nothing removes it.
            if (tmpChannel == null) return GetChannel(channelDefault);
            return tmpChannel;
        }


        /// <summary>
        /// Convenience function for Debug3 logging level. Logs to the given channel
        /// </summary>
        /// <param name="message">The message you want to log on the channel.</param>
        /// <param name="stacktrace">Set to true if you want to log the current stack trace.</param>
        public void Debug3(string channel, string message, bool stacktrace = false)
        {
            // The tree is built even when the channel's level will drop the message.
            ITree messageTree = new Tree();
            // The plain observers print only the "message" element, so string input is stored
            // under that key.
            messageTree.SetElement("message", message);
            // If stacktrace is set to tru, we log a extra message containing the current  stack trace.
            if (stacktrace)
            {
                this.Debug3(channel, messageTree, true);
            }
            else
            {
                this.Debug3(channel, messageTree, false);
            }
        }

        /// <summary>
        /// Convenience function for Debug3 logging level. Logs to the given channel
        /// </summary>
        /// <param name="message">The message you want to log on the channel.</param>
        /// <param name="stacktrace">Set to true if you want to log the current stack trace.</param>
        public void Debug3(string channel, ITree message, bool stacktrace = false)
        {
            // Channel.Log drops the message if the channel has no observers; the default channel
            // starts with none, so logging to it or to an unknown name shows nothing until one is
            // added.
            GetChannel(channel).Log(LoggingLevel.Debug3, message);
            // If stacktrace is set to tru, we log a extra message containing the current  stack trace.
            if (stacktrace)
            {
                var newMessage = new Tree();
                // Environment.StackTrace includes the frames of this logging method. It is sent as
                // a separate message at the same level and passes the same filter.
                newMessage.SetElement("message", System.Environment.StackTrace);
                GetChannel(channel).Log(LoggingLevel.Debug3, newMessage);
            }
        }

        /// <summary>
        /// Convenience function for Debug2 logging level. Logs to the given channel
        /// </summary>
        /// <param name="message">The message you want to log on the channel.</param>
        /// <param name="stacktrace">Set to true if you want to log the current stack trace.</param>
        public void Debug2(string channel, string message, bool stacktrace = false)
        {
            ITree messageTree = new Tree();
            messageTree.SetElement("message", message);
            // If stacktrace is set to tru, we log a extra message containing the current  stack trace.
            if (stacktrace)
            {
                this.Debug2(channel, messageTree, true);
            }
            else
            {
                this.Debug2(channel, messageTree, false);
            }
        }

        /// <summary>
        /// Convenience function for Debug2 logging level. Logs to the given channel
        /// </summary>
        /// <param name="message">The message you want to log on the channel.</param>
        /// <param name="stacktrace">Set to true if you want to log the current stack trace.</param>
        public void Debug2(string channel, ITree message, bool stacktrace = false)
        {
            // Same rules as Debug3: fallback to the default channel, nothing shown when it has no
            // observers, the stack trace as a second message.
            GetChannel(channel).Log(LoggingLevel.Debug2, message);
            // If stacktrace is set to tru, we log a extra message containing the current  stack trace.
            if (stacktrace)
            {
                var newMessage = new Tree();
                newMessage.SetElement("message", System.Environment.StackTrace);
                GetChannel(channel).Log(LoggingLevel.Debug2, newMessage);
            }
        }

        /// <summary>
        /// Wrapper for logging on debug level.
        /// </summary>
        /// <param name="messagge"></param>
        public void Debug1(string channel, string message, bool stacktrace = false)
        {
            ITree messageTree = new Tree();
            messageTree.SetElement("message", message);
            // If stacktrace is set to tru, we log a extra message containing the current  stack trace.
            if (stacktrace)
            {
                this.Debug1(channel, messageTree, true);
            }
            else
            {
                this.Debug1(channel, messageTree, false);
            }
        }
        /// <summary>
        /// Wrapper for logging on debug level.
        /// </summary>
        /// <param name="messagge"></param>
        public void Debug1(string channel, ITree message, bool stacktrace = false)
        {
            // Same fallback, observer check and second stack trace message as Debug3.
            GetChannel(channel).Log(LoggingLevel.Debug1, message);
            // If stacktrace is set to tru, we log a extra message containing the current  stack trace.
            if (stacktrace)
            {
                var newMessage = new Tree();
                newMessage.SetElement("message", System.Environment.StackTrace);
                GetChannel(channel).Log(LoggingLevel.Debug1, newMessage);
            }
        }

        /// <summary>
        /// Convenience function for logging a string message with log level info to a certain channel
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="message"></param>
        public void Info(string channel, string message, bool stacktrace = false)
        {
            ITree messageTree = new Tree();
            messageTree.SetElement("message", message);
            // If stacktrace is set to tru, we log a extra message containing the current  stack trace.
            if (stacktrace)
            {
                this.Info(channel, messageTree, true);
            }
            else
            {
                this.Info(channel, messageTree, false);
            }
        }

        /// <summary>
        /// Convenience function for logging a string message with log level info to a certain channel
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="message"></param>
        public void Info(string channel, ITree message, bool stacktrace = false)
        {
            // Same fallback, observer check and second stack trace message as Debug3.
            GetChannel(channel).Log(LoggingLevel.Info, message);
            // If stacktrace is set to tru, we log a extra message containing the current  stack trace.
            if (stacktrace)
            {
                var newMessage = new Tree();
                newMessage.SetElement("message", System.Environment.StackTrace);
                GetChannel(channel).Log(LoggingLevel.Info, newMessage);
            }

        }

        /// <summary>
        /// Convenience function for logging a string message with log level warning to a certain channel
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="message"></param>
        public void Warning(string channel, string message, bool stacktrace = false)
        {
            ITree messageTree = new Tree();
            messageTree.SetElement("message", message);
            // If stacktrace is set to tru, we log a extra message containing the current  stack trace.
            if (stacktrace)
            {
                this.Warning(channel, messageTree, true);
            }
            else
            {
                this.Warning(channel, messageTree, false);
            }
        }

        /// <summary>
        /// Convenience function for logging a string message with log level warning to a certain channel
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="message"></param>
        public void Warning(string channel, ITree message, bool stacktrace = false)
        {
            // Same fallback, observer check and second stack trace message as Debug3.
            GetChannel(channel).Log(LoggingLevel.Warning, message);
            // If stacktrace is set to tru, we log a extra message containing the current  stack trace.
            if (stacktrace)
            {
                var newMessage = new Tree();
                newMessage.SetElement("message", System.Environment.StackTrace);
                GetChannel(channel).Log(LoggingLevel.Warning, newMessage);
            }
        }


        /// <summary>
        /// Convenience function for logging a string message with log level error to a certain channel
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="message"></param>
        public void Error(string channel, string message, bool stacktrace = false)
        {
            ITree messageTree = new Tree();
            messageTree.SetElement("message", message);
            // If stacktrace is set to tru, we log a extra message containing the current  stack trace.
            if (stacktrace)
            {
                this.Error(channel, messageTree, true);
            }
            else
            {
                this.Error(channel, messageTree, false);
            }
        }

        /// <summary>
        /// Convenience function for logging a string message with log level error to a certain channel
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="message"></param>
        public void Error(string channel, ITree message, bool stacktrace = false)
        {
            // Same fallback, observer check and second stack trace message as Debug3.
            GetChannel(channel).Log(LoggingLevel.Error, message);
            // If stacktrace is set to tru, we log a extra message containing the current  stack trace.
            if (stacktrace)
            {
                var newMessage = new Tree();
                newMessage.SetElement("message", System.Environment.StackTrace);
                GetChannel(channel).Log(LoggingLevel.Error, newMessage);
            }
        }
    }
}
