/*
 * Copies a file found under the current directory into the current directory itself.
 */
using System;
using System.Linq;
using Logging=Mivavia.Logging;

namespace Mivavia.Project.BatchEngine
{
    public class Assistance
    {
        public Logging.Manager Log = Logging.Manager.Instance;
        
        public Assistance()
        {

        }

        /// <summary>
        /// Only the part after the last "/" names the copy, so "conf/app.yaml" becomes ./app.yaml.
        /// A missing source is logged and skipped. An existing destination, including src without
        /// any "/", makes File.Copy throw.
        /// </summary>
        public void CopyFile(string src)
        {
            string sourceFileName = $"{System.IO.Directory.GetCurrentDirectory()}{System.IO.Path.DirectorySeparatorChar}{src}";
            if (!System.IO.File.Exists(sourceFileName))
            {
                Log.Error("default", $"File: {src} is missing.");
                return;
            }

            string destFileName = $"{System.IO.Directory.GetCurrentDirectory()}{System.IO.Path.DirectorySeparatorChar}{src.Split("/").Last()}";
            System.IO.File.Copy(sourceFileName, destFileName);
        }
    }
}
