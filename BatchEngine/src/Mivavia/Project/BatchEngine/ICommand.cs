/*
 * Contract by which each subcommand exposes its System.CommandLine Command.
 */
using System.CommandLine;

namespace Mivavia.Project.BatchEngine
{
    public interface ICommand
    {
        Command Command { get; set; }
    }
}
