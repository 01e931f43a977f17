using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace EPPlus.Util
{
    /// <summary>
    /// 元に戻す(アンドゥ)の管理。1ページに1つ。
    /// </summary>
    /// <remarks>
    /// A command runs its delegate command with the arguments it was pushed with. A resource file
    /// that an edit took out of the template folder waits in the backup folder while an undo
    /// entry may need it; the reference count says how many. Undoing brings the file back through
    /// TemplateDataManager.RestoreResourceFileForUndo, which releases the reference; an entry that
    /// is dropped without being undone releases its files itself.
    /// </remarks>
    public class UndoManager
    {
        private static readonly string BACKUP_DIR_PREFIX = "Undo_";

        public interface IUndoCommand
        {
            string[] BackupFileNames { get; }

            void Execute();
        }

        public class UndoCommand<TArgs> : IUndoCommand
        {
            private readonly DelegateCommand<TArgs> _command;
            private readonly TArgs _args;

            public UndoCommand(DelegateCommand<TArgs> command, TArgs args) : this(command, args, null)
            {
            }

            /// <param name="backupFileNames">Files of the template folder moved to the backup folder for this entry.</param>
            public UndoCommand(DelegateCommand<TArgs> command, TArgs args, string[] backupFileNames)
            {
                _command = command;
                _args = args;
                BackupFileNames = backupFileNames ?? new string[0];
            }

            public string[] BackupFileNames { get; }

            public void Execute()
            {
                _command.Execute(_args);
            }
        }

        private readonly List<IUndoCommand> _commands = new List<IUndoCommand>();
        private readonly Dictionary<string, int> _backupFileReferenceCount = new Dictionary<string, int>();

        /// <summary>
        /// A folder of its own under the cache folder, made by Initialize.
        /// </summary>
        public string BackupDirPath { get; private set; }

        /// <summary>
        /// Drops every entry and its backup files and starts with an empty backup folder.
        /// </summary>
        public void Initialize()
        {
            _commands.Clear();
            _backupFileReferenceCount.Clear();
            if (BackupDirPath != null)
            {
                try
                {
                    Directory.Delete(BackupDirPath, true);
                }
                catch (Exception)
                {
                    // 削除できなくても動作に支障はない
                }
            }
            BackupDirPath = Path.Combine(CacheManager.GetInstance().CacheDirPath, BACKUP_DIR_PREFIX + Guid.NewGuid().ToString());
            Directory.CreateDirectory(BackupDirPath);
        }

        public void Push(IUndoCommand command)
        {
            _commands.Add(command);
        }

        /// <summary>
        /// Undoes the latest entry. With no entry nothing happens.
        /// </summary>
        public void Undo()
        {
            if (_commands.Count <= 0)
            {
                return;
            }
            var command = _commands[_commands.Count - 1];
            _commands.RemoveAt(_commands.Count - 1);
            command.Execute();
        }

        /// <summary>
        /// Drops the latest entry without undoing it.
        /// </summary>
        public void RemoveLast()
        {
            if (_commands.Count <= 0)
            {
                return;
            }
            var command = _commands[_commands.Count - 1];
            _commands.RemoveAt(_commands.Count - 1);
            foreach (var fileName in command.BackupFileNames)
            {
                RemoveBackupFile(fileName);
            }
        }

        public void IncBackupFileReferenceCount(string fileName)
        {
            var key = fileName.ToLower(CultureInfo.InvariantCulture);
            int count;
            _backupFileReferenceCount.TryGetValue(key, out count);
            _backupFileReferenceCount[key] = count + 1;
        }

        /// <summary>
        /// Copies the backup of the file to filePath and releases one reference to it.
        /// </summary>
        public void RestoreBackupFile(string fileName, string filePath)
        {
            File.Copy(Path.Combine(BackupDirPath, fileName), filePath);
            RemoveBackupFile(fileName);
        }

        /// <summary>
        /// Releases one reference to the backup of the file; the backup is deleted with its last
        /// reference.
        /// </summary>
        public void RemoveBackupFile(string fileName)
        {
            var key = fileName.ToLower(CultureInfo.InvariantCulture);
            int count;
            if (_backupFileReferenceCount.TryGetValue(key, out count) && count > 1)
            {
                _backupFileReferenceCount[key] = count - 1;
                return;
            }
            _backupFileReferenceCount.Remove(key);
            var backupFilePath = Path.Combine(BackupDirPath, fileName);
            if (File.Exists(backupFilePath))
            {
                File.Delete(backupFilePath);
            }
        }
    }
}
