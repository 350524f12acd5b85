/*
 * Provides the environment the plug-in tests run in. Each Host clears stale per-user registry
 * settings, starts a repository server on a free prefix, loads settings XML that points at it into
 * a new plug-in, shows a form with a filling panel and optionally connects. A timer polls the open
 * forms for message boxes, records their text and closes them, so modal calls return. Every test
 * body runs through Ui on one background STA thread that drains a queue, so all windows, timers
 * and the plug-in share one owning thread. WhenOpen and Raise let a test act on a dialog opened by
 * its next call and rethrow any failure from it afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using AlfrescoNetClient;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StandardPlugin.Tests
{
    /// <summary>
    /// Acts as the scanning host: a window with a panel for the plug-in, the plug-in logged in to
    /// a repository server stand-in, and message boxes closed (and their texts kept) as they open.
    /// </summary>
    sealed class Host : IDisposable
    {
        public readonly RepositoryServer.Server Server;
        public readonly string Url;
        public readonly StandardPlugin Plugin = new StandardPlugin();
        public readonly Form Form = new Form { Width = 420, Height = 560 };
        public readonly Panel Panel = new Panel { Dock = DockStyle.Fill };
        public readonly XmlElement Settings;
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// Ticks only while the creating thread pumps messages, as it does inside a message box's
        /// modal loop.
        /// </summary>
        readonly System.Windows.Forms.Timer boxCloser = new System.Windows.Forms.Timer { Interval = 50 };

        public Host(string password = "admin", bool connect = true)
        {
            ClearRegistry();
            string prefix = RepositoryServer.Server.FreePrefix();
            Server = new RepositoryServer.Server(prefix);
            Url = prefix.TrimEnd('/');
            XmlDocument doc = new XmlDocument();
            // The password argument goes into the password attribute; the user is always admin.
            doc.LoadXml("<settings><standard-plugin url='" + Url + "' user='admin' password='" + password + "'/></settings>");
            Settings = doc.DocumentElement;
            Plugin.LoadSettingsFromXml(Settings);
            boxCloser.Tick += (s, e) =>
            {
                // ToArray takes a snapshot first, because closing a box removes it from OpenForms
                // while the list is being enumerated.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                {
                    Messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                    f.Close();
                }
            };
            boxCloser.Start();
            Form.Controls.Add(Panel);
            Form.Show();
            // Passing connect false lets a test change settings before connecting.
            if (connect) Plugin.Connect();
        }

        /// <summary>A client of its own, to prepare and check the repository.</summary>
        public AlfrescoNet Client()
        {
            AlfrescoNet alf = new AlfrescoNet();
            alf.Connect(Url, "admin", "admin");
            alf.EndPoint = Url;
            return alf;
        }

        /// <summary>
        /// Holds only the first exception from any WhenOpen action until Raise rethrows it.
        /// </summary>
        Exception failure;

        /// <summary>Acts on a window of type T once it shows and is ready (a dialog opened by the next call).</summary>
        public void WhenOpen<T>(Action<T> act, Func<T, bool> ready = null) where T : Form
        {
            System.Windows.Forms.Timer wait = new System.Windows.Forms.Timer { Interval = 100 };
            wait.Tick += (s, e) =>
            {
                // Polls every 100 ms until a visible window of type T passes the ready test. Each
                // timer acts at most once, since it disposes itself before calling the action.
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (ready == null || ready(f)));
                if (form == null) return;
                wait.Dispose();
                // On failure the window is closed, so the modal call that opened it returns, and
                // the error is kept for Raise.
                try { act(form); }
                catch (Exception ex) { failure = failure ?? ex; form.Close(); }
            };
            wait.Start();
        }

        /// <summary>Throws what went wrong in a WhenOpen action.</summary>
        public void Raise()
        {
            // ExceptionDispatchInfo keeps the original stack trace rather than the one from this
            // throw.
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        }

        public void Dispose()
        {
            boxCloser.Dispose();
            Form.Dispose();
            Server.Dispose();
        }

        /// <summary>Removes the plug-in's keys SOFTWARE\&lt;maker&gt;\&lt;product&gt;\Standard that an earlier run left.</summary>
        public static void ClearRegistry()
        {
            // CreateSubKey opens SOFTWARE for writing and creates it if absent. DeleteSubKeyTree
            // with false skips products that have no Standard key.
            using (var software = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE"))
                foreach (string maker in software.GetSubKeyNames())
                    using (var m = software.OpenSubKey(maker, true))
                        foreach (string product in m.GetSubKeyNames())
                            m.DeleteSubKeyTree(product + @"\Standard", false);
        }

        public static T Find<T>(Control root, string name = null) where T : Control
        {
            // Searches depth-first: a control's children are searched before its later siblings,
            // so the first match in that order is returned, or null if there is none.
            foreach (Control c in root.Controls)
            {
                if (c is T && (name == null || c.Name == name)) return (T)c;
                T found = Find<T>(c, name);
                if (found != null) return found;
            }
            return null;
        }

        public static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>A one-page A4 PDF, turned by the given rotation.</summary>
        public static string Pdf(string name, int rotation = 0)
        {
            string path = Path.Combine(Temp(), name);
            using (PdfDocumentBuilder builder = new PdfDocumentBuilder())
            {
                PdfPageBuilder page = builder.AddPage(PageSize.A4);
                // Font size 10 keeps this text out of the size-20 filter that the stamp checks
                // apply.
                page.AddText("page", 10, new PdfPoint(300, 400), builder.AddStandard14Font(Standard14Font.Helvetica));
                page.SetRotation(new PageRotationDegrees(rotation));
                File.WriteAllBytes(path, builder.Build());
            }
            return path;
        }

        public static string Temp()
        {
            // One fixed folder shared by all tests, so files with the same name overwrite each
            // other between tests.
            string dir = Path.Combine(Path.GetTempPath(), "StandardPluginTests");
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Queue of test bodies for the UI thread; it is static, so one thread serves every Host.
        /// </summary>
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static Host()
        {
            // Background, so a hung body does not keep the test process alive; STA, because
            // WinForms windows and dialogs need it.
            Thread ui = new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
        }

        /// <summary>Runs the test body on the one thread that owns every window.</summary>
        public static void Ui(Action body)
        {
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            work.Add(() => { try { body(); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
            // Waits up to 180 seconds. On a timeout the body is still running on the UI thread,
            // and later queued bodies wait behind it.
            if (!done.Wait(180000)) throw new TimeoutException("UI thread hangs");
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
