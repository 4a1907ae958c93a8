using Mivavia.Logging;
using Newtonsoft.Json.Linq;
using System.IO;
using YamlDotNet.RepresentationModel;



namespace Mivavia.Fio
{
    /// <summary>
    /// Loads files or raw bytes into trees. The overloads without a format infer it, and
    /// SupportedFormats lists the accepted names.
    /// </summary>
    public interface IReader 
    {

        /// <summary>
        /// List of the formats that are supported.
        /// </summary>
        public string[] SupportedFormats { get;}
        
        /// <summary>
        /// Read content of a file into a tree, the format is guessed via the ending.
        /// </summary>
        /// <param name="source"> Path to file to be read </param>
        public ITree Read(string source);

        /// <summary>
        /// Read the content of a file in byte representation into a tree, the format is guessed via the ending.
        /// </summary>
        /// <param name="bytes"> content as bytes </param>
        public ITree Read(byte[] bytes);
       

        /// <summary>
        /// Read content of a file into a tree
        /// </summary>
        /// <param name="source"> path to file </param>
        /// <param name="format"> string representation of format of file</param>
        /// <returns>new Tree holding the content of the file</returns>
        public ITree Read(string source, string format);
        

        /// <summary>
        /// Read the content of a file in byte representation into a tree
        /// </summary>
        /// <param name="bytes"> content as bytes</param>
        /// <param name="format"> string representation of format of file</param>
        /// <returns>new Tree holding the content of the file</returns>
        public ITree Read(byte[] bytes, string format);
    }
}
