using System;
using Mivavia.Fio;
using Mivavia.Taskrunner.Plugin.V1;

namespace Chmod
{
    class ChmodLogic
    {
        public string Name {get; set;}

        public ChmodLogic()
        {
            this.Name = "chmod";
        }

        public void Run(ISandbox sandbox, ITree parameter){
            // Put path,state, mode from parameter into variables
            string path = parameter.GetElement("path").ToString();
            // Lowercased so the "file" match ignores case.
            string state = parameter.GetElement("state").ToString().ToLower();
            string mode = parameter.GetElement("mode").ToString();


            // A state containing "file" gives a plain chmod; any other state, including an empty
            // one, adds -R.
            bool isFile = state.Contains("file");
            // Build chmod command
            string cmd = isFile ? "chmod " + Quote(mode) + " " + Quote(path) : "chmod -R " + Quote(mode) + " " + Quote(path);
            // Log command
            
            sandbox.GetLoggingManager().AddChannel("plugin-chmod", Mivavia.Logging.LoggingLevel.Debug2);
            Mivavia.Logging.Manager logger = sandbox.GetLoggingManager();
            sandbox.GetLoggingManager().AddChannelObserver("plugin-chmod", new Mivavia.Logging.DefaultObserverStdout());
            
            logger.Debug3("debug3", "chmod string : " + cmd, false);

            // Build new parameter tree for the cmd plugin.
            IFile file = sandbox.NewFio();

            // The cmd plugin reads the command from the "command" element of this new tree.
            file.Tree.SetElement("command",cmd);

            // Call the plugin cmd; any error is printed and rethrown
            try{
                // check if file exist
                bool exist = System.IO.File.Exists("/usr/bin/chmod");

                // If file exist run the cmd plugin
                if (exist == true)
                {
                    // Runs only when the tool exists at exactly /usr/bin/chmod; no other path is
                    // checked.
                    sandbox.RunPlugin("cmd", file.Tree);
                }else{
                    throw new Exception("chmod does not exist on system");
                }

            }catch (Exception e){
                // Failures are printed and rethrown, so the task runner sees the step fail.
                Console.WriteLine(e);
                throw;
            }
        }

        private static string Quote(string value)
        {
            // Wraps the value in single quotes for the shell and turns each embedded quote into
            // '\'' so it cannot end the quoting, e.g. it's becomes 'it'\''s'.
            return "'" + value.Replace("'", "'\\''") + "'";
        }
    }
}
