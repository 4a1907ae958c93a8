/*
 * Declares output of a tree to a named target or as bytes, with overloads that omit the tree or
 * the format.
 */
namespace Mivavia.Fio
{
    public interface IWriter
    {
        void Write(string target, ITree tree, string format);
        void Write(string target, string format);
        void Write(string target, ITree tree);
        void Write(string target);

        byte[] Serialize(ITree tree, string format);
        byte[] Serialize(string format);
        byte[] Serialize(ITree tree);
        byte[] Serialize();
    }
}
