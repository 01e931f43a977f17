using EPPlus.Util;

namespace EPPlus.Data {
    /// <summary>
    /// プロジェクトのデータ保持用
    /// </summary>
    internal class ProjectData {
        private TemplateDataManager _templateDataManager; //!< TemplateDataManager
        private UndoManager _undoManager;           //!< UndoManager

        /// <summary>
        /// <para>仮身マネージャ</para>
        /// </summary>
        public TemplateDataManager TemplateDataManager => _templateDataManager;

        /// <summary>
        /// <para>アンドゥ管理</para>
        /// </summary>
        public UndoManager UndoManager => _undoManager;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProjectData() : this((string)null) { }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="templateDataManager">TemplateDataManager</param>
        public ProjectData(TemplateDataManager templateDataManager) {
            Initialize(templateDataManager);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="workingBaseDirPath">The working base dir path.</param>
        public ProjectData(string workingBaseDirPath) {
            // The parameterless constructor routes here with null, taking the fresh, folder-less
            // path.
            Initialize(workingBaseDirPath);
        }

        /// <summary>
        /// <para>初期化</para>
        /// </summary>
        /// <param name="workingBaseDirPath">The working base dir path.</param>
        private void Initialize(string workingBaseDirPath = null) {
            _templateDataManager = new TemplateDataManager(workingBaseDirPath);
            // Initialize() runs only when no working folder is given (null or empty); with a
            // folder, the manager is used as the constructor left it.
            if (string.IsNullOrEmpty(workingBaseDirPath)) {
                // 不定のファイルアイテムを取得
                _templateDataManager.Initialize();
            }
            // UndoManager is created only for non-thumbnail projects, so UndoManager stays null
            // for a thumbnail preview and callers must check it before use.
            if (!_templateDataManager.IsThumbnail) {
                _undoManager = new UndoManager();
                _undoManager.Initialize();
            }
        }

        /// <summary>
        /// <para>初期化</para>
        /// </summary>
        /// <param name="templateDataManager">TemplateDataManager</param>
        private void Initialize(TemplateDataManager templateDataManager) {
            // Works on a Clone(true) of the given manager rather than the passed instance, so
            // later edits here are kept apart from the source set.
            _templateDataManager = templateDataManager.Clone(true);
            if (!_templateDataManager.IsThumbnail) {
                _undoManager = new UndoManager();
                _undoManager.Initialize();
            }
        }
    }
}
