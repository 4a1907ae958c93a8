using System;
using System.IO;
using Mivavia.Archive;

namespace Mivavia.Workspace
{
    /// <summary>
    /// Makes the folders that packages are unpacked into, under one workspace path.
    /// </summary>
    public class Manager
    {
        private readonly string workspacePath;

        public Manager(string workspacePath)
        {
            this.workspacePath = workspacePath;
        }

        /// <summary>
        /// Unpacks the .batch (tar.gz) stream into a new folder named after name, e.g.
        /// "run-20260101-120000-1a2b3c4d", so every call gets a folder of its own.
        /// </summary>
        public Info CreateAndExtractTgz(string name, FileStream fs)
        {
            string folder = $"{name}-{DateTime.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid().ToString("N").Substring(0, 8)}";
            string path = Path.Combine(Path.GetFullPath(workspacePath), folder);
            Directory.CreateDirectory(path);
            Tgz.Extract(fs, path);
            return new Info { Path = path };
        }
    }
}
