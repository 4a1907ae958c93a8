/*
 * Joins several XML files into one text file and keeps a dated copy of the result. Run reads the
 * base file, then appends the second path: either its raw text, or, when it is a directory, each
 * file in it, newest first. Each directory file passes through Dos2Unix, RemoveXMLHeader, convert
 * and ReadEntityId, and is appended only if its entityID has not already been seen. The joined
 * text replaces the base file, which is then copied into the backup folder.
 */
using System;
using System.IO;
using File = System.IO.File;
using System.Text;
using System.Xml;
using LoggingManager = Mivavia.Logging.Manager;
using Mivavia.Taskrunner.Plugin.V1;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Mivavia.Fio;
using Mivavia.Logging;

namespace PluginMerge
{
    public class Merge
    {
        public void Run(ISandbox sandbox, ITree parameter)
        {
            LoggingManager logging = sandbox.GetLoggingManager();
            ITree config = sandbox.GetVariable("config");
            logging.AddChannel("merge");
            logging.AddChannelObserver("merge", new DefaultObserverStdout());
            logging.Info("merge", config.Map.ToString());
            logging.Info("merge", "Read file1 and file2");
            var file1 = (string)parameter.GetElement("file1");
            var file2 = (string)parameter.GetElement("file2");
            var backup = (string)parameter.GetElement("backupPath");
            if (!Directory.Exists(backup))
            {
                Directory.CreateDirectory(backup);
            }
            //Read file 1
            string str = File.ReadAllText(file1);
            FileAttributes attr = File.GetAttributes(file2);
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append(str);
            // Holds the entityIDs added so far. Since the files are sorted newest first, the
            // newest file wins when two share an entityID.
            List<string> entityIDList = new List<string>();
            if (attr.HasFlag(FileAttributes.Directory))
            {
                logging.Debug1("merge", "file2 is directory");
                DirectoryInfo d = new DirectoryInfo(file2);
                // Takes only the files directly inside the directory, not those in subfolders.
                List<FileInfo> fileList = new List<FileInfo>(d.GetFiles());
                fileList.Sort(new Sorter());
                foreach (FileInfo fi in fileList)
                {
                    Console.WriteLine("Filename: " + fi.Name + " Date: " + fi.CreationTime);
                }
                //read file 2,3,4...
                if (fileList.Count > 0)
                {
                    foreach (FileInfo fi in fileList)
                    {
                        string activeFile = fi.FullName;
                        // Rewrites the source file on disk itself, before it is parsed.
                        Dos2Unix(activeFile);
                        XmlDocument activefilenoHeader = RemoveXMLHeader(activeFile);
                        XDocument xdoc = convert(activefilenoHeader);
                        string EntityID = ReadEntityId(xdoc);
                        logging.Debug1("merge", "entityID: " + EntityID + " in file " + activeFile);
                        if (!entityIDList.Contains(EntityID))
                        {
                            entityIDList.Add(EntityID);
                            // The document has no declaration any more, so it is saved to a
                            // temporary file and read back as text. That file is deleted once its
                            // text has been appended.
                            activefilenoHeader.Save(activeFile + "_toMerge");
                            string output = File.ReadAllText(activeFile + "_toMerge");
                            //Some IDP-Metadata not all start with </EntitiesDescriptor> -> Had to add the \n
                            strBuilder.Append("\n");
                            strBuilder.Append(output);
                            File.Delete(activeFile + "_toMerge");
                        }
                        else
                        {
                            logging.Warning("merge", "found double entityID in " + activeFile);
                        }
                    }
                }
                else
                {
                    logging.Error("merge", "No files found in active directory");
                }
            }
            else
            {
                //Only one High-Level-Element
                logging.Debug1("merge", "file2 is file");
                // A single file is appended as raw text, without line-ending conversion,
                // declaration removal or an entityID check.
                string output = File.ReadAllText(file2);
                strBuilder.Append("\n");
                strBuilder.Append(output);
            }
            logging.Info("merge", "create merged xml file");

            //Create Output Text File
            StreamWriter strWriter = File.CreateText(file1);
            // Overwrites the base file that was read at the start. WriteLine adds one trailing
            // newline.
            strWriter.WriteLine(strBuilder.ToString());
            strWriter.Close();

            //Create Backup file
            File.Copy(file1, Path.Combine(backup, "backup_" + Path.GetFileName(file1) + "_" + DateTime.Today.ToString("yyyy-MM-dd")), true);
            logging.Info("merge", "created backup file");

        }

        public XmlDocument RemoveXMLHeader(string activeFile)
        {
            //read file 2_x into xmldocument using XmlDocument.Load()
            XmlDocument doc = new XmlDocument();
            doc.Load(activeFile);
            //remove first element, which is the xml head (<xml ..>) to combine all xml files into one big xml file
            if (doc.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
            {
                // Without this removal, each appended file would carry its own XML declaration
                // into the middle of the merged text.
                doc.RemoveChild(doc.FirstChild);
            }

            return doc;
        }

        //read XmlDocument into XDocument using XNodeReader; XmlDocument is Converted via System.Xml.XNodeReader to XDocument
        public XDocument convert(XmlDocument xmldoc)
        {
            using (XmlNodeReader nodeReader = new XmlNodeReader(xmldoc))
            {
                // Moves the reader past the declaration and whitespace to the first element, so
                // XDocument.Load starts at the root.
                nodeReader.MoveToContent();
                return XDocument.Load(nodeReader);
            }
        }

        //get EntityID from XML
        public string ReadEntityId(XDocument doc)
        {
            var queryRootName = doc.Elements();
            XName rootName = null;
            // An XDocument has at most one root element, so this loop leaves rootName as that
            // root's name, or null when there is none.
            foreach (XElement root in queryRootName)
            {
                rootName = root.Name;
                Console.WriteLine(root.Name.ToString());
            }
            if (rootName != null && doc.Element(rootName) != null)
            {
                IEnumerable<XElement> attributes = doc.Elements();
                foreach (var attribute in attributes)
                {
                    Console.WriteLine(attribute.ToString());
                }

                // Reads the entityID attribute on the root element, for example entityID="x" on an
                // EntitiesDescriptor root.
                return doc.Element(rootName).Attribute("entityID").Value;
            }
            throw new Exception("EntityID could not be read.");

        }

        /// <summary>
        /// Deletes each CR byte that comes directly before an LF byte, writing the file back in
        /// place.
        /// </summary>
        private void Dos2Unix(string fileName)
        {
            byte[] array = File.ReadAllBytes(fileName);
            using (var stream = File.OpenWrite(fileName))
            {
                var binaryWriter = new BinaryWriter(stream);
                var start = 0;
                var searchFrom = 0;
                int index;
                do
                {
                    index = Array.IndexOf(array, (byte)0xD, searchFrom);
                    // A lone CR, or a CR as the last byte, is left as it is. For the bytes a CR LF
                    // b, the code writes "a", then sets start to the LF, which gives a LF b.
                    if (index >= 0 && index + 1 < array.Length && array[index + 1] == 0xA)
                    {
                        binaryWriter.Write(array, start, index - start);
                        start = index + 1;
                    }
                    searchFrom = index + 1;
                } while (index >= 0);

                binaryWriter.Write(array, start, array.Length - start);
                // OpenWrite does not shorten an existing file, so the leftover tail past the
                // shorter output is cut off here.
                stream.SetLength(stream.Position);
            }
        }
    }
    
    class Sorter : IComparer<FileInfo>
    {
        public int Compare(FileInfo x, FileInfo y)
        {
            // The arguments are swapped, so the list is ordered newest creation time first.
            return y.CreationTime.CompareTo(x.CreationTime);
        }
    }
}
