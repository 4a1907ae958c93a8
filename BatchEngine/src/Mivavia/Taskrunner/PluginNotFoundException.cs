/*
 * Exception type with no message or data of its own.
 */
using System;

namespace Mivavia.Taskrunner
{
    public class PluginNotFoundException : Exception
    {
        public PluginNotFoundException()
        {
        }
    }
}
