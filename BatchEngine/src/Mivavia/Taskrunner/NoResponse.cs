/*
 * Empty marker type used as the result type of plugin runs that produce no value.
 */
namespace Mivavia.Taskrunner
{
    public class NoResponse
    {
        public NoResponse()
        {
        }
    }
}
