using System;
using System.Text;

namespace Mivavia.Logging
{
    /// <summary>
    /// An observer that writes formatted log messages to the standard output.
    /// </summary>
    public class DefaultObserverStdout : IChannelObserver
    {
        private string name = "DefaultObserverStdout";

        public void Trigger(Fio.ITree message, LoggingLevel level)
        {
            // The timestamp is 19 characters, wider than the 15-column field, so it is never
            // padded; "Info:" is padded to 10 columns.
            string formatted = string.Format("{0, -15} {1, -10} {2}", DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss"), level.ToString() + ":", message.GetElement("message"));

            Console.Out.WriteLine(formatted);
        }

        public string GetName()
        {
            return name;
        }
    }

    /// <summary>
    /// An observer that writes log messages in the json template form to the standard output.
    /// </summary>
    public class DefaultObserverJsonStdout : IChannelObserver
    {
        private string name = "DefaultObserverJsonStdout";


        public void Trigger(Fio.ITree message, LoggingLevel level)
        {
            var file = new Fio.File();
            // These keys are written into the caller's tree, which the channel hands to every
            // observer, so observers after this one also see LogLevel and Time.
            message.SetElement("LogLevel", level);
            message.SetElement("Time", DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss"));
            // The writer was bound to file.Tree in the File constructor, so replacing that tree's
            // Map is what makes it serialize this message.
            file.Tree.Map = message.Map;
            byte[] bytes = file.Writer.Serialize("json");
            // On .NET 5 Encoding.Default is UTF-8.
            Console.WriteLine(Encoding.Default.GetString(bytes));
        }

        public string GetName()
        {
            return this.name;
        }
    }

    /// <summary>
    /// An observer that writes formatted log messages to the standard error output.
    /// </summary>
    public class DefaultObserverStderr : IChannelObserver
    {
        private string name = "DefaultObserverStderr";

        public void Trigger(Fio.ITree message, LoggingLevel level)
        {
            string formatted = string.Format("{0, -15} {1, -10} {2}", DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss"), level.ToString() + ":", message.GetElement("message"));

            Console.Error.WriteLine(formatted);
        }

        public string GetName()
        {
            return name;
        }
    }

    /// <summary>
    /// An observer for user facing output. Depending on the log level the message is written plain or formatted.
    /// </summary>
    public class DefaultObserverUserOutput : IChannelObserver
    {
        private string name = "DefaultObserverUserOutput";

        public void Trigger(Fio.ITree message, LoggingLevel level)
        {
            string formatted;
            // If the message is one of the log levels where we need to have specific formatting.
            if (level >= LoggingLevel.Debug1)
            {
                // Width 20 leaves one space after the 19-character timestamp.
                formatted = string.Format("{0, -20} {1, -10} {2}", DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss"), level.ToString() + ":", message.GetElement("message"));
            }
            else
            {
                formatted = message.GetElement("message");
            }

            Console.WriteLine(formatted);
        }

        public string GetName()
        {
            return name;
        }
    }

    /// <summary>
    /// A ouput logger which formatts the outpu to a flat json template. THis is generated json
    /// and can not be changed.
    /// </summary>
    public class DefaultObserverJsonFile : IChannelObserver
    {
        private string filePath = string.Empty;
        /// <summary>
        /// All instances share this name, so a channel accepts only one file observer regardless of
        /// its path.
        /// </summary>
        private string name = "DefaultObserverJsonFile";

        /// <summary>
        /// Constructor for the output. Needs to have a file path to where the messges are written. 
        /// </summary>
        /// <param name="filePath">the file path to where the messages are appended.</param>
        public DefaultObserverJsonFile(string filePath)
        {
            this.filePath = filePath;
        }

        public void Trigger(Fio.ITree message, LoggingLevel level)
        {
            var file = new Fio.File();
            message.SetElement("LogLevel", level);
            message.SetElement("Time", DateTime.Now.ToString("yyyy-MM-dd HH':'mm':'ss"));
            file.Tree.Map = message.Map;
            byte[] bytes = file.Writer.Serialize("json");
            // Each call appends one serialized message and creates the file if it does not exist.
            System.IO.File.AppendAllText(filePath, Encoding.Default.GetString(bytes) + "\n");
        }

        public string GetName()
        {
            return this.name;
        }
    }


}
