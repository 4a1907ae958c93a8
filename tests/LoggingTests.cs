/*
 * Checks the logging manager's channels, level filtering, observer registration and JSON file
 * observer, all through the one shared Manager.Instance.
 */
using Mivavia.Fio;
using Mivavia.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// An observer that records the message field of each logged tree, under a name it is
        /// given.
        /// </summary>
        private class Recorder : IChannelObserver
        {
            private readonly string name;
            public List<string> Messages { get; } = new();
            public Recorder(string name) { this.name = name; }
            public string GetName() => name;
            public void Trigger(ITree message, LoggingLevel level) => Messages.Add((string)message.GetElement("message"));
        }

        /// <summary>
        /// Every test shares this singleton, so each test uses channel names of its own.
        /// </summary>
        private static readonly Manager Log = Manager.Instance;

        [Fact]
        public void ChannelsFilterByLevelAndUnknownNamesFallBackToDefault()
        {
            var recorder = new Recorder("levels");
            // With a Warning threshold, Info is dropped and Error passes.
            Log.AddChannel("levels", LoggingLevel.Warning);
            Log.AddChannelObserver("levels", recorder);
            Log.Info("levels", "dropped");
            Log.Error("levels", "kept");
            Assert.Equal(new[] { "kept" }, recorder.Messages);

            var fallback = new Recorder("fallback");
            Log.AddChannelObserver(Manager.channelDefault, fallback);
            // An unknown channel falls back to the default one. Contains is used because the
            // default channel is shared and may hold other messages.
            Log.Info("no-such-channel", "to default");
            Assert.Contains("to default", fallback.Messages);
        }

        [Fact]
        public void ObserversAreAddedOncePerNameAndAChannelWithoutThemStaysSilent()
        {
            Log.AddChannel("silent");
            // A channel with no observer takes messages without raising an error.
            Assert.Null(Record.Exception(() => Log.Error("silent", "nobody listens")));

            var first = new Recorder("same");
            var second = new Recorder("same");
            Log.AddChannel("twice");
            Log.AddChannelObserver("twice", first);
            // The second observer has the same name as the first, so it is not added and only
            // first gets the message.
            Log.AddChannelObserver("twice", second);
            Log.Info("twice", "once");
            Assert.Equal(new[] { "once" }, first.Messages);
            Assert.Empty(second.Messages);
        }

        [Fact]
        public void JsonFileObserverAppendsOneJsonMessagePerCall()
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "log.json");
            Log.AddChannel("json-file");
            // This observer appends one JSON object per message to the file.
            Log.AddChannelObserver("json-file", new DefaultObserverJsonFile(path));
            Log.Info("json-file", "one");
            Log.Warning("json-file", "two");

            // SupportMultipleContent lets the reader step through the back-to-back objects one at
            // a time.
            var reader = new JsonTextReader(new StringReader(System.IO.File.ReadAllText(path))) { SupportMultipleContent = true };
            var messages = new List<JObject>();
            while (reader.Read()) messages.Add(JObject.Load(reader));
            Assert.Equal(new[] { "one", "two" }, messages.Select(m => (string)m["message"]));
            // LogLevel holds the level as its integer value.
            Assert.Equal((int)LoggingLevel.Warning, (int)messages[1]["LogLevel"]);
        }
    }
}
