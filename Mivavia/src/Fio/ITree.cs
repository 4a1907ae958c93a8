/*
 * Declares a key-addressed tree over a Newtonsoft JContainer exposed as Map. Values, lists and
 * sub-trees can each be read or written by a key string or a string array. Sub-trees are ITree
 * again, so lookups can nest, and MergeTrees takes several trees at once.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Mivavia.Fio
{
    public interface ITree
    {
        JContainer Map
        {
            get;
            set;
        }

        IList<string> GetAllKeys();

        dynamic GetElement(string[] keys);
        dynamic GetElement(string keys);
        void SetElement(string keys, object value);
        void SetElement(string[] keys, object value);
        void SetElement(string keys, string key, object value);

        IList<dynamic> GetList(string[] keys);
        IList<dynamic> GetList(string keys);
        void SetList(string keys, IList<object> value);
        void SetList(string[] keys, IList<object> value);
        void SetList(string keys, string key, IList<object> value);

        ITree GetSubTree(string[] keys);
        ITree GetSubTree(string keys);
        /// <summary>
        /// Unlike GetSubTree, returns several sub-trees keyed by int.
        /// </summary>
        Dictionary<int, ITree> GetSubTreeList(string keys);
        void SetSubTree(string keys, ITree value);
        void SetSubTree(string[] keys, ITree value);
        void SetSubTree(string keys,  string key, ITree value);

        void MergeTrees(IList<ITree> trees);
    }
}
