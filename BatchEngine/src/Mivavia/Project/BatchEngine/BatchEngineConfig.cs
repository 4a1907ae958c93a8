/*
 * Holds the plugin folder, workspace folder and log level from the config file, and cannot be
 * built when either folder is missing.
 */
using System;
using System.Linq;
using System.IO;

namespace Mivavia.Project.BatchEngine
{
   public class BatchEngineConfig
    {
       private readonly string pluginpath;
       private readonly string workspacepath;
       public readonly string loglevel;

        /// <summary>
        /// Both folders are checked before any field is set. The loglevel is not checked and may be
        /// null.
        /// </summary>
        public BatchEngineConfig(string pluginpath,string workspacepath,string loglevel)
        {
            if(!Directory.Exists(pluginpath))
            {
                throw new Exception(string.Join(" ","BatchEngineConfig PluginPath does not Exists: ",pluginpath));
            }
            if(!Directory.Exists(workspacepath))
            {
                throw new Exception(string.Join(" ","BatchEngineConfig WorkspacePath does not Exists: ",workspacepath));
            }

            this.pluginpath = pluginpath;
            this.workspacepath = workspacepath;
            this.loglevel = loglevel;
        }

        public string PluginPath {
            get {
                return pluginpath;
            }
        }
        public string WorkspacePath {
            get {
                return workspacepath;
            }
        }
        public string LogLevel {
            get
            {
                return loglevel;
            }
        }

    }
}
