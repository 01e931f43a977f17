/*
 * Describes how a scanned job is split: whether separation is on, what happens to separator pages,
 * an ordered list of separation filter settings, and an optional nested Child for a further level.
 * The first item in the list is the one in use, and SelectFilter changes it by swapping. Settings
 * go to an INI file: the header keys sit in one section, each item writes its own numbered
 * section, and the Child is stored recursively under a section name built from its parent's. Load
 * rebuilds the items through SeparationFilterFactory from each stored TypeId.
 */
namespace ScanManager
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// 分割用設定クラス
    /// </summary>
    public class JobSeparationSetting
    {
        /// <summary>
        /// Order matters, because index 0 is what CurrentFilter returns.
        /// </summary>
        private List<IImageFilterSetting> items = new List<IImageFilterSetting>();

        /// <summary>
        /// 保存用セクション名
        /// </summary>
        private const string SaveKey = "JobSeparation";

        /// <summary>
        /// ユーザージョブ分割キー名
        /// </summary>
        private const string UserJobSeparationKey = "UseJobSeparation";

        /// <summary>
        /// ジョブ分割ページを消すキー名
        /// </summary>
        private const string DeleteSeparatorPageKey = "DeleteSeparatorPage";

        /// <summary>
        /// ジョブ分割ページ裏面を消すキー名
        /// </summary>
        private const string DeleteBacksideOfSeparatorKey = "DeleteBacksideOfSeparator";

        /// <summary>
        /// フィルター数キー
        /// </summary>
        private const string ItemCountKey = "ItemCount";

        /// <summary>
        /// 種別IDキー
        /// </summary>
        private const string TypeIdKey = "TypeId";

        /// <summary>
        /// 子キー
        /// </summary>
        private const string ChildKey = "Child";

        /// <summary>
        /// 動作キー
        /// </summary>
        private const string ActionKey = "Action";

        /// <summary>
        /// ユーザージョブ分割を使用するか
        /// </summary>
        public bool UseJobSeparation { get; set; }

        /// <summary>
        /// ジョブ分割ページを削除するか
        /// </summary>
        public bool DeleteSeparatorPage { get; set; }

        /// <summary>
        /// フィルタ数
        /// </summary>
        public int FilterCount
        {
            get
            {
                return items.Count;
            }
        }

        /// <summary>
        /// ジョブ分割ページ裏面を削除するか
        /// </summary>
        public bool DeleteBacksideOfSeparator { get; set; }

        /// <summary>
        /// 子設定
        /// </summary>
        public JobSeparationSetting Child { get; set; }

        /// <summary>
        /// 動作
        /// </summary>
        public SeparatorAction Action { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public JobSeparationSetting()
        {
            this.UseJobSeparation = false;
            // Action and DeleteBacksideOfSeparator keep their default values, and Child stays
            // null.
            this.DeleteSeparatorPage = false;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="fileName">読み込みファイル名</param>
        public JobSeparationSetting(string fileName)
        {
            // All flags, items and Child come from the file through Load.
            this.Load(fileName);
        }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="jobSeparationSetting">コピー元</param>
        public JobSeparationSetting(JobSeparationSetting jobSeparationSetting)
        {
            this.UseJobSeparation = jobSeparationSetting.UseJobSeparation;
            this.DeleteSeparatorPage = jobSeparationSetting.DeleteSeparatorPage;
            this.DeleteBacksideOfSeparator = jobSeparationSetting.DeleteBacksideOfSeparator;
            this.Action = jobSeparationSetting.Action;

            for (int i = 0; i < jobSeparationSetting.FilterCount; i++)
            {
                // Each item is copied through its own Clone, and Child is copied recursively
                // below.
                this.items.Add((IImageFilterSetting)jobSeparationSetting.GetSeparatorItem(i).Clone());
            }

            if (jobSeparationSetting.Child != null)
            {
                this.Child = new JobSeparationSetting(jobSeparationSetting.Child);
            }
        }

        /// <summary>
        /// フィルタを追加
        /// </summary>
        /// <param name="filter">フィルタ</param>
        public void AddFilter(IImageFilterSetting filter)
        {
            // A null argument is ignored rather than added.
            if (filter != null)
            {
                this.items.Add(filter);
            }
        }

        /// <summary>
        /// フィルタを取得
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns>フィルタ</returns>
        public IImageFilterSetting GetSeparatorItem(int index)
        {
            // Any out-of-range index, including every index on an empty list, returns null instead
            // of throwing.
            if (index < 0 || index >= items.Count)
            {
                return null;
            }

            return items[index];
        }

        /// <summary>
        /// カレントフィルター
        /// </summary>
        public IImageFilterSetting CurrentFilter
        {
            get
            {
                // Returns null when separation is off, even if items are stored, and also when the
                // list is empty.
                if (this.UseJobSeparation)
                {
                    if (this.FilterCount > 0)
                    {
                        return this.GetSeparatorItem(0);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// 読み込み
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        public void Load(string fileName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);
            // Each flag is stored as 0 or 1. Any non-zero value reads as true, and a missing key
            // reads as false.
            this.UseJobSeparation = (doc.GetValueAsInt(SaveKey, UserJobSeparationKey, 0) != 0);
            this.DeleteSeparatorPage = (doc.GetValueAsInt(SaveKey, DeleteSeparatorPageKey, 0) != 0);
            this.DeleteBacksideOfSeparator = (doc.GetValueAsInt(SaveKey, DeleteBacksideOfSeparatorKey, 0) != 0);
            // A missing Action key gives -1, which is cast to SeparatorAction as is.
            this.Action = (SeparatorAction)doc.GetValueAsInt(SaveKey, ActionKey, -1);

            int itemCount = doc.GetValueAsInt(SaveKey, ItemCountKey, 0);
            this.items.Clear();

            for (int i = 0; i < itemCount; i++)
            {
                string section = SaveKey + ".Item" + i.ToString(CultureInfo.InvariantCulture);
                // A missing TypeId reads as Guid.Empty and is skipped. A malformed string makes
                // the Guid constructor throw, and Load does not catch that.
                Guid typeId = new Guid(doc.GetValueAsString(section, TypeIdKey, Guid.Empty.ToString()));
                if (typeId != Guid.Empty)
                {
                    // Types the factory does not know are skipped too. The list can then be
                    // shorter than ItemCount, and later items move to lower indexes.
                    IImageFilterSetting item = SeparationFilterFactory.Create(typeId);
                    if (item != null)
                    {
                        item.Load(fileName, section);
                        this.items.Add(item);
                    }
                }
            }

            {
                // The child is loaded only if its header section exists; otherwise any Child
                // already set is kept. For example, the top level's child lives in
                // JobSeparation.Child.JobSeparation, and its items in
                // JobSeparation.Child.JobSeparation.Item0 and so on.
                string section = SaveKey + "." + ChildKey + "." + SaveKey;
                if (doc.HasSection(section))
                {
                    this.Child = new JobSeparationSetting();
                    this.Child.Load(fileName, SaveKey + "." + ChildKey);
                }
            }
        }

        /// <summary>
        /// Loads a nested level whose sections start with parentSection. It mirrors the public Load
        /// with that prefix and recurses for deeper children: parent JobSeparation.Child reads
        /// JobSeparation.Child.JobSeparation.
        /// </summary>
        internal void Load(string fileName, string parentSection)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);

            string saveKey = parentSection + ".JobSeparation";

            this.UseJobSeparation = (doc.GetValueAsInt(saveKey, UserJobSeparationKey, 0) != 0);
            this.DeleteSeparatorPage = (doc.GetValueAsInt(saveKey, DeleteSeparatorPageKey, 0) != 0);
            this.DeleteBacksideOfSeparator = (doc.GetValueAsInt(saveKey, DeleteBacksideOfSeparatorKey, 0) != 0);
            this.Action = (SeparatorAction)doc.GetValueAsInt(saveKey, ActionKey, -1);

            int itemCount = doc.GetValueAsInt(saveKey, ItemCountKey, 0);
            this.items.Clear();

            for (int i = 0; i < itemCount; i++)
            {
                string section = parentSection + ".JobSeparation.Item" + i.ToString(CultureInfo.InvariantCulture);
                Guid typeId = new Guid(doc.GetValueAsString(section, TypeIdKey, Guid.Empty.ToString()));
                if (typeId != Guid.Empty)
                {
                    IImageFilterSetting item = SeparationFilterFactory.Create(typeId);
                    if (item != null)
                    {
                        item.Load(fileName, section);
                        this.items.Add(item);
                    }
                }
            }

            {
                // Matches the name Save builds for the next level, saveKey + .Child +
                // .JobSeparation, so every depth written by Save is read back.
                string section = saveKey + "." + ChildKey + ".JobSeparation";
                if (doc.HasSection(section))
                {
                    this.Child = new JobSeparationSetting();
                    this.Child.Load(fileName, saveKey + "." + ChildKey);
                }
            }
        }

        /// <summary>
        /// ファイルに保存
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        public void Save(string fileName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);

            doc.SetValueAsInt(SaveKey, UserJobSeparationKey, (this.UseJobSeparation ? 1 : 0));
            doc.SetValueAsInt(SaveKey, DeleteSeparatorPageKey, (this.DeleteSeparatorPage ? 1 : 0));
            doc.SetValueAsInt(SaveKey, DeleteBacksideOfSeparatorKey, (this.DeleteBacksideOfSeparator ? 1 : 0));
            doc.SetValueAsInt(SaveKey, ActionKey, (int)this.Action);
            doc.SetValueAsInt(SaveKey, ItemCountKey, items.Count);
            // The header is saved before the items and Child run, because each of them loads and
            // saves the same file on its own.
            doc.Save(fileName);

            for (int i = 0; i < items.Count; i++)
            {
                // Items go to JobSeparation.Item0, JobSeparation.Item1 and so on in list order,
                // which is the order Load restores.
                string section = SaveKey + ".Item" + i.ToString(CultureInfo.InvariantCulture);
                items[i].Save(fileName, section);
            }

            if (this.Child != null)
            {
                this.Child.Save(fileName, SaveKey + "." + ChildKey);
            }
        }
        
        /// <summary>
        /// Writes a nested level under parentSetction + .JobSeparation, using the same layout and
        /// order as the public Save.
        /// </summary>
        internal void Save(string file, string parentSetction)
        {
            IniDocument doc = new IniDocument();
            doc.Load(file);
            
            string saveKey = parentSetction + ".JobSeparation";
            
            doc.SetValueAsInt(saveKey, UserJobSeparationKey, (this.UseJobSeparation ? 1 : 0));
            doc.SetValueAsInt(saveKey, DeleteSeparatorPageKey, (this.DeleteSeparatorPage ? 1 : 0));
            doc.SetValueAsInt(saveKey, DeleteBacksideOfSeparatorKey, (this.DeleteBacksideOfSeparator ? 1 : 0));
            doc.SetValueAsInt(saveKey, ActionKey, (int)this.Action);
            doc.SetValueAsInt(saveKey, ItemCountKey, items.Count);
            
            doc.Save(file);

            for (int i = 0; i < items.Count; i++)
            {
                string section = parentSetction + ".JobSeparation.Item" + i.ToString(CultureInfo.InvariantCulture);
                items[i].Save(file, section);
            }

            if (this.Child != null)
            {
                this.Child.Save(file, saveKey + "." + ChildKey);
            }
        }

        /// <summary>
        /// フィルタを選択
        /// </summary>
        /// <remarks>先頭に移動させる</remarks>
        /// <param name="typeId">種別ID</param>
        public void SelectFilter(Guid typeId)
        {
            // Swaps the first match found after index 0 with the item at index 0, so the other
            // items do not keep their order: [A, B, C] with C selected becomes [C, B, A]. Nothing
            // changes when the type is absent. If index 0 already has the type, a later item of
            // the same type is still swapped in.
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].TypeId == typeId && i != 0 && this.FilterCount > 1)
                {
                    IImageFilterSetting f = items[i];
                    items[i] = items[0];
                    items[0] = f;
                    break;
                }
            }
        }

        /// <summary>
        /// フィルタを取得
        /// </summary>
        /// <param name="typeId">種別ID</param>
        /// <returns>フィルタ</returns>
        public IImageFilterSetting GetItem(Guid typeId)
        {
            // Returns the first item with the given TypeId, or null when none matches.
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].TypeId == typeId)
                {
                    return items[i];
                }
            }

            return null;
        }
    }
}
