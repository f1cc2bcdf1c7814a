// Stand-in for the Team Foundation version control client API and the server behind it, computed from the XML state
// file of TeamFoundationServer: items with their versions by changeset, labels, changesets and workspaces with their
// mappings, pending changes and conflicts. Only the members the add-in calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    /// <summary>
    /// Several of these enums have fewer members than the Team Foundation enums of the same names:
    /// DeletedState has no Deleted or Any, WorkingFolderType has no Cloak, and LockLevel,
    /// MergeOptions and Resolution offer only the values the add-in passes.
    /// </summary>
    public enum RecursionType { None, OneLevel, Full }
    public enum DeletedState { NonDeleted }
    public enum ItemType { Any, File, Folder }
    public enum WorkingFolderType { Map }
    public enum LockLevel { None, Checkin }
    public enum MergeOptions { None, ForceMerge }
    public enum Resolution { None, AcceptMerge }

    public class ItemSpec
    {
        internal readonly string Item;
        internal readonly RecursionType Recursion;

        public ItemSpec(string item, RecursionType recursionType)
        {
            Item = item;
            Recursion = recursionType;
        }
    }

    public class WorkingFolder
    {
        internal readonly string ServerItem, LocalItem;

        /// <summary>
        /// The type argument is ignored and not stored, so every folder given here becomes a plain
        /// mapping; Team Foundation keeps the type and can also cloak a folder.
        /// </summary>
        public WorkingFolder(string serverItem, string localItem, WorkingFolderType type)
        {
            ServerItem = serverItem;
            LocalItem = localItem;
        }
    }

    public abstract class VersionSpec
    {
        public static VersionSpec Latest { get { return LatestVersionSpec.Instance; } }

        internal abstract int Changeset(VersionControlServer server);
    }

    public sealed class LatestVersionSpec : VersionSpec
    {
        public static readonly LatestVersionSpec Instance = new LatestVersionSpec();

        internal override int Changeset(VersionControlServer server)
        {
            return server.Latest;
        }
    }

    public sealed class LabelVersionSpec : VersionSpec
    {
        private readonly string label;

        public LabelVersionSpec(string label)
        {
            this.label = label;
        }

        internal override int Changeset(VersionControlServer server)
        {
            XElement found = server.Root.Elements("label").FirstOrDefault(l => VersionControlServer.Same((string)l.Attribute("name"), label));
            if (found == null)
            {
                throw new ArgumentException("Label " + label + " not found.");
            }
            return (int)found.Attribute("cs");
        }
    }

    public class Item
    {
        public string ServerItem { get; internal set; }
        /// <summary>The changeset that deleted the item, else 0.</summary>
        public int DeletionId { get; internal set; }
    }

    public class ItemSet
    {
        public Item[] Items { get; internal set; }
    }

    public class VersionControlLabel
    {
        public string Name { get; internal set; }
    }

    public class BranchRelative
    {
        public Item BranchFromItem { get; internal set; }
        public Item BranchToItem { get; internal set; }
    }

    public class BranchHistoryTreeItem
    {
        public BranchRelative Relative { get; internal set; }
        public List<BranchHistoryTreeItem> Children { get; } = new List<BranchHistoryTreeItem>();
    }

    public class PendingChange
    {
        internal XElement Element;
    }

    public class GetStatus
    {
        public int NumConflicts { get; internal set; }
    }

    public class Conflict
    {
        internal XElement Element;
        internal string MergedText;

        public Resolution Resolution { get; set; }
    }

    public class VersionControlServer
    {
        internal VersionControlServer(TeamFoundationServer server)
        {
            TeamFoundationServer = server;
        }

        public TeamFoundationServer TeamFoundationServer { get; private set; }

        internal XElement Root { get { return TeamFoundationServer.State.Root; } }

        internal int Latest { get { return Root.Elements("changeset").Select(c => (int)c.Attribute("id")).DefaultIfEmpty(0).Max(); } }

        internal void Save()
        {
            TeamFoundationServer.Save();
        }

        /// <summary>Server paths (and local paths) compare without case and without a trailing slash.</summary>
        internal static bool Same(string a, string b)
        {
            return a != null && b != null && string.Equals(a.TrimEnd('/'), b.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
        }

        internal static bool Under(string path, string root, RecursionType recursion)
        {
            path = path.TrimEnd('/');
            root = root.TrimEnd('/');
            if (Same(path, root))
            {
                return true;
            }
            if (recursion == RecursionType.None || !path.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return recursion == RecursionType.Full || path.IndexOf('/', root.Length + 1) < 0;
        }

        internal XElement Find(string path)
        {
            return Root.Elements("item").FirstOrDefault(i => Same((string)i.Attribute("path"), path));
        }

        /// <summary>The item's version in force at the changeset, or null when it did not exist yet.</summary>
        internal static XElement VersionAt(XElement item, int changeset)
        {
            return item == null ? null : item.Elements("v").LastOrDefault(v => (int)v.Attribute("cs") <= changeset);
        }

        internal static bool Exists(XElement item, int changeset)
        {
            XElement version = VersionAt(item, changeset);
            return version != null && version.Attribute("deleted") == null;
        }

        internal string TextAt(string path, int changeset)
        {
            XElement item = Find(path);
            return Exists(item, changeset) ? VersionAt(item, changeset).Value : null;
        }

        internal IEnumerable<XElement> ItemsAt(string path, RecursionType recursion, int changeset)
        {
            return Root.Elements("item").Where(i => Under((string)i.Attribute("path"), path, recursion) && Exists(i, changeset));
        }

        /// <summary>The text a branch started from: the source's where the target was branched from it, the target's
        /// where the source was branched from the target, else null.</summary>
        internal string BaseText(string source, string target)
        {
            XElement sourceItem = Find(source), targetItem = Find(target);
            if (targetItem != null && Same((string)targetItem.Attribute("from"), source))
            {
                return TextAt(source, (int)targetItem.Attribute("fromcs"));
            }
            if (Same((string)sourceItem.Attribute("from"), target))
            {
                return TextAt(target, (int)sourceItem.Attribute("fromcs"));
            }
            return null;
        }

        private static Item ToItem(XElement item)
        {
            XElement last = item.Elements("v").Last();
            return new Item { ServerItem = (string)item.Attribute("path"), DeletionId = last.Attribute("deleted") != null ? (int)last.Attribute("cs") : 0 };
        }

        /// <summary>
        /// deletedState and includeDownloadInfo are ignored: items deleted at the version are
        /// always left out, which matches NonDeleted, and the returned items carry no download
        /// information, only the server path and the deletion changeset.
        /// </summary>
        public ItemSet GetItems(ItemSpec itemSpec, VersionSpec version, DeletedState deletedState, ItemType itemType, bool includeDownloadInfo)
        {
            IEnumerable<XElement> items = ItemsAt(itemSpec.Item, itemSpec.Recursion, version.Changeset(this))
                .Where(i => itemType == ItemType.Any || (i.Attribute("folder") != null) == (itemType == ItemType.Folder));
            return new ItemSet { Items = items.Select(ToItem).ToArray() };
        }

        /// <summary>Labels whose names match labelName ('*' matching any text) and that cover filterItem.</summary>
        public VersionControlLabel[] QueryLabels(string labelName, string labelScope, string owner, bool includeItems, string filterItem, VersionSpec versionFilterItem)
        {
            // Only '*' acts as a wildcard here, and labelScope, owner, includeItems and
            // versionFilterItem are ignored, unlike Team Foundation, which filters on the scope
            // and owner and can return the labelled items.
            Regex pattern = new Regex("^" + Regex.Escape(labelName).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
            return Root.Elements("label")
                .Where(l => pattern.IsMatch((string)l.Attribute("name")) && (filterItem == null || Under(filterItem, (string)l.Attribute("item"), RecursionType.Full)))
                .Select(l => new VersionControlLabel { Name = (string)l.Attribute("name") }).ToArray();
        }

        public Workspace CreateWorkspace(string name, string owner, string comment, WorkingFolder[] mappings, string computer, bool fixMappingErrors)
        {
            // fixMappingErrors is ignored, and the mappings are stored as given with their local
            // paths made absolute.
            if (Root.Elements("workspace").Any(w => Same((string)w.Attribute("name"), name)))
            {
                throw new InvalidOperationException("The workspace " + name + " already exists.");
            }
            XElement workspace = new XElement("workspace", new XAttribute("name", name), new XAttribute("owner", owner),
                new XAttribute("computer", computer), new XAttribute("comment", comment),
                mappings.Select(m => new XElement("map", new XAttribute("server", m.ServerItem), new XAttribute("local", Path.GetFullPath(m.LocalItem)))));
            Root.Add(workspace);
            Save();
            return new Workspace(this, workspace);
        }

        public Workspace GetWorkspace(string localPath)
        {
            string path = Path.GetFullPath(localPath);
            XElement workspace = Root.Elements("workspace").FirstOrDefault(w => w.Elements("map").Any(m => Under(path, (string)m.Attribute("local"), RecursionType.Full)));
            if (workspace == null)
            {
                throw new InvalidOperationException("No workspace maps " + localPath + ".");
            }
            return new Workspace(this, workspace);
        }

        /// <summary>For each item asked for, [0] is that item, and its children the items branched from it.</summary>
        public BranchHistoryTreeItem[][] GetBranchHistory(ItemSpec[] itemSpecs, VersionSpec version)
        {
            // The version argument is ignored, so the tree always reflects every branch in the
            // state file.
            return itemSpecs.Select(s => new[] { BranchTree(Find(s.Item), null) }).ToArray();
        }

        private BranchHistoryTreeItem BranchTree(XElement item, XElement from)
        {
            BranchHistoryTreeItem node = new BranchHistoryTreeItem { Relative = new BranchRelative { BranchFromItem = from == null ? null : ToItem(from), BranchToItem = ToItem(item) } };
            foreach (XElement branch in Root.Elements("item").Where(i => Same((string)i.Attribute("from"), (string)item.Attribute("path"))))
            {
                node.Children.Add(BranchTree(branch, item));
            }
            return node;
        }
    }

    public class Workspace
    {
        private readonly XElement element;

        internal Workspace(VersionControlServer server, XElement element)
        {
            VersionControlServer = server;
            this.element = element;
        }

        public VersionControlServer VersionControlServer { get; private set; }

        public string DisplayName { get { return (string)element.Attribute("name"); } }

        public PendingChange[] GetPendingChanges()
        {
            return element.Elements("change").Select(c => new PendingChange { Element = c }).ToArray();
        }

        public bool IsServerPathMapped(string serverPath)
        {
            return element.Elements("map").Any(m => VersionControlServer.Under(serverPath, (string)m.Attribute("server"), RecursionType.Full));
        }

        private static XElement Change(string type, string item, string source, int changeset, LockLevel lockLevel, string text)
        {
            return new XElement("change", new XAttribute("type", type), new XAttribute("item", item), new XAttribute("source", source),
                new XAttribute("cs", changeset), new XAttribute("lock", lockLevel), text);
        }

        private static string Rebased(string path, string from, string to)
        {
            return to.TrimEnd('/') + path.Substring(from.TrimEnd('/').Length);
        }

        /// <summary>Pends a branch of the source and all below it, as of the version, under the target; returns how
        /// many items were pended: 0 when the target is not mapped or already exists.</summary>
        public int PendBranch(string sourcePath, string targetPath, VersionSpec version)
        {
            VersionControlServer server = VersionControlServer;
            int changeset = version.Changeset(server);
            if (!IsServerPathMapped(targetPath) || VersionControlServer.Exists(server.Find(targetPath), server.Latest)
                || element.Elements("change").Any(c => VersionControlServer.Same((string)c.Attribute("item"), targetPath)))
            {
                return 0;
            }
            List<XElement> items = server.ItemsAt(sourcePath, RecursionType.Full, changeset).ToList();
            foreach (XElement item in items)
            {
                string path = (string)item.Attribute("path");
                XElement change = Change("branch", Rebased(path, sourcePath, targetPath), path, changeset, LockLevel.None, VersionControlServer.VersionAt(item, changeset).Value);
                change.Add(item.Attribute("folder"));
                element.Add(change);
            }
            server.Save();
            return items.Count;
        }

        /// <summary>Makes one new changeset of the changes and removes them from the pending list.</summary>
        public int CheckIn(PendingChange[] changes, string comment)
        {
            VersionControlServer server = VersionControlServer;
            int changeset = server.Latest + 1;
            server.Root.Add(new XElement("changeset", new XAttribute("id", changeset), new XAttribute("comment", comment)));
            foreach (XElement change in changes.Select(c => c.Element))
            {
                XElement item = server.Find((string)change.Attribute("item"));
                if (item == null)
                {
                    // A new item records where it came from, for the branch history and the base of later merges.
                    item = new XElement("item", new XAttribute("path", (string)change.Attribute("item")), change.Attribute("folder"),
                        new XAttribute("from", (string)change.Attribute("source")), new XAttribute("fromcs", (int)change.Attribute("cs")));
                    server.Root.Add(item);
                }
                item.Add(new XElement("v", new XAttribute("cs", changeset), change.Value));
                if ((string)change.Attribute("type") == "merge")
                {
                    // The merge history: the source changeset this item has taken the source's changes up to.
                    item.Add(new XElement("merged", new XAttribute("from", (string)change.Attribute("source")), change.Attribute("cs")));
                }
                change.Remove();
            }
            server.Save();
            return changeset;
        }

        /// <summary>Pends a merge of each file below the source changed within the versions whose target is mapped: the
        /// source text where the target is missing or unchanged since the base, a conflict where both changed. Unless
        /// forced, changes the merge history records as merged are left out and the last merged text is the base.</summary>
        public GetStatus Merge(string sourcePath, string targetPath, VersionSpec versionFrom, VersionSpec versionTo, LockLevel lockLevel, RecursionType recursion, MergeOptions mergeOptions)
        {
            // lockLevel is only written onto each pending change and locks nothing, unlike Team
            // Foundation, where a check-in lock keeps others from checking the item in.
            VersionControlServer server = VersionControlServer;
            int from = versionFrom == null ? 0 : versionFrom.Changeset(server);
            int to = versionTo == null ? server.Latest : versionTo.Changeset(server);
            GetStatus status = new GetStatus();
            foreach (XElement item in server.ItemsAt(sourcePath, recursion, to).Where(i => i.Attribute("folder") == null))
            {
                string source = (string)item.Attribute("path"), target = Rebased(source, sourcePath, targetPath);
                XElement targetItem = server.Find(target);
                XElement merged = mergeOptions == MergeOptions.ForceMerge || targetItem == null ? null
                    : targetItem.Elements("merged").LastOrDefault(m => VersionControlServer.Same((string)m.Attribute("from"), source));
                int since = merged == null ? from : Math.Max(from, (int)merged.Attribute("cs") + 1);
                if (!item.Elements("v").Any(v => (int)v.Attribute("cs") >= since && (int)v.Attribute("cs") <= to))
                {
                    continue;
                }
                string theirs = VersionControlServer.VersionAt(item, to).Value, yours = server.TextAt(target, server.Latest);
                string baseText = merged == null ? server.BaseText(source, target) : server.TextAt(source, (int)merged.Attribute("cs"));
                if (theirs == baseText || theirs == yours || !IsServerPathMapped(target))
                {
                    continue;
                }
                bool conflict = yours != null && yours != baseText;
                XElement change = Change("merge", target, source, to, lockLevel, conflict ? null : theirs);
                if (conflict)
                {
                    change.Name = "conflict";
                    change.Add(new XElement("base", baseText), new XElement("yours", yours), new XElement("theirs", theirs));
                    status.NumConflicts++;
                }
                element.Add(change);
            }
            server.Save();
            return status;
        }

        public Conflict[] QueryConflicts(string[] pathFilters, bool recursive)
        {
            return element.Elements("conflict")
                .Where(c => pathFilters.Any(p => VersionControlServer.Under((string)c.Attribute("item"), p, recursive ? RecursionType.Full : RecursionType.None)))
                .Select(c => new Conflict { Element = c }).ToArray();
        }

        /// <summary>Merges base, yours and theirs line by line; fails when a line was changed on both sides differently.</summary>
        public bool MergeContent(Conflict conflict, bool useExternalMergeTool)
        {
            // useExternalMergeTool is ignored and no tool is ever opened. Lines are paired by
            // their position, not by a diff as in Team Foundation, so a line inserted or removed
            // on one side shifts every later line and can make them conflict.
            string[] baseLines = conflict.Element.Element("base").Value.Split('\n'), yours = conflict.Element.Element("yours").Value.Split('\n'), theirs = conflict.Element.Element("theirs").Value.Split('\n');
            List<string> merged = new List<string>();
            for (int i = 0; i < Math.Max(baseLines.Length, Math.Max(yours.Length, theirs.Length)); i++)
            {
                string b = i < baseLines.Length ? baseLines[i] : null, y = i < yours.Length ? yours[i] : null, t = i < theirs.Length ? theirs[i] : null;
                if (y != t && y != b && t != b)
                {
                    return false;
                }
                string line = y == b ? t : y;
                if (line != null)
                {
                    merged.Add(line);
                }
            }
            conflict.MergedText = string.Join("\n", merged);
            return true;
        }

        /// <summary>With AcceptMerge, turns a merged conflict into a pending merge of the merged text.</summary>
        public void ResolveConflict(Conflict conflict)
        {
            // Only AcceptMerge after a successful MergeContent does anything. Every other case
            // returns silently and leaves the conflict pending, whereas Team Foundation also
            // offers other resolutions, such as keeping yours or taking theirs.
            if (conflict.Resolution != Resolution.AcceptMerge || conflict.MergedText == null)
            {
                return;
            }
            conflict.Element.Elements().Remove();
            conflict.Element.Name = "change";
            conflict.Element.Value = conflict.MergedText;
            VersionControlServer.Save();
        }
    }
}
