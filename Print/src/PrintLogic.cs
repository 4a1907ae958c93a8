/*
 * Registers a "plugin-print" channel that writes to standard output, then logs the "message"
 * parameter and each list item's message to the default channel.
 */
using Mivavia.Taskrunner.Plugin.V1;
using System;
using System.Text.Json;
using System.Xml.Serialization;
using Mivavia.Fio;
using MivaviaFio = Mivavia.Fio;
using Mivavia.Logging;

namespace Print
{
  class PrintLogic
  {

    public string Name { get; set; }

    public PrintLogic()
    {
      Name = "print";
    }

    public void Run(ISandbox sandbox, ITree parameter)
    {
      sandbox.GetLoggingManager().AddChannel("plugin-print", LoggingLevel.Info);
      sandbox.GetLoggingManager().AddChannelObserver("plugin-print",new DefaultObserverStdout());
      sandbox.GetLoggingManager().Info(Manager.channelDefault,(parameter.GetElement("message")).ToString());
      // Any exception, such as a missing list, ends the loop quietly; messages already logged stay
      // logged.
      try
      {
        var lst = parameter.GetList("list");
        for (int i = 0; i < lst.Count; i++)
        {
          // Index i becomes a path, e.g. i = 2 gives "list.[2].message".
          sandbox.GetLoggingManager().Info(Manager.channelDefault, (parameter.GetElement($"list.[{i}].message")).ToString());
        }
      } catch (Exception) { }
    }

  }
}
