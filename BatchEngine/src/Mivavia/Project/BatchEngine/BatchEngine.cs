/*
 * Sets up the command-line application. The constructor reads ~/.batchengine/config.yaml into a
 * BatchEngineConfig and then sets the "default" log level from it. AddCommand gathers commands
 * under one root command. Reading the config throws when the file is missing or its apiversion
 * sorts too low. It also creates the plugin and workspace folders named in the file before
 * BatchEngineConfig checks that they exist.
 */
using System;
using Logging=Mivavia.Logging;
using System.CommandLine;
using System.IO;
using System.Linq;
using Mivavia.Taskrunner;

namespace Mivavia.Project.BatchEngine
{
    public class BatchEngine
    {
        public Logging.Manager Log = Logging.Manager.Instance;
        public BatchEngineConfig config;
        public RootCommand RootCommand = null;

        /// <summary>
        /// The config file must load before the log level is set; an unknown or missing level falls
        /// back to Info, the same as "info".
        /// </summary>
        public BatchEngine()
        {
            ReadConfigFile();
            switch (this.config.loglevel)
            {
                case "info" :
                    Log.SetLogLevel("default",Logging.LoggingLevel.Info);
                    break;
                case "debug1":
                    Log.SetLogLevel("default", Logging.LoggingLevel.Debug1);
                    break;
                case "debug2":
                    Log.SetLogLevel("default", Logging.LoggingLevel.Debug2);
                    break;
                case "debug3":
                    Log.SetLogLevel("default", Logging.LoggingLevel.Debug3);
                    break;
                default:
                    Log.SetLogLevel("default",Logging.LoggingLevel.Info);
                    break;
            }
        }

        /// <summary>
        /// The root command is created on the first call, so all later commands share it. Until
        /// then RootCommand is null.
        /// </summary>
        public void AddCommand(ICommand command)
        {
            if(RootCommand==null)
                this.RootCommand = new RootCommand("BatchEngine")
                {
                    Name = "BatchEngine"
                };
            RootCommand.AddCommand(command.Command);
        }
        public void ReadConfigFile()
        {
            // Doubled separators are collapsed here and again after joining with "/". As a result,
            // a profile path ending in a separator does not produce "//" before .batchengine.
            string home = System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            home= home.Replace("//", "/").Replace("\\\\", "\\");

            string ConfigPath = string.Join("/", home, ".batchengine", "config.yaml")
                .Replace("//", "/").Replace("\\\\", "\\");
            
            if (!File.Exists(ConfigPath))
            {
                throw new Exception(string.Join(" ","BatchEngine config file: ",ConfigPath,"does not exists"));
            }

            Fio.File file=new Fio.File();
            Fio.ITree config = file.Reader.Read(ConfigPath);
            var apiversion = (string) config.GetElement("apiversion");
            // This is an ordinal string comparison, not a version parse: any apiversion that sorts
            // below "mivavia/batchengine/config/v1" is rejected, and a missing one also counts as
            // lower.
            if (string.Compare(apiversion,"mivavia/batchengine/config/v1")<0)
            {
                throw new Exception(string.Join(" ","BatchEngine Config required apiversion: ","mivavia/batchengine/config/v1"," has become ",apiversion)); 
            }
            // Directory.CreateDirectory does nothing for an existing folder, so this only adds
            // missing plugin and workspace folders.
            Directory.CreateDirectory((string) file.Tree.GetElement("spec.pluginpath"));
            Directory.CreateDirectory((string) file.Tree.GetElement("spec.workspacepath"));
        
            string loglevel = (string) file.Tree.GetElement("spec.logging");
            this.config=new BatchEngineConfig((string)file.Tree.GetElement("spec.pluginpath"),(string)file.Tree.GetElement("spec.workspacepath"),loglevel);
        }
    }
}
