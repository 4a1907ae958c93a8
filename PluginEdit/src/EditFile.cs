/*
 * Applies one add, overwrite or delete edit to a YAML or plain-text file named by the task
 * parameters. Run reads the parameter values, checks that the file exists and that the file type
 * is known, then hands off to editYaml or editText. Each of those reads the whole file, changes it
 * in memory and writes the whole file back to the same path. If the edit step throws, the write is
 * never reached. Failures at each stage are rethrown as new exceptions whose messages name the
 * stage.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.IO;
using Mivavia.Taskrunner.Plugin.V1;
using System.Collections.Generic;

namespace PluginEdit
{
    class EditFile
    {
        /// <summary>
        /// Dispatches on fileType. The parameter tree must provide operation, fileType, filePath
        /// and value, while key is used only for yaml and line only for text.
        /// </summary>
        public void Run(ISandbox sandbox, Mivavia.Fio.ITree parameter)
        {
            string operation = "";
            string fileType = "";
            string filePath = "";
            // The optional entries keep this empty default when they are absent, which the yaml
            // branch checks for and which makes the text branch fail to parse a line number.
            string key = "";
            string line = "";
            string value = "";

            int lineNumber = 0;

            #region get parameters

                // Any failure reading a required entry is reported as a NullReferenceException
                // naming that key, and the original exception is dropped.
                try { operation = parameter.GetElement("operation"); }
                catch { throw new NullReferenceException("key 'operation' not found");}
            
                try { fileType = parameter.GetElement("fileType"); }
                catch { throw new NullReferenceException("key 'fileType' not found"); }
            
                try { filePath = parameter.GetElement("filePath"); }
                catch { throw new NullReferenceException("key 'filePath' not found"); }
            
                try { value = parameter.GetElement("value"); }
                catch { throw new NullReferenceException("key 'value' not found"); }
            
                // if it is a yaml file
                try { key = parameter.GetElement("key"); }
                catch { }

                // if it is a text file
                try { line = parameter.GetElement("line"); }
                catch { }
            
            #endregion

            #region check parameters

            if (!File.Exists(filePath))
            {
                // Path.GetFullPath shows the path resolved against the current directory, so a
                // relative input such as conf/app.yml appears as an absolute path in the message.
                throw new ArgumentException($"{Path.GetFullPath(filePath)} does not exist!");
            }
                switch (fileType)
                {
                    case "yaml":
                        // key stays empty when the entry was absent, so this one test catches both
                        // a missing key and an empty one.
                        if (key == "")
                        {
                            throw new ArgumentException("unable to read the value of 'key' or it is set to empty string");
                        }
                        editYaml(sandbox, operation, filePath, fileType, key, value);
                        break;
                    case "text":
                        // line arrives as text: an absent entry stays empty and fails TryParse, as
                        // does "3a", while "3" gives lineNumber 3. Zero and negative numbers parse
                        // here and only fail inside editText.
                        bool result = int.TryParse(line, out lineNumber);
                        if (result == true)
                        {
                            editText(sandbox, operation, filePath, fileType, lineNumber, value);
                        }
                        else
                        {
                            throw new ArgumentException($"Line number can not be converted to a number.");
                        }
                        break;
                    default:
                        // Matching is case-sensitive, so "YAML" or "Text" ends up here.
                        throw new ArgumentException($"fileType {fileType} is invalide or missing!");
                }
            #endregion
        }

        /// <remarks>
        /// run operations that are intended to edit yaml files
        /// </remarks>
        /// <param name="operation"> operation can be add, overwrite or delete </param>
        /// <param name="filePath"> the file that should be edited </param>
        /// <param name="fileType"> type of the file that is edited </param>
        /// <param name="key"> key could be mutiple keys sperated with a . if done so 
        /// the following keys are children of the previous key</param>
        /// <param name="value"> value will be writen to the key if operation
        ///  is add or overwrite set it to "\"\"" to set the key to an empty string </param>
        public void editYaml(ISandbox sandbox, string operation, string filePath, string fileType,string key, string value)
        {
            // The fio object holds the parsed document in Tree through the read, the edit and the
            // write below.
            var fio = sandbox.NewFio();
            try
            {
                if (File.Exists(filePath))
                {
                    fio.Reader.Read(filePath);
                }
                else
                {
                    throw new FileNotFoundException($"Could not find a file at path {filePath}");
                }
            }
            catch
            {
                // The bare catch also catches the FileNotFoundException thrown above, so a missing
                // file and a read or parse failure both surface as this IOException, without the
                // inner cause.
                throw new IOException($"Failed to read file at {filePath}");
            }

            switch (operation)
            {
                case "add":
                case "overwrite":
                    try
                    {
                        sandbox.GetLoggingManager().Info("default", $"Start to {operation} the File");
                        // add and overwrite take the same path: the dotted key is split into
                        // segments, for example "server.port" into ["server", "port"], and
                        // SetElement receives the whole list.
                        fio.Tree.SetElement(key.Split('.'), value);
                    }
                    catch (Exception e)
                    {
                        throw new Exception($"Failed to run operation {operation}. Exception message: \n {e.Message}");
                    }
                    break;

                case "delete":
                    try
                    {
                        // Trailing dots are dropped from the key, so the parent path and the last
                        // segment below are both taken from the trimmed key.
                        key = key.TrimEnd('.');
                        var pathToObject = key;
                        sandbox.GetLoggingManager().Info("default", $"Start to {operation} the File");

                        // The parent path is everything before the last dot: "a.b.c" gives parent
                        // "a.b" and last segment "c". A key with no dot, or whose only dot is at
                        // index 0, gets an empty parent path.
                        if (key.LastIndexOf('.') > 0)
                        {
                            pathToObject = pathToObject.Remove(key.LastIndexOf('.'));    //remove the last element e.g. a.b.c.d --> a.b.c
                        }
                        else
                        {
                            pathToObject = "";
                        }

                        var container = fio.Tree.GetElement(pathToObject);
                        // For an array parent the last segment must be an index, with or without
                        // brackets, so "list.[2]" removes element 2 and a non-numeric segment
                        // makes int.Parse throw. For an object parent, the property named by the
                        // last segment is removed.
                        if (container == null)
                        {
                            throw new Exception($"Can not find path to {pathToObject}");
                        }
                        else if (container is JArray)
                        {
                            ((JArray)container).RemoveAt(int.Parse(key.Split('.').Last().TrimEnd(']').TrimStart('[')));
                        }
                        else if (container is JObject)
                        {
                            ((JObject)container).Remove(key.Split('.').Last());
                        }
                        else
                        {
                            // Reached when the parent is neither an array nor an object, such as a
                            // scalar; the file is still written back below.
                            sandbox.GetLoggingManager().Error("default", $"there is nothing to delete");
                        }

                        // The modified parent is stored back into the tree: for a root-level key
                        // it replaces the whole Map, otherwise it is set at the parent path.
                        if (string.IsNullOrWhiteSpace(pathToObject))
                        {
                            fio.Tree.Map = container;
                        }
                        else
                        {
                            fio.Tree.SetElement(pathToObject, container);
                        }

                    }
                    catch (Exception e)
                    {
                        throw new Exception($"Failed to run operation {operation}. Exception message: \n {e.Message}");
                    }
                    break;
                    
                default:
                    // An unknown operation throws before the write step, so the file is left as it
                    // was.
                    throw new ArgumentException($"Operation {operation} is not a valid value!");
            }

            try
            {
                // The whole tree is serialized as yaml over the original file.
                fio.Writer.Write(filePath, "yaml");
                sandbox.GetLoggingManager().Info("default", $"successfully saved changes");
            }
            catch (Exception)
            {
                throw new IOException($"Failed to write to the file at {filePath}.");
            }
        }

        /// <summary>
        /// line is 1-based; every operation indexes readContent with line - 1.
        /// </summary>
        public void editText(ISandbox sandbox, string operation, string filePath, string fileType, int line, string value)
        {
            List<string> readContent = new List<string>();

            try
            {
                if (File.Exists(filePath))
                {
                    // ReadAllLines drops the line terminators, and WriteAllLines below adds
                    // Environment.NewLine after each line.
                    readContent = File.ReadAllLines(filePath).ToList();
                }
                else
                {
                    throw new FileNotFoundException($"Could not find a file at path {filePath}");

                }
            }
            catch
            {
                throw new IOException($"Failed to read file at {filePath}");
            }

            switch (operation)
            {
                case "add":
                    try
                    {
                        sandbox.GetLoggingManager().Info("default", $"Start to {operation} to the File");
                        readContent.Insert(line - 1, value);
                    }
                    catch (Exception e)
                    {
                        throw new Exception($"Failed to run operation {operation}. Exception message: \n {e.Message}");
                    }
                    break;

                case "overwrite":
                    try
                    {
                        sandbox.GetLoggingManager().Info("default", $"Start to {operation} the contents of the File");
                        var valueArray = value.Split('\n');
                        foreach (string str in valueArray)
                        {
                            readContent[line-1] = str;
                            line++;
                        }
                    }
                    catch (Exception e)
                    {
                        throw new Exception($"Failed to run operation {operation}. Exception message: \n {e.Message}");
                    }
                    break;

                case "delete":
                    try
                    {
                        sandbox.GetLoggingManager().Info("default", $"Start to {operation} from the File");
                        // Removes exactly one line; the lines after it move up by one.
                        readContent.RemoveAt(line - 1);
                    }
                    catch (Exception e)
                    {
                        throw new Exception($"Failed to run operation {operation}. Exception message: \n {e.Message}");
                    }
                    break;

                default:
                    throw new ArgumentException($"Operation {operation} is not a valid value!");
            }

            try
            {
                // The full list, edited or not, replaces the file's contents.
                File.WriteAllLines(filePath, readContent.ToArray());

                sandbox.GetLoggingManager().Info("default", $"successfully saved changes");
            }
            catch (Exception)
            {
                throw new IOException($"Failed to write to the file at {filePath}.");
            }
        }
    }



}
