/*
 * Runs RegCntxtHndl.exe under Mono twice, first with an empty argument and then with "unregister",
 * and checks Mono's file-backed registry folders after each run to see that the class entry and
 * the all-files handler key appear and then go away.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class RegCntxtHndlTests
    {
        // Where Mono keeps HKEY_CLASSES_ROOT, in lower case.
        const string ClassesRoot = "/etc/mono/registry/ClassesRoot/";
        const string Clsid = "{6c1f4a52-8e3b-4d2a-9b7c-3f5e2d1a0b84}";

        [Fact]
        public void RegistersTheHandlerWithoutArgumentAndUnregistersWithOne()
        {
            Run.Mono("RegCntxtHndl.exe", "").WaitForExit();
            // Ends in the folder that holds the CLSID's InprocServer32 values, so the DLL name
            // must appear among them.
            Assert.Contains("SolrirelContextMenuHandler.dll", File.ReadAllText(ClassesRoot + "clsid/" + Clsid + "/inprocserver32/values.xml"));
            Assert.True(Directory.Exists(ClassesRoot + "*/shellex/contextmenuhandlers/" + Clsid));

            // WaitForExit before each check, because the assertions read folders that the run
            // writes.
            Run.Mono("RegCntxtHndl.exe", "unregister").WaitForExit();
            Assert.False(Directory.Exists(ClassesRoot + "clsid/" + Clsid));
            Assert.False(Directory.Exists(ClassesRoot + "*/shellex/contextmenuhandlers/" + Clsid));
        }
    }
}
