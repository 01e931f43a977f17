// Stand-in for the Dropbox action plug-in (Mivolix.DropboxAction2, Mivolix.Action.Dropbox), which
// uploads to the Dropbox cloud and which no part of the suite holds. Here the Dropbox account is a
// local folder named by the environment variable DROPBOX_FOLDER: signing in works when that folder
// exists, the folder list is its subfolders, and sending copies the files into the target folder.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Mivolix.Action;

namespace Mivolix.Action.Dropbox
{
    public class ActionFactory : IActionFactory
    {
        public static readonly Guid dropboxActionGuid = new Guid("287A7985-45C7-411D-854B-7C4B01887E85");

        /// <summary>The action with the settings of the file, when it exists.</summary>
        public IAction Create(Guid typeId, string fileName)
        {
            var action = new Mivolix.DropboxAction2.DropboxActionImpl();
            if (File.Exists(fileName))
            {
                action.Load(fileName);
            }
            return action;
        }
    }
}

namespace Mivolix.DropboxAction2
{
    public class DropboxToken
    {
        public string AccessToken { get; set; }
    }

    public class DropboxActionImpl : IAction
    {
        private const string AccountVariable = "DROPBOX_FOLDER";
        private readonly List<IFileInfo> files = new List<IFileInfo>();
        private string accessToken;
        private bool canceled;

        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; } = "Dropbox";

        public Guid TypeId => Mivolix.Action.Dropbox.ActionFactory.dropboxActionGuid;

        /// <summary>Folder in the account, relative to its root; empty is the root.</summary>
        public string TargetFolder { get; set; } = string.Empty;

        public bool OverwriteFile { get; set; }

        public string UserName { get; set; } = string.Empty;

        public event ProgressChangedEventHandler ProgressChanged;

        public DropboxToken LoadToken()
        {
            return new DropboxToken { AccessToken = accessToken };
        }

        public void ResetToken()
        {
            accessToken = null;
        }

        /// <summary>Signs in to the account folder; fails when DROPBOX_FOLDER names no folder.</summary>
        public Task Login()
        {
            return Task.Run(() =>
            {
                var root = Environment.GetEnvironmentVariable(AccountVariable);
                if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
                {
                    throw new ActionException("Dropbox cannot be reached: " + AccountVariable + " names no folder.");
                }
                accessToken = root;
            });
        }

        public Task<string> GetUserName()
        {
            return Task.FromResult(Path.GetFileName(Root().TrimEnd(Path.DirectorySeparatorChar)));
        }

        /// <summary>The folders of the account, relative to its root.</summary>
        public Task<IEnumerable<string>> ListFolders()
        {
            return Task.Run(() =>
            {
                var root = Root();
                return Directory.GetDirectories(root, "*", SearchOption.AllDirectories)
                    .Select(d => d.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar))
                    .OrderBy(d => d, StringComparer.OrdinalIgnoreCase)
                    .AsEnumerable();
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

        /// <summary>Copies the added files into the target folder of the account.</summary>
        public void DoAction()
        {
            canceled = false;
            var folder = Path.Combine(Root(), TargetFolder ?? string.Empty);
            Directory.CreateDirectory(folder);
            for (int i = 0; i < files.Count && !canceled; i++)
            {
                var target = Path.Combine(folder, Path.GetFileName(files[i].FileName));
                if (!OverwriteFile)
                {
                    target = FreeName(target);
                }
                File.Copy(files[i].FileName, target, true);
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs((i + 1) * 100 / files.Count, null));
            }
            files.Clear();
        }

        public void SetParameter(string name, object value)
        {
        }

        public void Save(string fileName)
        {
            new XElement("Dropbox",
                new XElement("AccessToken", accessToken ?? string.Empty),
                new XElement("UserName", UserName ?? string.Empty),
                new XElement("TargetFolder", TargetFolder ?? string.Empty),
                new XElement("OverwriteFile", OverwriteFile)).Save(fileName);
        }

        internal void Load(string fileName)
        {
            var root = XElement.Load(fileName);
            accessToken = (string)root.Element("AccessToken");
            UserName = (string)root.Element("UserName") ?? string.Empty;
            TargetFolder = (string)root.Element("TargetFolder") ?? string.Empty;
            OverwriteFile = (bool?)root.Element("OverwriteFile") ?? false;
        }

        private string Root()
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new ActionException("Not signed in to Dropbox.");
            }
            return accessToken;
        }

        /// <summary>"a.pdf" when free, else "a (2).pdf", "a (3).pdf" and so on.</summary>
        private static string FreeName(string path)
        {
            var name = Path.GetFileNameWithoutExtension(path);
            var ext = Path.GetExtension(path);
            var dir = Path.GetDirectoryName(path);
            for (int n = 2; File.Exists(path); n++)
            {
                path = Path.Combine(dir, name + " (" + n + ")" + ext);
            }
            return path;
        }
    }
}
