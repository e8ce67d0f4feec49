using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The static constructor runs once per process, so each case runs the host stand-in with mono in a fresh folder.
public class SubassemblyTests : IDisposable {
    readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    readonly string template, proxy;

    public SubassemblyTests() {
        // The configuration folder's name is reused to reach the host's output for the same
        // configuration under net48.
        DirectoryInfo build = new DirectoryInfo(AppContext.BaseDirectory).Parent;
        string host = Path.Combine(build.Parent.Parent.Parent.FullName, "stubs/Host/bin", build.Name, "net48");
        Directory.CreateDirectory(dir);
        foreach (string file in new[] { "Host.exe", "RoadRehabilitation_OTx2017.dll", "ProxyDllTemplate.tpl" }) {
            File.Copy(Path.Combine(host, file), Path.Combine(dir, file));
        }
        template = Path.Combine(dir, "ProxyDllTemplate.tpl");
        proxy = Path.Combine(dir, "70c7cce45454478f8654eefe70ee7ea6_Proxy.dll");
    }

    public void Dispose() {
        Directory.Delete(dir, true);
    }

    (int code, string output) Run() {
        Process process = Process.Start(new ProcessStartInfo("mono", "Host.exe") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true });
        // Both streams are joined, so assertions find text whichever stream it was written to.
        string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output);
    }

    static void AssertFourCalls((int code, string output) run) {
        Assert.Equal(0, run.code);
        foreach (string call in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" }) {
            // Each forwarded call must print its name followed by this exact fixed text.
            Assert.Contains(call + " RoadRehabilitation_OTx2017 70c7cce45454478f8654eefe70ee7ea6 12.0.842.0", run.output);
        }
    }

    void ChangeTemplate(string from, string to, int minutesAfterProxy) {
        File.WriteAllText(template, File.ReadAllText(template).Replace(from, to));
        // The write time is set relative to the proxy's, so +1 makes the template newer and -1
        // older, with no dependence on clock timing.
        File.SetLastWriteTime(template, File.GetLastWriteTime(proxy).AddMinutes(minutesAfterProxy));
    }

    [Fact]
    public void FirstUseBuildsTheProxyAndForwardsTheFourCalls() {
        AssertFourCalls(Run());
        Assert.True(File.Exists(proxy));
    }

    [Fact]
    public void ProxyIsRebuiltOnlyWhenTheTemplateIsNewer() {
        Run();
        ChangeTemplate("Say(\"Draw\")", "Say(\"Redrawn\")", 1);
        Assert.Contains("Redrawn RoadRehabilitation_OTx2017", Run().output);
        // The template is now older than the rebuilt proxy, so the "Redrawn" proxy must be kept
        // and "Stale" never compiled.
        ChangeTemplate("Redrawn", "Stale", -1);
        (int code, string output) run = Run();
        Assert.Contains("Redrawn RoadRehabilitation_OTx2017", run.output);
        Assert.DoesNotContain("Stale", run.output);
    }

    [Fact]
    public void PresentProxyIsUsedWithoutTheTemplate() {
        Run();
        // With the proxy already built, deleting the template shows the proxy is loaded without
        // it.
        File.Delete(template);
        AssertFourCalls(Run());
    }

    [Fact]
    public void FailedCompileCarriesTheCompilerErrors() {
        // Dropping the semicolon forces a C# compile error, CS1002. The last check requires the
        // error text itself, not the collection's type name.
        File.WriteAllText(template, File.ReadAllText(template).Replace("Say(\"Draw\");", "Say(\"Draw\")"));
        (int code, string output) run = Run();
        Assert.NotEqual(0, run.code);
        Assert.Contains("CS1002", run.output);
        Assert.DoesNotContain("CompilerErrorCollection", run.output);
    }
}
