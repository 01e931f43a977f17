/*
 * Saves through ScanManager's SaveController while using FileNamingScheme2 naming. The constructor
 * replaces SaveSettings' scheme with a FileNamingScheme2 built from the given settings' scheme,
 * and encode managers for such schemes are FileEncodeManager2.
 */
namespace DralaNia
{
	using ScanManager;

	public class SaveController2 : ScanManager.SaveController
	{
		public SaveController2(SaveSetting saveSetting, System.Windows.Window parent) : base(saveSetting, parent)
		{
			this.SaveSettings.FileNamingScheme = new FileNamingScheme2(saveSetting.FileNamingScheme);
		}

		protected override ScanManager.FileEncodeManager CreateNewEncodeManager( ScanManager.FileNamingScheme scheme)
		{
			// With no scheme, FileEncodeManager2 is still used. Schemes of any other type get the
			// plain base manager.
			if (scheme == null)
				return new FileEncodeManager2();
			else if (scheme is FileNamingScheme2)
				return new FileEncodeManager2(scheme);
			else
				return new FileEncodeManager(scheme);
		}
	}
}
