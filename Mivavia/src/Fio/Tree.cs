using Mivavia.Logging;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Linq;


namespace Mivavia.Fio
{
    /// <summary>
    /// Editable key tree over a Newtonsoft JSON container. Paths are dotted JSON-path strings such
    /// as "a.b[0].c", resolved with SelectToken.
    /// </summary>
    public class Tree : ITree
    {
        public JContainer Map { get; set; }

        /// <summary>
        /// Only the parameterless constructor sets this, so trees built from an existing map or
        /// list have no logger, and calls on it must use ?. there.
        /// </summary>
        private Manager log;

        /// <summary>
        /// Starts with an empty object root and registers the "fio" log channel with a stdout
        /// observer.
        /// </summary>
        public Tree()
        {
            Map = new JObject();
            this.log = Manager.Instance;
            log.AddChannel("fio");
            log.AddChannelObserver("fio", new DefaultObserverStdout());
        }

        /// <summary>
        /// The given object is used as the root directly, not copied, so changes through this tree
        /// are visible to the caller.
        /// </summary>
        public Tree(JObject map)
        {
            Map = map;
        }
        public Tree(JArray map)
        {
            Map = map;
        }

        /// <summary>
        /// FromObject builds a new JObject from the dictionary, so later changes do not reach the
        /// source dictionary.
        /// </summary>
        public Tree(IDictionary<string, object> map)
        {
            Map =JObject.FromObject(map);
        }


        public Tree(IList<object> map)
        {
            Map = JArray.FromObject(map);
        }

        /// <summary>
        /// Get the value corresponding to the keys given
        /// </summary>
        /// <param name="keys">array of strings representing the path to the desired value</param>
        /// <returns>dynamic object</returns>
        public dynamic GetElement(string[] keys)
        {
            // Joins the segments with "." into a single path, e.g. ["a","b"] becomes "a.b".
            return GetElement(string.Join(".", keys));
        }

        /// <summary>
        /// Get the value corresponding to the keys given
        /// </summary>
        /// <param name="keys">string representing the path to the desired value</param>
        /// <returns>dynamic object</returns>
        public dynamic GetElement(string keys)
        {
            // A path that matches nothing returns null rather than throwing.
            return Map.SelectToken(keys);
        }

        /// <summary>
        /// Get the subtree corresponding to the keys given
        /// </summary>
        /// <param name="keys">array of strings representing the path to the desired subtree</param>
        /// <returns>ITree object</returns>
        public ITree GetSubTree(string[] keys)
        {
            return GetSubTree(string.Join(".", keys));
        }

        /// <summary>
        /// Get the subtree corresponding to the keys given
        /// </summary>
        /// <param name="keys">string representing the path to the desired subtree</param>
        /// <returns>ITree object</returns>
        public ITree GetSubTree(string keys)
        {
            try
            {
                // The token at the path must convert to a dictionary. A list or a scalar makes the
                // conversion throw, which is logged and rethrown below. A missing path makes
                // SelectToken return null, which gives a NullReferenceException here.
                return new Tree(Map.SelectToken(keys).ToObject<IDictionary<string, object>>());
            }
            catch (Exception e) when (e is InvalidOperationException || e is Newtonsoft.Json.JsonSerializationException)
            {
                log?.Error("fio", $"Cannot find dictionary type in file and key: {keys}", false);
                // Rethrows with only the message kept, so the original stack trace is lost.
                throw new InvalidOperationException(e.Message);
            }
           
        }

       /// <summary>
       /// return a dictionary of all subtree found by the keys in seq order
       /// </summary>
       ///<param name="key">the search key</param>
       /// <returns>dict: int=>ITree (id=>subtreenode)</returns>
        public Dictionary<int, ITree> GetSubTreeList(string key)
        {
            // Keys are list positions. For example, with "items" holding three objects, the path
            // "items.name" yields entries 0, 1 and 2, each built from "items[0].name",
            // "items[1].name" and "items[2].name".
            var dict = new Dictionary<int, ITree>();
            var allKeys = GetAllKeys();
            // This is a substring test on the flattened keys, so any key that contains the text
            // passes, not only an exact path match.
            if (!(allKeys.Any(rootKey => rootKey.Contains(key))))
            {
                throw  new KeyNotFoundException();
            }

           
            var keyComponents=key.Split(".").ToList();
            // Only a list at the first segment is expanded. If the first segment is not a list,
            // the method returns an empty dictionary.
            if (GetElement(keyComponents[0]) is JArray)
            {
                var listForValidSubTree= GetList(keyComponents[0]);
                var tmp = keyComponents[0];
                for (var index = 0; index < listForValidSubTree.Count; index++)
                {
                    // Rewrites the first segment in place with an index, and tmp keeps the bare
                    // name for the next pass.
                    keyComponents[0] = tmp + "[" + index + "]"; //all paths
                    var keyWithPathSegment
                        = string.Join(".", keyComponents.ToArray());

                    // GetSubTree throws rather than returning null, so one element without a
                    // dictionary at the path stops the whole loop.
                    var subtree = GetSubTree(keyWithPathSegment);
                    if (subtree != null)
                    {
                        dict.Add(index, subtree); //letting the position = seq in yaml
                    }
                }

            }

           



            return dict;
        }

        /// <summary>
        /// Set a value at the keys path (if nothing there create one)
        /// </summary>
        /// <param name="keys">string representing the path to the desired value</param>
        /// <param name="value">dynamic object</param>
        /// <exception cref="">Throws NullPointerException if isn't possible to set the value</exception>
        public void SetElement(string keys, dynamic value)
        {
            SetElement(keys.Split("."), value);
        }

        /// <summary>
        /// Set a value at the keys path (if nothing there create one)
        /// </summary>
        /// <param name="keys">array of strings representing the path to the desired value</param>
        /// <param name="value">dynamic object</param>
        /// <exception cref="">Throws NullPointerException if isn't possible to set the value</exception>
        public void SetElement(string[] keys, dynamic value)
        {
            // Splits the path into its parent and its last segment. For "a.b.c", the parent is
            // "a.b" and the key is "c". A one-segment path gives the parent "", which SelectToken
            // resolves to the root.
            SetElement(string.Join(".", keys[..^1]), keys.Last(), value);
        }



        /// <summary>
        /// Set a value at the keys path (if nothing there create one)
        /// </summary>
        /// <param name="keys">array of strings representing the path to the desired value</param>
        /// <param name="value">dynamic object</param>
        /// <param name="key">the last element of the keys path (used to replace the value)</param>
        /// <exception cref="">Throws NullPointerException if isn't possible to set the value</exception>
        public void SetElement(string keys, string key, dynamic value)
        {
            SplitListIndex(ref keys, ref key);
            // Object parents are tried first. If the parent is a list, the cast throws and the
            // catch treats the key as an index.
            try
            {
                //if yaml has elem.
                if (((JObject)Map.SelectToken(keys)).ContainsKey(key))
                {
                    // Replace swaps the token in its place, so the key keeps its position in the
                    // object.
                    Map.SelectToken(keys).SelectToken(key).Replace(value);
                }

                else //if not add value (always adds at the bottom no mater where you want to add)
                {
                    ((JObject)Map.SelectToken(keys)).Add(key, new JValue(value));
                }
            }
            catch (Exception e) //array issue
            {
                // An index within the list replaces that item. Any higher index appends at the
                // end. For example, setting "[5]" on a 3-item list adds a fourth item, not one at
                // index 5.
                if (((JArray)Map.SelectToken(keys)).ToArray().Length - 1 >= int.Parse(key.Trim('[', ']')))
                {
                    Map.SelectToken(keys).SelectToken(key).Replace(value);
                   
                }
                else
                {
                    ((JArray)Map.SelectToken(keys)).Add(new JValue(value));
                   
                }
            }
        }



        /// <summary>
        /// A last segment such as "l[1]" names item 1 of the list l, so the list joins the parent
        /// path and the key becomes "[1]".
        /// </summary>
        private static void SplitListIndex(ref string keys, ref string key)
        {
            int bracket = key.IndexOf('[');
            if (bracket > 0)
            {
                keys = (keys == "" ? "" : keys + ".") + key[..bracket];
                key = key[bracket..];
            }
        }

        /// <summary>
        /// Set a subtree at a certain key path
        /// </summary>
        /// <param name="keys">string representing the path to the desired subtree</param>
        /// <param name="value">ITree object</param>
        public void SetSubTree(string keys, ITree value)
        {
            SetSubTree(keys.Split("."), value);
        }

        /// <summary>
        /// /// Set a subtree at a certain key path
        /// </summary>
        /// <param name="keys">array of strings representing the path to the desired subtree</param>
        /// <param name="value">ITree object</param>
        public void SetSubTree(string[] keys, ITree value)
        {
            // Splits the path the same way as SetElement: the parent path and the last key.
            SetSubTree(string.Join(".", keys[..^1]), keys.Last(), value);
        }

        /// <summary>
        /// Set a subtree at a certain key path
        /// </summary>
        /// <param name="keys">string representing the path to the desired subtree</param>
        /// <param name="key">the last element of the keys path (used to replace the subtree)</param>
        public void SetSubTree(string keys, string key, ITree value)
        {
            SplitListIndex(ref keys, ref key);
            try
            {
                // if yaml has elem.
                if (((JObject)Map.SelectToken(keys)).ContainsKey(key))
                {
                    // The existing key is replaced with value.Map itself. The other branches add a
                    // copy made by DeepClone, which takes a list as well as an object.
                    Map.SelectToken(keys).SelectToken(key).Replace(value.Map);
                }

                else //if not add value (always adds at the bottom no mater where you want to add)
                {
                    ((JObject)Map.SelectToken(keys)).Add(key, value.Map.DeepClone());
                }
            }
            catch (Exception e) //array issue
            {
                // Same index rule as SetElement: an index past the end appends the item.
                if (((JArray)Map.SelectToken(keys)).ToArray().Length - 1 >= int.Parse(key.Trim('[', ']')))
                {
                    Map.SelectToken(keys).SelectToken(key).Replace(value.Map);
                }
                else
                {
                    ((JArray)Map.SelectToken(keys)).Add(value.Map.DeepClone());
                    
                }
            }
        }


        /// <summary>
        /// Get the list corresponding to the keys given
        /// </summary>
        /// <param name="keys">array of strings representing the path to the desired list</param>
        /// <returns>IList<dynamic> object</returns>
        ///<exception cref="InvalidOperationException">
        /// Throws an InvalidOperationException if elem isn't a List
        /// </exception>
        public IList<dynamic> GetList(string[] keys)
        {
            return GetList(string.Join(".", keys));
        }

        /// <summary>
        /// Get the list corresponding to the keys given
        /// </summary>
        /// <param name="keys">string representing the path to the desired list</param>
        /// <returns>IList<dynamic> object</returns>
        ///<exception cref="InvalidOperationException">
        /// Throws an InvalidOperationException if elem isn't a List
        /// </exception>
        public IList<dynamic> GetList(string keys)
        {
            try
            {
                // Enumerates the children of the token, so an object yields its properties rather
                // than failing. Only a missing path or a scalar ends in the exception below.
                return ((JContainer)Map.SelectToken(keys)).ToList<dynamic>();
            }
            
            catch (Exception e)
            {
                // The original exception is dropped, and every failure is reported as "not a
                // list".
                throw new InvalidOperationException($"cannot find List type in file at location: {keys}");
            }
        }

        /// <summary>
        /// Set a list at a certain key path
        /// </summary>
        /// <param name="keys">string representing the path to the desired list</param>
        /// <param name="value">IList<dynamic> object</param>
        public void SetList(string keys, IList<dynamic> value)
        {
            SetList(keys.Split("."), value);
        }
        /// <summary>
        /// Set a list at a certain key path
        /// </summary>
        /// <param name="keys">array of strings representing the path to the desired list</param>
        /// <param name="value">IList<dynamic> object</param>
        public void SetList(string[] keys, IList<dynamic> value)
        {
            SetList(string.Join(".", keys[..^1]), keys.Last(), value);
        }

        /// <summary>
        /// Set a list at a certain key path
        /// </summary>
        /// <param name="keys">string representing the path to the desired list</param>
        /// <param name="key">the last element of the keys path (used to replace the list)</param>
        /// <param name="value">IList<dynamic> object</param>
        public void SetList(string keys, string key, IList<dynamic> value)
        {
            SplitListIndex(ref keys, ref key);
            try
            {
                // if yaml has elem.
                if (((JObject)Map.SelectToken(keys)).ContainsKey(key))
                {
                    Map.SelectToken(keys).SelectToken(key).Replace(JArray.FromObject(value));
                }

                else //if not add value (always adds at the bottom no mater where you want to add)
                {
                    ((JObject)Map.SelectToken(keys)).Add(key, JArray.FromObject(value));
                }
            }
            catch (Exception e) //array issue
            {
                // Same index rule as SetElement: an index past the end appends the item.
                if (((JArray)Map.SelectToken(keys)).ToArray().Length - 1 >= int.Parse(key.Trim('[', ']')))
                {
                    Map.SelectToken(keys).SelectToken(key).Replace(JArray.FromObject(value));

                }
                else
                {
                    ((JArray)Map.SelectToken(keys)).Add(JArray.FromObject(value));

                }
            }

        }

       
       

        

       

        /// <summary>
        /// Get all keys from this tree as a list
        /// </summary>
        /// <returns> IList<string> </returns>
        public IList<string> GetAllKeys()
        {
            IList<string> lines = new List<string>();
            var nodes = new Dictionary<string, string>();

            // The root is read as it is, so a tree whose Map is a JArray gives the keys of its items.
            // ParseJson fills nodes with flattened paths, each ending in ".". Values found under
            // the same path are joined with "|".
            _ = ParseJson(Map, nodes);


           
            lines = nodes.Keys.ToList();

            for (var j = 0; j < lines.Count; j++)
            {
                // Trims the trailing dot, e.g. "a.b." becomes "a.b". The empty key that comes from
                // a value-less root stays empty and is filtered out below.
                if (lines[j].Length > 0)
                    lines[j] = lines[j].Remove(lines[j].Length-1); //remove last char (the trailing ".")
            }
            
            // Keeps each path once and drops blanks. Array items share their parent's path because
            // no indices are added.
            lines = lines.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();

            return lines;

        }

        /// <summary>
        /// recursively search in a token and put keys+values found in a dictionary
        /// </summary>
        /// <param name="token">the start token for the recursive search</param>
        /// <param name="nodes">the dictionary where all information is stored (through reference since it's recursively called)</param>
        /// <param name="parentLocation">the key of the found values (consisting of all namespaces of the token only if the token can be converted to string)</param>
        /// <returns>a boolean value if branch is found with value or a subbranch, returns false iff root token equals a single value  </returns>

        public static bool ParseJson(JToken token, Dictionary<string, string> nodes, string parentLocation="")
        {
            // Leaves and empty containers both take the else branch, so an empty object or list is
            // recorded as a value.
            if (token.HasValues)
            {
                foreach (var child in token.Children())
                {
                    // Only property names add to the path. Array positions add nothing, so items
                    // of "a" all report under "a.".
                    if(token.Type == JTokenType.Property) //JObject
                        parentLocation = parentLocation + ((JProperty) token).Name + ".";
                  
                    ParseJson(child, nodes,parentLocation);
                }

                return true;
                
            }
            else
            {
                 if (nodes.ContainsKey(parentLocation))
                {
                    // A second value at the same path is appended, e.g. list items 1 and 2 under
                    // "a." become "1|2".
                    nodes[parentLocation] += "|" + token;
                    
                }
                else
                {
                    nodes.Add(parentLocation, token.ToString());
                    
                }

                return false;

            }

        }

        public void MergeTrees(IList<ITree> trees)
        {
            // Trees are merged in order, so later trees overwrite scalar values set by earlier
            // ones.
            for (var i = 0; i < trees.Count; i++)
            {
                Merge(trees[i]);
               
            }
        }

        private void Merge(ITree tree)
        {
            // Merge handling joins arrays item by item by index, instead of concatenating or
            // replacing them.
            var jsonMergeSettings = new JsonMergeSettings
            {
                MergeArrayHandling = MergeArrayHandling.Merge
            };
            Map.Merge( tree.Map, jsonMergeSettings);
     
        }
    }
}
