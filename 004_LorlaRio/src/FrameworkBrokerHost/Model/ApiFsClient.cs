namespace LorlaRio.FrameworkBrokerHost.Model
{
    public class ApiFsClient
    {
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
