using System.Diagnostics;
using System.IO;
using Xunit;

namespace Suite.Tests
{
    // SSRegist runs as ScanSmart starts it, from bin/ beside ScanSmart.exe. With no licence component
    // (License.dll, signed) the licence manager does not start, and every request ends in its
    // LICENSE_ERR_NOLICENSE (8).
    public class SSRegistTests
    {
        static readonly string BinDir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(SSRegistTests).Assembly.Location), "..", "..", "..", "bin"));

        static int Run(string arguments)
        {
            var start = new ProcessStartInfo(Path.Combine(BinDir, "SSRegist.exe"), arguments) { UseShellExecute = false, WorkingDirectory = BinDir };
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void ActivationAndTrialAreRefusedWithoutTheLicenceComponent()
        {
            Assert.Equal(8, Run("/ACTIVATE: /DS: \"MIVOLIX DS-1\" /SS: \"X5E0001\" /SK: \"ABCD-EFGH-IJKL\""));
            Assert.Equal(8, Run("/TRIAL: /DS: \"MIVOLIX DS-1\" /SS: \"X5E0001\""));
        }

        [Fact]
        public void MissingArgumentsAnswerTwo()
        {
            Assert.Equal(2, Run("/ACTIVATE: /DS: \"MIVOLIX DS-1\" /SS: \"X5E0001\""));
            Assert.Equal(2, Run("/TRIAL: /DS: \"MIVOLIX DS-1\" /SS:"));
            Assert.Equal(2, Run("/DS: \"MIVOLIX DS-1\" /SS: \"X5E0001\""));
        }
    }
}
