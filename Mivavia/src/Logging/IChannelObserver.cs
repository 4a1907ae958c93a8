/*
 * Declares a named receiver triggered with a tree message and a level.
 */
using Mivavia.Fio;

namespace Mivavia.Logging
{
    public interface IChannelObserver
    {
        string GetName();
        void Trigger(ITree message, LoggingLevel level);
    }
}
