// Stand-in for the .NET Framework's InstallUtil.exe: runs the installers of an assembly with the install context's
// assemblypath set to that assembly, as the real tool does. Only what the add-in's installer needs.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;

namespace InstallUtil
{
    public static class Program
    {
        /// <summary>InstallUtil [/u] ASSEMBLY</summary>
        public static int Main(string[] args)
        {
            bool uninstall = args.Length == 2 && args[0].Equals("/u", StringComparison.OrdinalIgnoreCase);
            if (args.Length != (uninstall ? 2 : 1))
            {
                Console.Error.WriteLine("usage: InstallUtil [/u] ASSEMBLY");
                return 2;
            }
            string path = Path.GetFullPath(args[args.Length - 1]);
            foreach (Type type in Assembly.LoadFrom(path).GetExportedTypes())
            {
                RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                if (!typeof(Installer).IsAssignableFrom(type) || type.IsAbstract || run == null || !run.RunInstaller)
                {
                    continue;
                }
                Installer installer = (Installer)Activator.CreateInstance(type);
                installer.Context = new InstallContext();
                installer.Context.Parameters["assemblypath"] = path;
                if (uninstall)
                {
                    installer.Uninstall(null);
                }
                else
                {
                    installer.Install(new Hashtable());
                }
                Console.WriteLine((uninstall ? "Uninstalled " : "Installed ") + type.FullName + " from " + path);
            }
            return 0;
        }
    }
}
