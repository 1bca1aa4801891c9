/*
 * Loads build and server settings once from an XML resource embedded in the assembly and exposes
 * them through the lazily created static Props instance. The first read of Props runs
 * LoadBuildProps. If loading fails, Props holds a default instance, so it never returns null. The
 * four revision fields combine into Version, and SaveBuildProps writes the current instance to
 * BuildProps.xml in the working directory.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using log4net;


namespace Ixledor
{
    public class BuildProps
    {
        /// <summary>
        /// XmlSerializer maps each public field to an XML element of the same name. VersionCheck
        /// joins the subdomain, base URL and file fields to build the update address.
        /// </summary>
        public string baseUrl;
        public string newsSub;
        public string newsFile;
        public string bannerSub;
        public string bannerFile;
        public string updatesSub;
        public string updatesFile;
        public string reportingSub;
        public string reportingConfigUpdate;
        public string webSub;
        public string dataSub;
        public string supportSub;
        public int thisMajorRev;
        public int thisMinorRev;
        public int thisBugFixRev;
        public int thisSVNRev;
        public bool thisSVNMods;
        public bool beta;

        private static string BUILDPROPS_FILENAME = "BuildProps.xml";
        /// <summary>
        /// Stays null until the first Props read, and after LoadBuildProps it is never null.
        /// </summary>
        private static BuildProps BuildPropsSingleton = null;

        public static BuildProps Props
        {
            get
            {
                if (BuildPropsSingleton == null)
                {
                    LoadBuildProps();
                }
                return BuildPropsSingleton;
            }
        }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor.
        /// </summary>
        public BuildProps() { }

        private static void LoadBuildProps()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(BuildProps));

                Assembly thisExe = Assembly.GetExecutingAssembly();
                // The resource name is "Ixledor." plus the file name. If no such resource exists,
                // the stream is null, the StreamReader constructor throws, and the catch installs
                // a default instance with null strings and zero numbers.
                Stream file = thisExe.GetManifestResourceStream("Ixledor." + BUILDPROPS_FILENAME);
                using StreamReader textReader = new StreamReader(file);

                BuildPropsSingleton = (BuildProps)serializer.Deserialize(textReader);
                if (BuildPropsSingleton == null) BuildPropsSingleton = new BuildProps();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                BuildPropsSingleton = new BuildProps();
            }
        }

        public static void SaveBuildProps()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(BuildProps));
                TextWriter textWriter = new StreamWriter(BUILDPROPS_FILENAME);
                serializer.Serialize(textWriter, Props);
                textWriter.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        public string FullVersionStr
        {
            get
            {
                return string.Format(
                    "{0}",
                    this.Version.ToString()
                    );
            }
        }

        public Version Version
        {
            get
            {
                // The major, minor, bug-fix and SVN fields become Major, Minor, Build and
                // Revision, so 1, 2, 3, 45 gives 1.2.3.45. A negative field makes the constructor
                // throw.
                return new Version(thisMajorRev, thisMinorRev, thisBugFixRev, thisSVNRev);
            }
        }
    }
}
