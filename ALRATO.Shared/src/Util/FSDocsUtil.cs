using System;
using System.Diagnostics;

namespace ALRATO.Shared.Util
{
    public static class FSDocsUtil
    {
        public static Uri MainUri { get; } = new Uri("https://helpdocs.example/docs/");

        private static Uri _versionUri;
        public static Uri VersionUri
        {
            get
            {
                if (_versionUri == null)
                {
                    var version = VersionUtilities.GetAssemblyVersion();

                    // A Preview description takes precedence over EnableInternalFeatures. Example
                    // for version 4.2: v4.2/, v4.2.preview/ or v4.2.pre/.
                    var hint = VersionUtilities.GetAssemblyDescription() == VersionUtilities.PREVIEW
                        ? ".preview"
                        : string.Equals(System.Configuration.ConfigurationManager.AppSettings["EnableInternalFeatures"], "true", StringComparison.OrdinalIgnoreCase)
                            ? ".pre"
                            : "";

                    // The trailing slash keeps relative help URLs under the version folder instead
                    // of replacing its last segment. The value is computed once, so later
                    // configuration changes are not picked up.
                    _versionUri = new Uri(MainUri, string.Format("v{0}.{1}{2}/", version.Major, version.Minor, hint));
                }
                return _versionUri;
            }
        }

        public static void OpenOnlineHelp(string relativeHelpUrl)
        {
            // {major}, {minor} and {build} are filled from this assembly's version, e.g.
            // x/{major}.{minor}/y becomes x/4.2/y. A URL starting with '/' resolves against the
            // host root, not the version folder.
            if (relativeHelpUrl != null && relativeHelpUrl.IndexOf('{') >= 0)
            {
                Version version = VersionUtilities.GetAssemblyVersion();
                relativeHelpUrl = relativeHelpUrl
                    .Replace("{major}", version.Major.ToString())
                    .Replace("{minor}", version.Minor.ToString())
                    .Replace("{build}", version.Build.ToString());
            }

            // open default browser
            Process.Start(new Uri(VersionUri, relativeHelpUrl).ToString());
        }

        /// <summary>
        /// Öffnet die OnlineHilfe im Standard-Browser.
        /// </summary>
        public static void OpenOnlineHelp(HelpTopic topic)
        {
            OpenOnlineHelp(topic.RelativeUrl);
        }
    }
}
