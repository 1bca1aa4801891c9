/*
 * Asks an update server for the newest released version. GetCurrentVersion builds a query URL from
 * the BuildProps server fields, the running version, the OS details and optional release and brand
 * values. GetCurrentVersionFrom then downloads a plain-text reply of "Key|value" lines and parses
 * it into a VersionInfo. The overloads only fill the missing arguments with null. Any network or
 * parse failure is logged and yields null, so callers must check the result.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

using log4net;

using Ixledor;


namespace Ixledor
{
    public class VersionCheck
    {
        /// <summary>
        /// Holds the parsed reply: the offered version, a message text and a download URL. Keys
        /// missing from the reply leave zero version parts or empty strings.
        /// </summary>
        public class VersionInfo
        {
            public Version version;
            public string message;
            public string url;
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(VersionCheck));

        public static VersionInfo GetCurrentVersion(int? release, string urlMod)
        {
            Version version = BuildProps.Props.Version;
            string updateFile = "http://" + BuildProps.Props.updatesSub + "." + BuildProps.Props.baseUrl + "/" + BuildProps.Props.updatesFile;
            updateFile += string.Format("?maj={0}&min={1}&bug={2}&rev={3}", version.Major, version.Minor, version.Build, version.Revision);
            // Only the first matching OS check adds a parameter. If none of the four match, no
            // osPlatform parameter is sent.
            if (Ixledor.Library.OS.IsXP())
            {
                updateFile += "&osPlatform=xp";
            }
            else if (Ixledor.Library.OS.IsVista())
            {
                updateFile += "&osPlatform=vista";
            }
            else if (Ixledor.Library.OS.IsWin7())
            {
                updateFile += "&osPlatform=win7";
            }
            else if (Ixledor.Library.OS.IsWin8())
            {
                updateFile += "&osPlatform=win8";
            }

            updateFile += "&osServicePack=" + Ixledor.Library.OS.ServicePackVersion();
            updateFile += "&osVersion=" + Ixledor.Library.OS.Version();

            // The release and brand parameters are added only when a release is given and urlMod
            // is non-empty.
            updateFile += (release == null ? ("") : ("&rel=" + release.Value));

            updateFile += string.IsNullOrEmpty(urlMod) ? ("") : ("&brand=" + urlMod);

            return GetCurrentVersionFrom(updateFile);
        }
        public static VersionInfo GetCurrentVersion(int release)
        {
            return GetCurrentVersion(release, null);
        }
        public static VersionInfo GetCurrentVersion(string urlMod)
        {
            return GetCurrentVersion(null, urlMod);
        }
        public static VersionInfo GetCurrentVersion()
        {
            return GetCurrentVersion(null, null);
        }

        private static VersionInfo GetCurrentVersionFrom(string url)
        {
            try
            {
                log.Debug(string.Format("Connecting to {0}", url));
                Uri updateURL = new Uri(url);
                WebRequest FileRequest = WebRequest.Create(updateURL);
                // The timeout is in milliseconds, so GetResponse gives up after 15 seconds.
                FileRequest.Timeout = 15000;

                // These defaults remain when the reply omits a key, so an empty reply yields
                // version 0.0.0.0.
                int major = 0;
                int minor = 0;
                int bug = 0;
                int svn = 0;

                string message = "";
                string downloadURL = "";

                using (Stream updateStream = FileRequest.GetResponse().GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(updateStream))
                    {
                        string thisLine;
                        while (!reader.EndOfStream && (thisLine = reader.ReadLine()) != null)
                        {
                            // A count of 2 splits only at the first '|', so "Message|a|b" keeps
                            // "a|b" as the message.
                            string[] splitLine = thisLine.Split("|".ToCharArray(), 2);
                            // Unrecognised keys are ignored. A recognised key without a '|' or
                            // with a non-numeric version part throws, and the catch turns the
                            // whole result into null.
                            switch (splitLine[0])
                            {
                                case "Message":
                                    message = splitLine[1].Trim();
                                    break;
                                case "VersionMajor":
                                    major = Convert.ToInt32(splitLine[1].Trim());
                                    break;
                                case "VersionMinor":
                                    minor = Convert.ToInt32(splitLine[1].Trim());
                                    break;
                                case "VersionBuild":
                                    bug = Convert.ToInt32(splitLine[1].Trim());
                                    break;
                                case "VersionRevision":
                                    svn = Convert.ToInt32(splitLine[1].Trim());
                                    break;
                                case "DownloadURL":
                                    downloadURL = splitLine[1].Trim();
                                    break;
                            }
                        }
                    }
                }
                FileRequest.GetResponse().Close();
                Version updateVersion = new Version(major, minor, bug, svn);

                return new VersionInfo() { version = updateVersion, message = message, url = downloadURL };
            }
            catch (Exception ex)
            {
                // Every exception, from building the Uri through parsing, ends here, and the
                // method returns null.
                log.Error("could not grab current online version", ex);
            }
            return null;
        }
    }
}
