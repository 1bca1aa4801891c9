/*
 * Checks the build properties embedded in the program, their round trip through BuildProps.xml,
 * and what VersionCheck.GetCurrentVersion returns when the update server serves a version file and
 * when it does not. The last two tests need that server reachable through http_proxy.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace Ixledor.Tests
{
    /// <summary>
    /// The version check runs against stubs/update-server.py, reached through http_proxy
    /// (the README's test command starts it), which serves stubs/updates/.
    /// </summary>
    public class VersionTests
    {
        [Fact]
        public void PropsGivesTheEmbeddedVersion()
        {
            Assert.Equal(new Version(1, 0, 0, 0), BuildProps.Props.Version);
            Assert.Equal("1.0.0.0", BuildProps.Props.FullVersionStr);
            Assert.Equal("ixledor.example", BuildProps.Props.baseUrl);
        }

        [Fact]
        public void SaveBuildPropsWritesWhatReadsBack()
        {
            // SaveBuildProps writes to the working directory; deleting the file first means the
            // read below can only see what this call wrote.
            File.Delete("BuildProps.xml");
            BuildProps.SaveBuildProps();

            BuildProps saved;
            using (StreamReader reader = new StreamReader("BuildProps.xml"))
            {
                // Reading back with XmlSerializer shows that the saved file holds the same values
                // the program has in memory.
                saved = (BuildProps)new XmlSerializer(typeof(BuildProps)).Deserialize(reader);
            }
            Assert.Equal(BuildProps.Props.Version, saved.Version);
            Assert.Equal(BuildProps.Props.baseUrl, saved.baseUrl);
            Assert.Equal(BuildProps.Props.updatesSub, saved.updatesSub);
            Assert.Equal(BuildProps.Props.updatesFile, saved.updatesFile);
        }

        [Fact]
        public void GetCurrentVersionReadsTheServedFile()
        {
            VersionCheck.VersionInfo info = VersionCheck.GetCurrentVersion(3, "acme");

            Assert.NotNull(info);
            Assert.Equal(new Version(1, 1, 2, 40), info.version);
            Assert.Equal("Ixledor 1.1 is out: faster multipath dispatch.", info.message);
            Assert.Equal("http://www.ixledor.example/download/ixledor-1.1.2.40.exe", info.url);
        }

        [Fact]
        public void GetCurrentVersionGivesNullWhenTheServerHasNoFile()
        {
            string updatesFile = BuildProps.Props.updatesFile;
            // Props is shared static state, so pointing it at a file the server lacks must be
            // undone in finally even when the assert fails.
            BuildProps.Props.updatesFile = "missing.txt";
            try
            {
                Assert.Null(VersionCheck.GetCurrentVersion());
            }
            finally
            {
                BuildProps.Props.updatesFile = updatesFile;
            }
        }
    }
}
