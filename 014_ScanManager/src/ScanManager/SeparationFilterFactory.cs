/*
 * Maps a stored TypeId back to a new filter setting object. It keeps one prototype of each known
 * setting type and clones the one whose TypeId matches.
 */
namespace ScanManager
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 区切りフィルタ作成クラス
    /// </summary>
    public static class SeparationFilterFactory
    {
        private static IReadOnlyCollection<IImageFilterSetting> itemPrototypes;

        private static void InitPrototype()
        {
            if (itemPrototypes == null)
            {
                // Built once on first use, with seven prototypes, each created by its default
                // constructor.
                itemPrototypes = new List<IImageFilterSetting>()
                {
                    new FixedPageFilterSetting(),
                    new BlankPageFilterSetting(),
                    new OcrFilterSetting(),
                    new BarcodeFilterSetting(),
                    new FormFilterSetting(),
                    new SizeFilterSetting(),
                    new PatchCodeFilterSetting()
                };
            }
        }

        /// <summary>
        /// 作成
        /// </summary>
        /// <param name="typeId">種別ID</param>
        /// <returns>生成したオブジェクト</returns>
        public static IImageFilterSetting Create(Guid typeId)
        {
            if (itemPrototypes == null)
            {
                InitPrototype();
            }

            foreach (IImageFilterSetting prototype in itemPrototypes)
            {
                if (prototype.TypeId == typeId)
                {
                    // A clone is returned rather than the prototype itself. An id that matches no
                    // prototype returns null.
                    return (IImageFilterSetting)prototype.Clone();
                }
            }

            return null;
        }
    }
}
