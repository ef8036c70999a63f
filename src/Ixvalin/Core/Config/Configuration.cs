/*
 * Wraps the app's loaded settings in three read-only sections, App, Server and Path, built once
 * from the source's Default instance on first access. Each section keeps a reference to the same
 * source and reads through it on every property access, so no value is copied at construction.
 */
using Source = IxvaLin.App.Config.Configuration;
using Language = IxvaLin.Core.Data.Language;

namespace IxvaLin.Core.Config
{
    /// <summary>
    /// The app's settings by section, as the code reads them; the values are those of
    /// <see cref="IxvaLin.App.Config.Configuration"/>, read from the "configuration" text asset.
    /// </summary>
    public sealed class Configuration
    {
        private static Configuration _default;

        /// <summary>
        /// Private, so Default is the only way to get an instance; all three sections share the one
        /// source passed here.
        /// </summary>
        private Configuration(Source source)
        {
            App = new AppSection(source);
            Server = new ServerSection(source);
            Path = new PathSection(source);
        }

        public static Configuration Default
        {
            // Built lazily: the first read creates the instance from Source.Default and stores it
            // in _default, and later reads return that same object.
            get { return _default ?? (_default = new Configuration(Source.Default)); }
        }

        public AppSection App { get; private set; }

        public ServerSection Server { get; private set; }

        public PathSection Path { get; private set; }

        public sealed class AppSection
        {
            private readonly Source _source;

            /// <summary>
            /// Internal, so only code of this assembly, such as the Configuration constructor, can
            /// create sections.
            /// </summary>
            internal AppSection(Source source)
            {
                _source = source;
            }

            public string WeChatID { get { return _source.WeChatID; } }

            public string WeiboID { get { return _source.WeiboID; } }

            /// <summary>URL of the server's resource list.</summary>
            public string ResourceLocation { get { return _source.FileListUrl; } }

            /// <summary>Absolute path of the local resource list.</summary>
            public string ResourceFileName { get { return _source.FileList; } }

            /// <summary>The folder downloaded resources are written to (see <see cref="PathSection.ToAbsolute"/>).</summary>
            public string DownLoadDirectory { get { return _source.ToAbsolute(string.Empty); } }

            public string DatabaseIndex { get { return _source.DatabaseIndex; } }

            public string Collection { get { return _source.Collection; } }

            public string VuforiaLicenseKey { get { return _source.VuforiaLicenseKey; } }

            public float DisposeDelay { get { return _source.DisposeDelay; } }

            public Language DefaultLanguage { get { return _source.DefaultLanguage; } }
        }

        public sealed class ServerSection
        {
            private readonly Source _source;

            internal ServerSection(Source source)
            {
                _source = source;
            }

            /// <summary>
            /// Server addresses, read from the source on each access like the App values.
            /// </summary>
            public string DataUrl { get { return _source.DataUrl; } }

            public string UniversalUrl { get { return _source.UniversalUrl; } }

            public string CrashReportUrl { get { return _source.CrashReportUrl; } }
        }

        public sealed class PathSection
        {
            private readonly Source _source;

            internal PathSection(Source source)
            {
                _source = source;
            }

            /// <summary>
            /// Passes the relative path straight to the source's ToAbsolute; App.DownLoadDirectory
            /// is this same call with an empty string.
            /// </summary>
            public string ToAbsolute(string relative)
            {
                return _source.ToAbsolute(relative);
            }
        }
    }
}
