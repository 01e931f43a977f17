// Stand-in for the OneDrive action plug-in (Mivolix.OneDriveAction2, Mivolix.Action.OneDrive), which
// uploads to the OneDrive cloud and which no part of the suite holds. Here the OneDrive account is a
// local folder named by the environment variable ONEDRIVE_FOLDER: signing in works when that folder
// exists, the folder list is its subfolders, and sending copies the files into the target folder.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Mivolix.Action;

namespace Mivolix.Action.OneDrive
{
    public class ActionFactory : IActionFactory
    {
        public static readonly Guid OneDriveActionGuid = new Guid("33C31408-D895-4A14-B8C2-E70E41642854");

        /// <summary>The action with the settings of the file, when it exists.</summary>
        public IAction Create(Guid typeId, string fileName)
        {
            var action = new Mivolix.OneDriveAction2.OneDriveActionImpl();
            if (File.Exists(fileName))
            {
                action.Load(fileName);
            }
            return action;
        }
    }
}

namespace Mivolix.OneDriveAction2
{
    public class OneDriveActionImpl : IAction
    {
        private const string AccountVariable = "ONEDRIVE_FOLDER";
        private readonly List<IFileInfo> files = new List<IFileInfo>();
        private string account;
        private bool canceled;

        /// <summary>A folder of the account: its name and its path relative to the root.</summary>
        public class OneDriveDirectoryInfo
        {
            public string Name { get; set; }

            public string Path { get; set; }

            public override string ToString()
            {
                return Path;
            }
        }

        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>The signed-in account's name.</summary>
        public string Name { get; set; } = string.Empty;

        public Guid TypeId => Mivolix.Action.OneDrive.ActionFactory.OneDriveActionGuid;

        /// <summary>Folder in the account, relative to its root; empty is the root.</summary>
        public string TargetFolder { get; set; } = string.Empty;

        public bool IsLoggedIn => !string.IsNullOrEmpty(account);

        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>Signs in to the account folder; fails when ONEDRIVE_FOLDER names no folder.</summary>
        public Task Login()
        {
            return Task.Run(() =>
            {
                var root = Environment.GetEnvironmentVariable(AccountVariable);
                if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
                {
                    throw new ActionException("OneDrive cannot be reached: " + AccountVariable + " names no folder.");
                }
                account = root;
                Name = System.IO.Path.GetFileName(root.TrimEnd(System.IO.Path.DirectorySeparatorChar));
            });
        }

        public void Logout()
        {
            Name = string.Empty;
        }

        public void ResetToken()
        {
            account = null;
        }

        public Task<List<OneDriveDirectoryInfo>> GetFolderListAsync()
        {
            return Task.Run(() =>
            {
                var root = Root();
                return Directory.GetDirectories(root, "*", SearchOption.AllDirectories)
                    .Select(d => new OneDriveDirectoryInfo
                    {
                        Name = System.IO.Path.GetFileName(d),
                        Path = d.Substring(root.Length).TrimStart(System.IO.Path.DirectorySeparatorChar),
                    })
                    .OrderBy(d => d.Path, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            });
        }

        public void AddFile(IFileInfo fileInfo)
        {
            files.Add(fileInfo);
        }

        public bool Cancel()
        {
            canceled = true;
            return true;
        }

        /// <summary>Copies the added files into the target folder of the account, replacing files of the same name.</summary>
        public void DoAction()
        {
            canceled = false;
            var folder = System.IO.Path.Combine(Root(), TargetFolder ?? string.Empty);
            Directory.CreateDirectory(folder);
            for (int i = 0; i < files.Count && !canceled; i++)
            {
                File.Copy(files[i].FileName, System.IO.Path.Combine(folder, System.IO.Path.GetFileName(files[i].FileName)), true);
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs((i + 1) * 100 / files.Count, null));
            }
            files.Clear();
        }

        public void SetParameter(string name, object value)
        {
        }

        public void Save(string fileName)
        {
            new XElement("OneDrive",
                new XElement("Account", account ?? string.Empty),
                new XElement("Name", Name ?? string.Empty),
                new XElement("TargetFolder", TargetFolder ?? string.Empty)).Save(fileName);
        }

        internal void Load(string fileName)
        {
            var root = XElement.Load(fileName);
            account = (string)root.Element("Account");
            Name = (string)root.Element("Name") ?? string.Empty;
            TargetFolder = (string)root.Element("TargetFolder") ?? string.Empty;
        }

        private string Root()
        {
            if (!IsLoggedIn)
            {
                throw new ActionException("Not signed in to OneDrive.");
            }
            return account;
        }
    }
}
