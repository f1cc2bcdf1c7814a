using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using System.Xml;

namespace ClearTfs
{
    /// <summary>
    /// RunInstaller(true) makes installer tools such as InstallUtil and setup custom actions pick
    /// up this class.
    /// </summary>
    [RunInstaller(true)]
    public class ClearTFSInstaller : Installer
    {
        private System.ComponentModel.IContainer components;

        public String vsLocation { get; private set; } 

        
        public ClearTFSInstaller()
        {
            this.InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion

     

        #region Installer Overrides

        /// <summary>
        /// Writes the add-in registration file into the shared add-in folder,
        /// pointing it at the installed assembly.
        /// </summary>
        /// <param name="stateSaver">An IDictionary object that can be used to store data that might be used during a Rollback or Commit operation.</param>
        public override void Install(IDictionary stateSaver)
        {
            try
            {
                base.Install(stateSaver);

                // Get the user profile directory for addin files.
                string allUserPathRoot = System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE");
                // This is the shared folder Visual Studio scans for .AddIn registration files for
                // all users.
                string addInSubDirectory = Path.Combine(allUserPathRoot, "Application Data\\Microsoft\\MSEnvShared\\Addins");

                if (!Directory.Exists(addInSubDirectory))
                {
                    Directory.CreateDirectory(addInSubDirectory);
                }

                XmlDocument doc = new XmlDocument();
                
                // AssemblyPath is supplied by the install context and points at the installed
                // add-in assembly.
                string addInAssemblyPath = this.Context.Parameters["AssemblyPath"];
     
                // The .AddIn file must be embedded under the assembly name plus ".ClearTFS.AddIn";
                // otherwise the stream is null and Load throws, which the catch below reports.
                string resourceName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".ClearTFS.AddIn";
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    doc.Load(stream);
                }
                XmlElement root = doc.DocumentElement;
                XmlNamespaceManager nameSpaceManager = new XmlNamespaceManager(doc.NameTable);
                // The .AddIn XML puts its elements in this default namespace, and XPath can only
                // match them through a prefix.
                nameSpaceManager.AddNamespace("CTF", "http://schemas.microsoft.com/AutomationExtensibility"); // default is root namespace

                XmlNodeList nodes = doc.SelectNodes("//CTF:Assembly", nameSpaceManager);

                foreach (XmlNode nd in nodes)
                {
                    // Every Assembly element is rewritten. This relies on its first child being
                    // the text node that holds the path.
                    nd.FirstChild.Value = addInAssemblyPath;
                }

                doc.Save(addInSubDirectory + "\\ClearTFS.AddIn");
            }
            catch (Exception ex){
                // The error is shown but not rethrown, so the install continues without the
                // registration file.
                MessageBox.Show(ex.Message, "ClearTFS - Installer", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Removes the add-in registration file from the shared add-in folder.
        /// </summary>
        /// <param name="savedState">An IDictionary object that can be used to store data that might be used during a Rollback or Commit operation.</param>
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            string allUserPathRoot = System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE");
            // Unlike in Install, this path ends with the file name itself.
            string addInFile = Path.Combine(allUserPathRoot, "Application Data\\Microsoft\\MSEnvShared\\Addins\\ClearTFS.AddIn");

            // File.Delete does not throw when the file is already gone, provided its folder
            // exists.
            File.Delete(addInFile);

        }


        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        #endregion
    }
}
