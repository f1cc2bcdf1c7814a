using System;
using EnvDTE;
using EnvDTE80;
using System.Resources;
using System.Windows.Forms;
using Extensibility;
using Microsoft.Win32;
using Microsoft.VisualStudio.TeamFoundation.VersionControl;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.VersionControl.Client;


namespace ClearTfs
{
    /// <summary>The object for implementing an Add-in.</summary>
    /// <seealso class='IDTExtensibility2' />
    public partial class Connect : IDTExtensibility2, IDTCommandTarget
    {
        /// <summary>
        /// Used by every command handler below, so it must be set before the first Exec call.
        /// </summary>
        private DTE2 _applicationObject;
        private AddIn _addInInstance;
        /// <summary>
        /// Looked up again on every Exec, so each form gets the instance current at that moment
        /// rather than one cached earlier.
        /// </summary>
        public VersionControlExt VCE { get; set; }
        public Connect()
        {
        }

        /// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
        /// <param term='application'>Root object of the host application.</param>
        /// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
        /// <param term='addInInst'>Object representing this Add-in.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            _applicationObject = (DTE2)application;
            _addInInstance = (AddIn)addInInst;
            // The commands and their Tools menu entries are registered once, when the host sets up the add-in's UI.
            if (connectMode == ext_ConnectMode.ext_cm_UISetup)
            {
                Commands2 commands = (Commands2)_applicationObject.Commands;
                CommandBar menuBarCommandBar = ((CommandBars)_applicationObject.CommandBars)["MenuBar"];
                CommandBarPopup toolsPopup = (CommandBarPopup)menuBarCommandBar.Controls["Tools"];
                AddToolsCommand(commands, toolsPopup, "ClearTfs", "ClearTfs", 1);
                AddToolsCommand(commands, toolsPopup, "JoinProject", "Join Project", 2);
                AddToolsCommand(commands, toolsPopup, "Rebase", "Rebase", 3);
                AddToolsCommand(commands, toolsPopup, "Deliver", "Deliver", 4);
            }
        }

        /// <summary>Registers the command ClearTfs.Connect.name and places it on the Tools menu.</summary>
        private void AddToolsCommand(Commands2 commands, CommandBarPopup toolsPopup, string name, string buttonText, int position)
        {
            object[] contextGUIDS = new object[] { };
            Command command = commands.AddNamedCommand2(_addInInstance, name, buttonText, buttonText, true, 59, ref contextGUIDS,
                (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled,
                (int)vsCommandStyle.vsCommandStylePictAndText, vsCommandControlType.vsCommandControlTypeButton);
            command.AddControl(toolsPopup.CommandBar, position);
        }

        /// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
        /// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
            Commands2 commands = (Commands2)_applicationObject.Commands;
        }

        /// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />		
        public void OnAddInsUpdate(ref Array custom)
        {
        }

        /// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnStartupComplete(ref Array custom)
        {
        }

        /// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnBeginShutdown(ref Array custom)
        {
        }

        /// <summary>Implements the QueryStatus method of the IDTCommandTarget interface. This is called when the command's availability is updated</summary>
        /// <param term='commandName'>The name of the command to determine state for.</param>
        /// <param term='neededText'>Text that is needed for the command.</param>
        /// <param term='status'>The state of the command in the user interface.</param>
        /// <param term='commandText'>Text requested by the neededText parameter.</param>
        /// <seealso class='Exec' />
        public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
        {
            // Only the plain status query is answered; requests for command name or description
            // text leave status as the host passed it.
            if (neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
            {
                switch (commandName)
                {
                    // These names must match exactly the names Exec compares against; a command
                    // missing from this list keeps whatever status the host passes in.
                    case "ClearTfs.Connect.ClearTfs":
                    case "ClearTfs.Connect.JoinProject":
                    case "ClearTfs.Connect.Rebase":
                    case "ClearTfs.Connect.Deliver":
                        status = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
                        break;
                }
            }
        }

        /// <summary>Implements the Exec method of the IDTCommandTarget interface. This is called when the command is invoked.</summary>
        /// <param term='commandName'>The name of the command to execute.</param>
        /// <param term='executeOption'>Describes how the command should be run.</param>
        /// <param term='varIn'>Parameters passed from the caller to the command handler.</param>
        /// <param term='varOut'>Parameters passed from the command handler to the caller.</param>
        /// <param term='handled'>Informs the caller if the command was handled or not.</param>
        /// <seealso class='Exec' />
        public void Exec(string CmdName, vsCommandExecOption ExecuteOption, ref object VariantIn, ref object VariantOut, ref bool Handled)
        {
            Handled = false;
            if (ExecuteOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
            {

                // The as cast gives null, rather than throwing, when the host returns an object of
                // another type.
                VCE = _applicationObject.GetObject("Microsoft.VisualStudio.TeamFoundation.VersionControl.VersionControlExt") as VersionControlExt;

                // The top-level menu entry does nothing beyond marking the command handled.
                if (CmdName == "ClearTfs.Connect.ClearTfs")
                {
                    Handled = true;
                    return;
                }


                if (CmdName == "ClearTfs.Connect.JoinProject")
                {
                    // When Team Explorer is not connected, no form opens and Handled stays false.
                    if (VCE.Explorer.Connected)
                    {
                        using JoinProjectForm join = new JoinProjectForm(VCE, _applicationObject);
                        DialogResult result = join.ShowDialog();
                        // OK and Cancel both count as handled; any other dialog result leaves
                        // Handled false.
                        if (result == DialogResult.OK || result == DialogResult.Cancel)
                        {
                            Handled = true;
                            join.Close();
                            return;
                        }
                    }
                }
                else if (CmdName == "ClearTfs.Connect.Rebase")
                {
                    // false selects Rebase: merge from the source project into the development
                    // branch.
                    using MergeForm mf = new MergeForm(VCE,_applicationObject,false);
                    // Handled is set only when the dialog returns OK; any other result leaves it
                    // false.
                    if (mf.ShowDialog() == DialogResult.OK)
                    {
                        Handled = true;
                        mf.Close();
                        return;
                    }
                }
                else if (CmdName == "ClearTfs.Connect.Deliver")
                {
                    // true selects Deliver: merge from the development branch back into the source
                    // project.
                    using MergeForm mf = new MergeForm(VCE, _applicationObject,true);
                    if (mf.ShowDialog() == DialogResult.OK)
                    {
                        Handled = true;
                        mf.Close();
                        return;
                    }
                }
            }
        }

    }
}
