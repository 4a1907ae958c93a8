using Newtonsoft.Json.Schema;



namespace Mivavia.Fio
{
    /// <summary>
    /// Interface to access and modify file content and structure.
    /// </summary>
    public interface IFile
    {       
        /// <summary>
        /// Interface to tree structure that represents the content of the file .
        /// </summary>
        public ITree Tree { get; set; }
        /// <summary>
        /// Interface to read In-memory file with YAML structure into a tree.
        /// </summary>
        public IReader Reader { get; set; }
        /// <summary>
        /// Interface to save In-memory file with YAML structure to physical files.
        /// </summary>
        public IWriter Writer { get; set; }
        /// <summary>
        /// Interface to validate the content of the file
        /// </summary>
        public IValidator Validator { get; set; }

        
    }
}
