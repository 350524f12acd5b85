/*
 * Drives the clone form through reflection: it fills private text boxes, invokes the private Clone
 * click handler and reads the text of the message box that follows. It then checks which plugin
 * files were copied into a scratch folder. The message box is modal, so a timer started before the
 * click finds the open box, records its caption and text, and closes it, which lets the handler
 * return. Each test builds its own folder holding a dummy StandardPlugin DLL, icon and German
 * resource file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using CloneIfrescoPlugin;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CloneFormTests
{
    /// <summary>
    /// Covers public and non-public instance members, since the form's text boxes, click handler
    /// and the box's text field are private.
    /// </summary>
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    static string Res(string name) =>
        new ResourceManager("CloneIfrescoPlugin.Properties.Resources", typeof(CloneForm).Assembly).GetString(name);

    static void Set(CloneForm form, string field, string text) =>
        ((TextBox)typeof(CloneForm).GetField(field, Any).GetValue(form)).Text = text;

    // Presses Clone and returns the text of the message box it shows, closing the box from a timer.
    static string Clone(CloneForm form)
    {
        string shown = null, title = null;
        // The timer ticks on this thread's message loop, which the modal box keeps pumping while
        // the handler waits. Fifty milliseconds is only the polling interval.
        using (var timer = new Timer { Interval = 50 })
        {
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms)
                    if (box != form)
                    {
                        title = box.Text;
                        shown = (string)box.GetType().GetField("msgbox_text", Any).GetValue(box);
                        box.Close();
                        break;
                    }
            };
            timer.Start();
            typeof(CloneForm).GetMethod("btnClone_Click", Any).Invoke(form, new object[] { null, EventArgs.Empty });
        }
        // The box's caption must equal the form's title.
        Assert.Equal(form.Text, title);
        return shown;
    }

    static string Folder()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "de-DE"));
        File.WriteAllText(Path.Combine(dir, "StandardPlugin.dll"), "dll");
        File.WriteAllText(Path.Combine(dir, "StandardPlugin.png"), "png");
        File.WriteAllText(Path.Combine(dir, "de-DE", "StandardPlugin.resources.dll"), "res");
        return dir;
    }

    [Fact]
    public void CloneCopiesDllIconAndGermanResources()
    {
        string dir = Folder();
        using (var form = new CloneForm())
        {
            Assert.NotEqual("", form.Text);
            Set(form, "txtIfrescoProfilerPath", dir);
            // A name containing a slash gives files named MyScanPlugin: the slash is dropped and
            // Plugin is appended.
            Set(form, "txtCloneName", "My/Scan");
            Assert.Equal("MyScanPlugin " + Res("successCreated"), Clone(form));
            Assert.Equal("dll", File.ReadAllText(Path.Combine(dir, "MyScanPlugin.dll")));
            Assert.Equal("png", File.ReadAllText(Path.Combine(dir, "MyScanPlugin.png")));
            Assert.Equal("res", File.ReadAllText(Path.Combine(dir, "de-DE", "MyScanPlugin.resources.dll")));

            string icon = Path.Combine(dir, "own.png");
            File.WriteAllText(icon, "own");
            Set(form, "txtCloneName", "Other");
            // When an icon is given, it replaces the copied StandardPlugin.png in the clone.
            Set(form, "txtCloneIcon", icon);
            Assert.Equal("OtherPlugin " + Res("successCreated"), Clone(form));
            Assert.Equal("own", File.ReadAllText(Path.Combine(dir, "OtherPlugin.png")));
        }
        Directory.Delete(dir, true);
    }

    [Theory]
    [InlineData("missing", "Scan", "ifrescoProfilerNotExists")]
    [InlineData("de-DE", "Scan", "ifrescoProfilerNotExists")]
    [InlineData("", "", "pluginNameEmpty")]
    [InlineData("", "//", "pluginNameEmpty")]
    [InlineData("", "Standard", "pluginNameExists")]
    public void CloneRefusesAndCopiesNothing(string sub, string name, string message)
    {
        string dir = Folder();
        using (var form = new CloneForm())
        {
            Set(form, "txtIfrescoProfilerPath", Path.Combine(dir, sub));
            Set(form, "txtCloneName", name);
            Assert.Equal(Res(message), Clone(form));
        }
        // Folder writes exactly three files, so a count of three shows that the refused clone
        // copied nothing.
        Assert.Equal(3, Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Length);
        Directory.Delete(dir, true);
    }
}
