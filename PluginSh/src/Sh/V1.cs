using Mivavia.Taskrunner.Plugin.V1;
using Mivavia.Taskrunner.Plugin.V1.OutputLib;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Net.Http;

namespace Sh {
    /// <summary>
    /// Plugin body
    /// </summary>
    public class V1 : Plugin
    {

    }
}
