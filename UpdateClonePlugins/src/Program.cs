using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Reflection;

namespace UpdateClonePlugins {
	static class Program {
		/// <summary>
		/// Der Haupteinstiegspunkt für die Anwendung.
		/// </summary>
		[STAThread]
		static void Main(string[] args) {
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			if (args.Length > 0) {
				// Trailing spaces and backslashes are cut so that appending "\de-DE" gives a
				// single separator.
				string pluginPath = args[0].TrimEnd(' ').TrimEnd('\\');

				if (args.Length > 1 && args[1].ToLower() == "update") {
					try {
						// A copy that fails keeps the key, so that the update can run again.
						bool failed = false;
						using (RegistryKey cloneKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\GalviVel\ifresco Profiler\UpdateClonePlugins")) {
							if (cloneKey.GetValueNames().Length > 0) {
								foreach (string key in cloneKey.GetValueNames()) {
									string targetFile = cloneKey.GetValue(key, "").ToString();
									if (File.Exists(Path.Combine(pluginPath, "StandardPlugin.dll"))) {
										try {
											File.Copy(Path.Combine(pluginPath, "StandardPlugin.dll"), targetFile, true);
										} catch {
											failed = true;
											MessageBox.Show(UpdateClonePlugins.Properties.Resources.closeIfresco, UpdateClonePlugins.Properties.Resources.updatePlugins, MessageBoxButtons.OK, MessageBoxIcon.Error);
										}
										if (File.Exists(Path.Combine(pluginPath + @"\de-DE", "StandardPlugin.resources.dll"))) {
											// The German resources are written next to the source,
											// named after the copy's file name, e.g. target
											// MyPlugin.dll gives MyPlugin.resources.dll in de-DE.
											string newResTargetFile = Path.Combine(pluginPath + @"\de-DE", Path.GetFileNameWithoutExtension(targetFile) + ".resources.dll");
											try {
												File.Copy(Path.Combine(pluginPath + @"\de-DE", "StandardPlugin.resources.dll"), newResTargetFile, true);
											} catch {
												failed = true;
												MessageBox.Show(UpdateClonePlugins.Properties.Resources.closeIfresco, UpdateClonePlugins.Properties.Resources.updatePlugins, MessageBoxButtons.OK, MessageBoxIcon.Error);
											}
										}
									}
								}
							}
						}
						// Delete UpdateClonePlugins key
						if (!failed) {
							Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\GalviVel\ifresco Profiler\UpdateClonePlugins");
						}
					} catch (Exception ex) {
						MessageBox.Show(ex.Message, UpdateClonePlugins.Properties.Resources.updatePlugins, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				} else if (Directory.Exists(pluginPath)) {
					string[] files = Directory.GetFiles(pluginPath, "*Plugin.dll");
					if (files.Length > 0) {
						// Value names run Plugin1, Plugin2 and so on in the order found; a second
						// registration run overwrites equal names but leaves higher ones from
						// earlier runs.
						int pc = 1;
						foreach (string file in files) {
							if (Path.GetFileName(file) != "StandardPlugin.dll") {
								// Only files whose assembly simple name is StandardPlugin count as
								// copies, so a renamed copy of the standard plugin is found while
								// other plugins matching the pattern are skipped.
								// A native or broken DLL under the pattern is no copy either.
								Assembly assembly;
								try {
									assembly = Assembly.LoadFile(file);
								} catch (BadImageFormatException) {
									continue;
								}
								string name = assembly.FullName.Substring(0, assembly.FullName.IndexOf(',')).Trim();
								if (name == "StandardPlugin") {
									using (RegistryKey cloneKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\GalviVel\ifresco Profiler\UpdateClonePlugins")) {
										cloneKey.SetValue("Plugin" + pc, file);
									}
									pc++;
								}
							}
						}
					}
				}
			}
		}
	}
}
