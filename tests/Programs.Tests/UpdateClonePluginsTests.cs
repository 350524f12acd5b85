using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

public class UpdateClonePluginsTests
{
    static void Main(params string[] args) =>
        Assembly.Load("UpdateClonePlugins").GetType("UpdateClonePlugins.Program")
            .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args });

    // The key Program.cs writes, found by its own name under SOFTWARE\<maker>\<product>.
    static RegistryKey CloneKey()
    {
        using (var software = Registry.LocalMachine.OpenSubKey("SOFTWARE"))
            foreach (string maker in software.GetSubKeyNames())
                using (var m = software.OpenSubKey(maker))
                    foreach (string product in m.GetSubKeyNames())
                    {
                        var key = m.OpenSubKey(product + @"\UpdateClonePlugins");
                        if (key != null)
                            return key;
                    }
        return null;
    }

    [Fact]
    public void RegisterRecordsClonesAndUpdateCopiesTheStandardPluginOverThem()
    {
        // StandardPlugin's real build; the test project references it so that it is built first.
        string build = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(UpdateClonePluginsTests).Assembly.Location),
            "../../../../../StandardPlugin/src/bin/Debug/net48"));
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "de-DE"));
        File.Copy(Path.Combine(build, "StandardPlugin.dll"), Path.Combine(dir, "StandardPlugin.dll"));
        File.Copy(Path.Combine(build, "StandardPlugin.dll"), Path.Combine(dir, "ScanPlugin.dll"));
        File.Copy(typeof(UpdateClonePluginsTests).Assembly.Location, Path.Combine(dir, "OtherPlugin.dll"));
        File.WriteAllText(Path.Combine(dir, "de-DE", "StandardPlugin.resources.dll"), "res");

        Main(Path.GetTempPath(), "update"); // clears a key an earlier run may have left
        Main(dir + "\\");
        using (var key = CloneKey())
        {
            Assert.Equal(new[] { "Plugin1" }, key.GetValueNames());
            Assert.Equal(Path.Combine(dir, "ScanPlugin.dll"), key.GetValue("Plugin1"));
        }

        // The clone is loaded now: remove it rather than overwrite the mapped file, update writes it anew.
        File.Delete(Path.Combine(dir, "ScanPlugin.dll"));
        Main(dir, "UPDATE");
        Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "StandardPlugin.dll")), File.ReadAllBytes(Path.Combine(dir, "ScanPlugin.dll")));
        Assert.Equal("res", File.ReadAllText(Path.Combine(dir, "de-DE", "ScanPlugin.resources.dll")));
        Assert.Null(CloneKey());
        Directory.Delete(dir, true);
    }
}
