/*
 * Holds image-enhancement switches and a model id as plain settable properties, with a copy
 * constructor that duplicates all four values.
 */
namespace ScanManager
{
    public class ImageEnhancedInfo
    {

        public ImageEnhancedInfo()
        {
        }
        /// <summary>
        /// Copies each of the four properties, so the new object can change without affecting the
        /// source.
        /// </summary>
        public ImageEnhancedInfo(ImageEnhancedInfo info)
        {
            this.IsColoreEnhance = info.IsColoreEnhance;
            this.IsColorRestoration = info.IsColorRestoration;
            this.IsRedEyeCorrection = info.IsRedEyeCorrection;
            this.ModelId = info.ModelId;
        }

        public bool IsColorRestoration { get; set; }
        public bool IsRedEyeCorrection { get; set; }
        public bool IsColoreEnhance { get; set; }
        public int ModelId { get; set; }
    }
}
