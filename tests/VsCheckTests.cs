/*
 * Checks IsVsClosed by running a copy of /bin/sleep named devenv, so a devenv process exists for
 * up to 30 seconds. The assembly attribute turns off parallel runs for all tests, since they share
 * environment variables, the registry and Vars.
 */
using GrapeCity.Installers.VelteNorCleaner.Operations;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GrapeCity.Installers.VelteNorCleaner.Tests
{
    public class VsCheckTests
    {
        [Fact]
        public void IsVsClosedIsFalseWhileDevenvRuns()
        {
            string devenv = Path.Combine(Path.GetTempPath(), "devenv");
            File.Copy("/bin/sleep", devenv, true);
            using (Process process = Process.Start(devenv, "30"))
            {
                try
                {
                    Assert.False(MiscOps.IsVsClosed());
                }
                finally
                {
                    process.Kill();
                    process.WaitForExit();
                    File.Delete(devenv);
                }
            }
            // After Kill and WaitForExit no devenv runs, so the check must turn true.
            Assert.True(MiscOps.IsVsClosed());
        }
    }
}
