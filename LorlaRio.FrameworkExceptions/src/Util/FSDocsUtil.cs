using System;


namespace LorlaRio.FrameworkExceptions.Util
{
    /// <summary>
    /// Gives some global available filesystem utilities.
    /// </summary>
    public static class FSDocsUtil
    {
        /// <summary>
        /// The main URI of the online documentation.
        /// </summary>
        public static Uri MainUri { get; } = new Uri("https://docs.example/help/");

        private static Uri? _versionUri;
        /// <summary>
        /// Gets the uri of the current hosted version of the online documentation containing the current version data.
        /// </summary>
        public static Uri VersionUri
        {
            get
            {
                // Built once per process; a later change to the description or the app setting is
                // not seen.
                if (_versionUri is null)
                {
                    Version ver = VersionUtilities.GetAssemblyVersion();
                    // Preview takes priority over EnableInternalFeatures, so version 2.1 gives
                    // 'v2.1.preview/', 'v2.1.pre/' or 'v2.1/'.
                    string extension = VersionUtilities.GetAssemblyDescription() == VersionUtilities.PREVIEW ? ".preview" : (string.Equals(System.Configuration.ConfigurationManager.AppSettings["EnableInternalFeatures"], "true", StringComparison.OrdinalIgnoreCase) ? ".pre" : "");

                    // The trailing slash is needed so that relative help paths are appended to the
                    // version folder instead of replacing its last segment.
                    _versionUri = new Uri(MainUri, $"v{ver.Major}.{ver.Minor}{extension}/");
                }

                return _versionUri;
            }
        }

        /// <summary>
        /// Opens the fsdocs website with the specified <paramref name="relativeHelpUrl"/> using the system default method.
        /// </summary>
        /// <param name="relativeHelpUrl">The url part after the site root (<see cref="MainUri"/> and <see cref="VersionUri"/>) to open.</param>
        /// <remarks>
        /// Replaces version placeholder: <br />
        /// <c>{major}</c>       The major placeholder.<br />
        /// <c>{minor}</c>       The minor placeholder.<br />
        /// <c>{build}</c>       The build placeholder (In the current version it is the same as minor - until build is set to 'real' builds).<br />
        /// e.g. the topics url 'version/{major}.{minor}/guide.html' would become <c>version/2.1/guide.html</c> relative to <see cref="VersionUri"/>
        /// </remarks>
        public static void OpenOnlineHelp(string relativeHelpUrl)
        {
            // A null URL skips the replacement, and new Uri(VersionUri, null) then opens the
            // version root.
            if (relativeHelpUrl is not null && relativeHelpUrl.IndexOf('{') >= 0)
            {
                var version = VersionUtilities.GetAssemblyVersion();
                relativeHelpUrl = relativeHelpUrl.Replace("{major}", version.Major.ToString())
                    .Replace("{minor}", version.Minor.ToString())
                    .Replace("{build}", version.Minor.ToString());
            }

            // Process.Start with a URL opens it with the shell default handler, in this case the
            // browser.
            System.Diagnostics.Process.Start(new Uri(VersionUri, relativeHelpUrl).ToString());
        }

        /// <summary>
        /// Opens the fsdocs website with the specified topic with the current version online documentation using the system default method.
        /// </summary>
        /// <param name="topic">The topic to open.</param>
        public static void OpenOnlineHelp(HelpTopic topic)
        {
            OpenOnlineHelp(topic.RelativeUrl);
        }
    }
}
