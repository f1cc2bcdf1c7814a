// Stand-in for the Team Foundation client, work item tracking and Team Explorer APIs: the server is one XML state file
// (server.xml is a sample), loaded once and written back on every change. Only the members the add-in and its host call.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.Client
{
    public class TeamFoundationServer
    {
        private readonly string stateFile;
        internal readonly XDocument State;

        public TeamFoundationServer(string stateFile)
        {
            this.stateFile = stateFile;
            State = XDocument.Load(stateFile);
        }

        internal void Save()
        {
            State.Save(stateFile);
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(WorkItemStore) ? new WorkItemStore(this) : null;
        }
    }
}

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public class WorkItemStore
    {
        private readonly TeamFoundationServer server;

        internal WorkItemStore(TeamFoundationServer server)
        {
            this.server = server;
        }

        public ProjectCollection Projects
        {
            get { return new ProjectCollection(server.State.Root.Elements("project").Select(p => new Project { Name = (string)p.Attribute("name") }).ToList()); }
        }
    }

    public class ProjectCollection : ReadOnlyCollection<Project>
    {
        internal ProjectCollection(IList<Project> projects) : base(projects) { }
    }

    public class Project
    {
        public string Name { get; internal set; }
    }
}

namespace Microsoft.VisualStudio.TeamFoundation.VersionControl
{
    public class VersionControlExt
    {
        /// <summary>
        /// Made by the host: connected to the state file, with the Source Control Explorer on the named workspace
        /// (else the file's first); not connected when there is no state file.
        /// </summary>
        public VersionControlExt(string stateFile, string workspaceName)
        {
            Explorer = new VersionControlExplorerExt();
            if (stateFile == null)
            {
                return;
            }
            VersionControlServer server = new VersionControlServer(new TeamFoundationServer(stateFile));
            Explorer.Connected = true;
            Explorer.Workspace = server.Root.Elements("workspace").Select(w => new Workspace(server, w))
                .FirstOrDefault(w => workspaceName == null || VersionControlServer.Same(w.DisplayName, workspaceName));
        }

        public VersionControlExplorerExt Explorer { get; private set; }
    }

    public class VersionControlExplorerExt
    {
        public bool Connected { get; internal set; }
        public Workspace Workspace { get; internal set; }
    }
}
