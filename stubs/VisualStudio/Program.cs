// Stand-in for Visual Studio (devenv.exe): loads the add-ins registered in the shared add-in folder as the IDE does,
// hands them a DTE2 that offers Team Explorer's version control (the Team Foundation stand-in), and runs the commands
// named on the command line. Only the members the add-in calls; any other call fails with NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.TeamFoundation.VersionControl;

namespace Devenv
{
    public static class Program
    {
        /// <summary>devenv [/tfs STATEFILE] [/workspace NAME] /command NAME [/command NAME ...]</summary>
        [STAThread]
        public static int Main(string[] args)
        {
            string stateFile = null, workspace = null;
            List<string> toRun = new List<string>();
            for (int i = 0; i < args.Length; i += 2)
            {
                string option = args[i].ToLowerInvariant(), value = i + 1 < args.Length ? args[i + 1] : null;
                if (value == null || (option != "/tfs" && option != "/workspace" && option != "/command"))
                {
                    Console.Error.WriteLine("usage: devenv [/tfs STATEFILE] [/workspace NAME] /command NAME [/command NAME ...]");
                    return 2;
                }
                if (option == "/tfs") stateFile = value;
                else if (option == "/workspace") workspace = value;
                else toRun.Add(value);
            }

            VersionControlExt versionControl = new VersionControlExt(stateFile, workspace);
            Dictionary<string, IDTCommandTarget> commands = new Dictionary<string, IDTCommandTarget>(StringComparer.OrdinalIgnoreCase);
            List<string> toolsMenu = new List<string>();
            IDTExtensibility2 loading = null;
            string progId = null;

            CommandBar toolsBar = Stub.Of<CommandBar>((name, a) => Unsupported(name));
            CommandBarPopup toolsPopup = Stub.Of<CommandBarPopup>((name, a) => name == "get_CommandBar" ? toolsBar : Unsupported(name));
            CommandBarControls menuBarControls = Stub.Of<CommandBarControls>((name, a) => name == "get_Item" && "Tools".Equals(a[0]) ? toolsPopup : Unsupported(name));
            CommandBar menuBar = Stub.Of<CommandBar>((name, a) => name == "get_Controls" ? menuBarControls : Unsupported(name));
            CommandBars commandBars = Stub.Of<CommandBars>((name, a) => name == "get_Item" && "MenuBar".Equals(a[0]) ? menuBar : Unsupported(name));
            Commands2 dteCommands = Stub.Of<Commands2>((name, a) =>
            {
                if (name != "AddNamedCommand2") return Unsupported(name);
                // A command's full name is the add-in's class name and the command's own name.
                commands[progId + "." + a[1]] = (IDTCommandTarget)loading;
                string buttonText = (string)a[2];
                return Stub.Of<Command>((call, b) =>
                {
                    if (call != "AddControl") return Unsupported(call);
                    if (ReferenceEquals(b[0], toolsBar)) toolsMenu.Add(buttonText);
                    return null;
                });
            });
            DTE2 dte = Stub.Of<DTE2>((name, a) =>
            {
                switch (name)
                {
                    case "GetObject": return typeof(VersionControlExt).FullName.Equals(a[0]) ? versionControl : null;
                    case "get_Commands": return dteCommands;
                    case "get_CommandBars": return commandBars;
                    default: return Unsupported(name);
                }
            });

            List<IDTExtensibility2> addIns = new List<IDTExtensibility2>();
            Array custom = new object[0];
            // Add-ins are read only from the shared folder under ALLUSERSPROFILE. Every .AddIn
            // file there is loaded, whatever its LoadBehavior, whereas Visual Studio searches
            // several configurable add-in folders and honours each file's load settings.
            string folder = Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE") ?? "", "Application Data", "Microsoft", "MSEnvShared", "Addins");
            foreach (string file in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.AddIn") : new string[0])
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("a", "http://schemas.microsoft.com/AutomationExtensibility");
                progId = doc.SelectSingleNode("//a:Addin/a:FullClassName", ns).InnerText;
                string assembly = doc.SelectSingleNode("//a:Addin/a:Assembly", ns).InnerText;
                loading = (IDTExtensibility2)Assembly.LoadFrom(assembly).CreateInstance(progId);
                AddIn addIn = Stub.Of<AddIn>((name, a) => Unsupported(name));
                // Every run connects with ext_cm_UISetup and then calls OnStartupComplete, and the
                // AddIn handed over throws on any member. Visual Studio passes ext_cm_UISetup only
                // on the first start after an add-in is registered, and ext_cm_Startup after that.
                loading.OnConnection(dte, ext_ConnectMode.ext_cm_UISetup, addIn, ref custom);
                loading.OnStartupComplete(ref custom);
                addIns.Add(loading);
                Console.WriteLine("Loaded add-in " + progId + " from " + assembly);
            }
            foreach (string entry in toolsMenu)
            {
                Console.WriteLine("Tools menu: " + entry);
            }

            foreach (string command in toRun)
            {
                try
                {
                    IDTCommandTarget target;
                    vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
                    object text = null, varIn = null, varOut = null;
                    bool handled = false;
                    if (commands.TryGetValue(command, out target))
                    {
                        target.QueryStatus(command, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
                    }
                    // A command no add-in registered keeps the unsupported status, so it is
                    // reported as not available instead of reaching Exec.
                    if ((status & vsCommandStatus.vsCommandStatusEnabled) == 0)
                    {
                        Console.WriteLine(command + ": not available");
                        continue;
                    }
                    target.Exec(command, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
                    Console.WriteLine(command + (handled ? ": handled" : ": not handled"));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(command + ": " + ex.GetType().Name + ": " + ex.Message);
                }
            }

            foreach (IDTExtensibility2 addIn in addIns)
            {
                addIn.OnBeginShutdown(ref custom);
                addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            }
            return 0;
        }

        private static object Unsupported(string member)
        {
            throw new NotSupportedException(member);
        }
    }

    /// <summary>Implements an interop interface by handing each call's member name and arguments to a function.</summary>
    internal class Stub : RealProxy
    {
        private readonly Func<string, object[], object> call;

        private Stub(Type type, Func<string, object[], object> call) : base(type)
        {
            this.call = call;
        }

        public static T Of<T>(Func<string, object[], object> call)
        {
            return (T)new Stub(typeof(T), call).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage message)
        {
            IMethodCallMessage method = (IMethodCallMessage)message;
            try
            {
                return new ReturnMessage(call(method.MethodName, method.Args), method.Args, method.ArgCount, method.LogicalCallContext, method);
            }
            catch (Exception ex)
            {
                return new ReturnMessage(ex, method);
            }
        }
    }
}
