namespace Mivavia.Fio
{
    public class File : IFile
    {
        /// <summary>
        /// Create a new File object. Set Reader and Writer object
        /// </summary>
        public File()
        {
            // Reader, Writer and Validator keep this instance; assigning Tree later does not
            // rebind them.
            Tree = new Tree();
            Reader = new Reader(Tree);
            Writer = new Writer(Tree);
            Validator = new Validator(Tree);
        }

        public ITree Tree { get; set; }

        public IReader Reader { get; set; }

        public IWriter Writer { get; set; }

        public IValidator Validator { get; set; }
        
    }
}
