using System.CommandLine;
using Logging=Mivavia.Logging;

namespace Mivavia.Project.BatchEngine
{
    public class Program
    {
        /// <summary>
        /// The default channel gets its user-output observer before anything logs, because a
        /// channel without an observer shows nothing.
        /// </summary>
        public static int Main(string[] args)
        {
            Logging.Manager.Instance.AddChannelObserver(Logging.Manager.channelDefault, new Logging.DefaultObserverUserOutput());
            var batchEngine = new BatchEngine();
            batchEngine.AddCommand(new Commands.Build(batchEngine));
            batchEngine.AddCommand(new Commands.Lint(batchEngine));
            batchEngine.AddCommand(new Commands.Run(batchEngine));
            return batchEngine.RootCommand.Invoke(args);
        }
    }
}
