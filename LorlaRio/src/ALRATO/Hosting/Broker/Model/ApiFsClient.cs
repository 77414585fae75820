using System.Collections.Generic;

namespace ALRATO.Hosting.Broker.Model
{
    public class ApiFsClient
    {
        /// <summary>
        /// Reads each setting by its key in <see cref="ApiFsClientKeys"/> from the launch parameters
        /// (URI query or JSON file); a missing key leaves the setting empty or false.
        /// </summary>
        public ApiFsClient(Dictionary<string, string> args)
        {
            Args = args ?? new Dictionary<string, string>();
            Title = Value(ApiFsClientKeys.Title);
            Broker = Value(ApiFsClientKeys.Broker);
            Language = Value(ApiFsClientKeys.Language);
            Theme = Value(ApiFsClientKeys.Theme);
            LookAndFeel = Value(ApiFsClientKeys.LookAndFeel);
            NoDomainAuth = Flag(ApiFsClientKeys.NoDomainAuth);
            Support = Flag(ApiFsClientKeys.Support);
        }

        private string Value(string key) => Args.TryGetValue(key, out var value) ? value : null;

        private bool Flag(string key) => Value(key) == "1" || bool.TryParse(Value(key), out var flag) && flag;

        /// <summary>
        /// All launch parameters; from 4.8 on they are handed on to the client as key=value.
        /// </summary>
        public Dictionary<string, string> Args { get; }

        /// <summary>
        /// Title, broker and appearance settings for the client, all held as plain strings.
        /// </summary>
        public string Title { get; set; }
        public string Broker { get; set; }
        public string Language { get; set; }
        public string Theme { get; set; }
        public string LookAndFeel { get; set; }

        public bool NoDomainAuth { get; set; }

        public bool Support { get; set; }
    }
}
