/*
 * Drives one scanner for the UI. It turns a named device into device info, capabilities and
 * settings, and builds the ProjectManager that the rest of the class reads. Choosing a device goes
 * from Initialize or ShowDeviceSelecter through SelectDevice and LoadDeviceSettings into
 * SetDevice, and then InitializeAction loads the action store, so a device must be set up before
 * ScanProfiles, Actions or StartScan are used. A scan goes from the public StartScan through the
 * private StartScan and BeginScan into DoScan. Scanned file names come back over an anonymous pipe
 * whose client handle reaches the scan context through PipeServerHandleString, and StartFileServer
 * feeds those names into a ScannedImageQueue. The static methods at the end download an add-on
 * archive, unzip it into a temp folder and run its setup program.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Interop;


using DocumentCaptureCore;
using Microsoft.Win32;
using ProjectManager = ScanManager.ProjectManager;

using System.Windows;
using System.Windows.Threading;
using ScanManager.Properties;
using System.IO;
namespace ScanManager {
	public class ScanController {
		/// <summary>
		/// Flag values passed as uType to SHMessageBoxCheck; they mirror the standard Win32 message
		/// box button and icon flags.
		/// </summary>
		public enum MessageBoxCheckFlags : uint
		{
		    MB_OK = 0x00000000,
		    MB_OKCANCEL = 0x00000001,
		    MB_YESNO = 0x00000004,
		    MB_ICONHAND = 0x00000010,
		    MB_ICONQUESTION = 0x00000020,
		    MB_ICONEXCLAMATION = 0x00000030,
		    MB_ICONINFORMATION = 0x00000040
		}

		/// <summary>
		/// Shell message box imported by ordinal from shlwapi. It offers a don't-show-again choice
		/// that is remembered under the value name given in pszRegVal, so later calls may return at
		/// once without showing anything.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("shlwapi.dll", EntryPoint="#185", ExactSpelling=true)]
		public static extern int SHMessageBoxCheck([System.Runtime.InteropServices.In] System.IntPtr hwnd, [System.Runtime.InteropServices.In] string pszText, [System.Runtime.InteropServices.In] string pszTitle, [System.Runtime.InteropServices.In] ScanController.MessageBoxCheckFlags uType, [System.Runtime.InteropServices.In] int iDefault, [System.Runtime.InteropServices.In] string pszRegVal);

		/// <summary>
		/// Replaced by a new connection on each DoScan call and handed to the scan context there.
		/// </summary>
		DocumentCaptureCore.DeviceConnection connection;
		/// <summary>
		/// Project state of the current device. It is null when no device is chosen or SetDevice
		/// rejected one, and ShowDeviceSelecter restores the earlier value when the device may not
		/// change.
		/// </summary>
		ProjectManager projectManager;
		/// <summary>
		/// Created by InitializeAction; Actions reads it, so it must be loaded before Actions is
		/// enumerated.
		/// </summary>
		ActionStore actionDataStore;
		object lockObj = new object();

		private const string OfficePluginUri = "https://files.scanvendor.example/dsc/du/02/DriverDownloadInfo.do?LG2=E2&CN2=US&CTI=61&PRN=ScanSmart%20Office%20Plugin&OSC=S64&DL";

		public string DriverName
		{
			get
			{
				// Each step tolerates null, so with no device this yields an empty string instead
				// of throwing.
				return this.projectManager?.Device?.DriverInfo?.Name ?? string.Empty;
			}
		}

		public System.Collections.Generic.IEnumerable<ScanSetting> ScanProfiles
		{
			get
			{
				// Profiles are fetched again on every enumeration, so a caller that enumerates
				// twice queries ScanProfilesManager twice.
				foreach (ScanSetting scanProfile in ScanProfilesManager.GetProfiles(this.projectManager.Device))
				{
					yield return scanProfile;
				}
				yield break;
			}
		}

		public System.Collections.Generic.IEnumerable<ProjectInfo> Projects
		{
			get
			{
				// Deferred query: predefined projects are filtered out only when the result is
				// enumerated.
				return from project in this.projectManager?.Projects
												   where !project.Predefined
												   select project;
			}
		}

		public System.Collections.Generic.IEnumerable<DcpAction> Actions
		{
			get
			{
				System.Collections.Generic.List<ActionManager> orderList = new System.Collections.Generic.List<ActionManager>();
				System.Collections.Generic.IEnumerable<DcpAction> enumerable;
				// Before filtering, each manager's OrderHint and Enabled are overwritten from the
				// saved ActionOptions, keyed by the string form of its type id. Enumerating this
				// property therefore changes the managers themselves.
				foreach (ActionManager actionManager in this.actionDataStore.Item)
				{
					string key = actionManager.TypeId.ToString();
					if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(key))
					{
						actionManager.OrderHint = AppGlobalSettings.Instance.ActionOptions[key].OrderHint;
						actionManager.Enabled = AppGlobalSettings.Instance.ActionOptions[key].Visible;
					}
					// Only actions with a real type id that support one-time use and are still
					// enabled after the option overlay go on.
					if (actionManager.TypeId != Guid.Empty && actionManager.IsOnetimeActionSupported && actionManager.Enabled)
					{
						orderList.Add(actionManager);
					}
				}

				// Sorted ascending by OrderHint, so an action with hint 1 is yielded before one
				// with hint 3; each survivor is wrapped in a new DcpAction.
				enumerable = from am in orderList
							 where am.TypeId != Guid.Empty && am.IsOnetimeActionSupported && am.Enabled
							 orderby am.OrderHint
							 select new DcpAction(am);
				foreach (DcpAction dcpAction in enumerable)
				{
					yield return dcpAction;
				}
				yield break;
			}
		}

		public ProjectManager ProjectManager
		{
			get
			{
				return this.projectManager;
			}
		}

		/// <summary>
		/// Set by the public StartScan just before the scan, so DoScan can pass the pipe's client
		/// handle on to the scan context.
		/// </summary>
		public string PipeServerHandleString
		{
			get;
			internal set;
		}
		/// <summary>
		/// Last file name in the scan response. StartFileServer compares it with the last name it
		/// read to decide whether one more pipe read is needed.
		/// </summary>
		string FinalFileName = string.Empty;
		/// <summary>
		/// Sentinel profile id: passing it to StartScan selects the batch-job scan settings instead
		/// of a stored profile.
		/// </summary>
		public static Guid BatchScanId = new Guid("{202252C6-9FA9-4C97-91D2-7BAAD39323B3}");
		public ScanController()
		{
		}

		/// <summary>
		/// Named system semaphore with one slot. It is static, so it is created by the first scan
		/// that reaches the finish step and is then shared by all instances.
		/// </summary>
		static Semaphore ScanFinishSemaphore;

		/// <summary>
		/// Reads file names from the pipe until the token is cancelled and pushes each into the
		/// queue in arrival order; it runs alongside the scan started by StartScan.
		/// </summary>
		async void StartFileServer(System.IO.Pipes.AnonymousPipeServerStream pipeServer, CancellationToken token, ScannedImageQueue queue = null)
		{
			byte[] buff = new byte[1024];
			string LastReadFileName = string.Empty;
			do
			{
				try
				{
					// Cancelling the token ends a pending read with TaskCanceledException, which
					// leaves the loop.
					await pipeServer.ReadAsync(buff, 0, 1024, token);
				}
				catch (TaskCanceledException)
				{
					break;
				}

				try
				{
					// Each message is read into a 1024-byte buffer, decoded as UTF-16, and
					// stripped of trailing NUL characters. For example, a 5-character name
					// followed by zero bytes decodes to those 5 characters plus NULs, and the trim
					// removes the NULs.
					string fileName = System.Text.Encoding.Unicode.GetString(buff).TrimEnd(new char[1]);
					// Decode or queue failures are swallowed, so one bad message does not stop the
					// loop.
					queue.PushBackQueue(fileName);
					LastReadFileName = fileName;
				}
				catch
				{
				}
			}
			while (!token.IsCancellationRequested);
			// デバイスとのやりとりが完了した時点で、最終の画像の処理が終わっているかどうかは分からない。終わっていない場合には、FINISH_FILENAME は届いてこない。
			// そのため、次の PollingInterval のタイミングで、pipeServer からの読み込み処理をしてしまうと無限に通信失敗する。
			if (FinalFileName != LastReadFileName)
			{
				// FinalFileName は、デバイスとのやりとり完了後すぐに届いているはずなので、ここで読み込み処理をしてしまっても通信失敗しないはず。
				// 通信失敗しても、メモリを食いつぶすくらいで致命的な障害でないため、通信失敗してしまうケースの対応は、ここでは行わない。
				pipeServer.Read(buff, 0, 1024);
				// Same decoding as in the loop; this picks up the final file whose name arrived
				// after cancellation.
				string fileName = System.Text.Encoding.Unicode.GetString(buff).TrimEnd(new char[1]);
				queue.PushBackQueue(fileName);
			}
		}

		/// <summary>
		/// Entry point for a scan. It prepares the pipe and image queue, picks settings from
		/// profileId and the device's selected setting type, runs the scan, then waits for image
		/// processing and reports its errors. It returns null when no settings apply or anything
		/// throws, since all exceptions are swallowed.
		/// </summary>
		internal async Task<ScanResponse> StartScan(System.Windows.Window parent, Guid profileId, IProgressInfo progress, IImageView view = null, bool? duplexOverride = null, int? fixUnittypeOverride = null)
		{
			Trace.WriteLine("StartScan() Enter");
			App.WriteLogToFile("StartScan() Enter");
			ScanResponse response = null;
			// Marks progress busy before any work starts; progress may be null here.
			SetBusyStatus(progress);
			// Cleared so that a name from an earlier scan cannot match the last name read in this
			// one.
			FinalFileName = string.Empty;
			try
			{
				using (CancellationTokenSource tokenSource = new CancellationTokenSource())
				{
					// Inbound pipe with an inheritable client handle, so another process can write
					// file names into it.
					using (System.IO.Pipes.AnonymousPipeServerStream pipeServer = new System.IO.Pipes.AnonymousPipeServerStream(System.IO.Pipes.PipeDirection.In, System.IO.HandleInheritability.Inheritable))
					{
						// Missing device data falls back to 0 for each queue parameter.
						int modelId = projectManager?.Device?.ModelId ?? 0;
						int DDEID = projectManager?.Device?.TextEnhance_DDEID ?? 0;
						int DDEVersion = projectManager?.Device?.TextEnhance_DDEAdvanced ?? 0;
						var queue = new ScannedImageQueue(modelId, DDEID, DDEVersion);
						// Image processing starts before scanning so files can be handled as they
						// arrive; the task's integer result is checked after the scan.
						Task<int> queueTask = queue.StartImageProcess(view);
						string pipeServerHandleString = pipeServer.GetClientHandleAsString();
						Task t = Task.Run(() =>
						{
							this.StartFileServer(pipeServer, tokenSource.Token, queue);
						});
						this.PipeServerHandleString = pipeServerHandleString;
						try
						{
							bool IsCustomSetting = false;
							ScanSetting settings = null;
							// The batch id takes precedence over the device's selected setting
							// type.
							if (profileId == BatchScanId)
							{
								settings = ScanProfilesManager.GetBatchJobModeScanSetting(this.ProjectManager.Device);
							}
							else
							{
								if (projectManager.DevSetting.SelectedSettingType == DeviceSettings.ScanSettingType.TYPE_CUSTOM)
								{
									settings = GetScanProfile(profileId);
								}
								else if (projectManager.DevSetting.SelectedSettingType == DeviceSettings.ScanSettingType.TYPE_RECOMMEND)
								{
									settings = ScanProfilesManager.GetAutoModeScanSetting(projectManager.Device);
								}
								else if (projectManager.DevSetting.SelectedSettingType == DeviceSettings.ScanSettingType.TYPE_ACVANCED)
								{
									// Advanced mode sends an empty setting and turns on the driver
									// UI, so the options are chosen there.
									settings = new ScanSetting();
									IsCustomSetting = true;
								}
							}
							// Any other setting type leaves settings null, so no scan runs and
							// response stays null.
							if (settings != null || IsCustomSetting)
							{
								App.WriteLogToFile(" call StartScan() in ScanController");
								response = await StartScan(parent, settings, duplexOverride, IsCustomSetting, fixUnittypeOverride);
								// Recorded for the final read check in StartFileServer; it is null
								// if the response has no files.
								FinalFileName = response.FileNames.LastOrDefault();
							}
						}
						finally
						{
							System.Threading.Thread.Sleep(100);
							// t.Wait が実行されるときには、もう t task 内で処理している自作 AnonymousPipeServerStream からの Read 時のブロック処理
							// では目的のデータを受信できない状態になっているようです。
							// t.Wait がデータの受信できない状態のまま待機する状態に入ると、このメソッドのリターンが返せなくなりアプリケーションが固まってしまう。
							// そのため、少し時間をあけてから t.Wait に入るようにして、前述の状態になることを回避する。
							// この対応を行う前提として、cancelowrokerasync で t 内でブロックしている処理の cancel を行う。
							// t.Wait() で終了まで待機をせずに、メソッドを抜けるようにした場合にはリリースビルドだとアプリケーションが
							// 固まることがある。
							tokenSource.Cancel();
							t.Wait();
							// Tells the queue that no more files are coming, once the pipe reader
							// has stopped pushing names.
							queue.NotifyFinishScan();
							progress.ProgressTitle = Properties.Resources.Processing_Label;
							// A result of -1 or -2 from the queue is reported to the user below;
							// other values pass silently.
							int result = await queueTask;
							if (ScanFinishSemaphore == null)
							{
								ScanFinishSemaphore = new Semaphore(1, 1, "Mivolix.ScanSmart.FinishScan");
							}
							if (result == -1)
							{
								// Message boxes go through the UI dispatcher because this
								// continuation may run off the UI thread.
								await System.Windows.Application.Current.Dispatcher.InvokeAsync(new Action(() =>
								{
									System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow,
									   Properties.Resources.MESSAGE_MEMORY_ERROR,
									   Properties.Resources.String_AppName,
									   MessageBoxButton.OK,
									   MessageBoxImage.Exclamation,
									   MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions()
									   );
								}));
							}
							if (result == -2)
							{
								await System.Windows.Application.Current.Dispatcher.InvokeAsync(new Action(() =>
								{
									System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow,
									   Properties.Resources.MESSAGE_ERROR_NOTSUPPORT_16BIT,
									   Properties.Resources.String_AppName,
									   MessageBoxButton.OK,
									   MessageBoxImage.Exclamation,
									   MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions()
									   );
								}));
							}
						}
					}
				}
			}
			catch { }

			// Reached on success and failure alike, so the busy state is cleared either way.
			if (progress != null)
			{
				progress.ProgressImage = null;
				progress.IsBusy = false;
			}
			return response;
		}
		/// <summary>
		/// Walks all profiles but keeps only the first one yielded. With no profiles it returns a
		/// fresh empty ScanSetting, never null.
		/// </summary>
		public ScanSetting GetScanProfile(Guid profileId)
		{
			ScanSetting result = new ScanSetting();
			int i = 0;
			foreach (ScanSetting scanProfile in this.ScanProfiles)
			{
				if (i == 0)
				{
					result = scanProfile;
				}
				i++;
			}

			return result;
		}

		/// <summary>
		/// Resets progress to a blank busy state; any exception from the progress object is
		/// swallowed.
		/// </summary>
		private void SetBusyStatus(IProgressInfo progress)
		{
			try
			{
				if (progress != null)
				{
					progress.IsBusy = true;
					progress.ProgressIcon = null;
					progress.ProgressText = string.Empty;
					progress.ProgressImage = null;
				}
			}
			catch { }
		}

		/// <summary>
		/// Zero-based lookup by position. A negative or too-large index returns null; for example,
		/// index 2 with two profiles gives null.
		/// </summary>
		public ScanSetting GetScanProfile(int index)
		{
			int i = 0;
			foreach (ScanSetting scanProfile in ScanProfiles)
			{
				if (i == index)
				{
					return scanProfile;
				}
				i++;
			}

			return null;
		}

		/// <summary>
		/// Builds the action store from the .adi files in the extensions folder for the current
		/// model and stores it under an action folder in the data folder. Does nothing when no
		/// device has been set up.
		/// </summary>
		internal void InitializeAction()
		{
			if (this.projectManager != null)
			{
				this.actionDataStore = new ActionStore(
					   System.IO.Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"),
					   this.projectManager.Device.ModelId
				   );
				string path = System.IO.Path.Combine(SpecialPath.DocumentCaptureDataFolder, "action");
				// Creates the folder if it is missing and does nothing if it exists.
				System.IO.Directory.CreateDirectory(path);
				this.actionDataStore.Location = path;
				this.actionDataStore.Load();
				// Shared with the project manager so both read the same loaded actions.
				this.projectManager.ActionDataStore = this.actionDataStore;
			}
		}
		// for USB, null:can't select, xml:OK and save data
		// for Network, null:can't select, xml:name is same and OK to select
		public void Initialize(IProgressInfo progress, System.Windows.Window parent, string deviceName, string Address, string serialNumber, bool canchangeDevice, bool ispushScan)
		{
			// When both name and address are given, the device is resolved without a dialog;
			// otherwise this goes straight to the selector.
			Trace.WriteLine("ScanController Initialize Enter");
			if (string.IsNullOrEmpty(deviceName) || string.IsNullOrEmpty(Address))
			{
				ShowDeviceSelecter(progress, parent, deviceName, Address, canchangeDevice);
			}
			else
			{
				// The cached device info is reused only when its driver name matches exactly;
				// otherwise the device is looked up by name.
				DeviceInfo di = DeviceInfo.CreateFromXmlFile();
				if (di?.DriverInfo.Name != deviceName)
				{
					di = null;
				}
				if (di == null)
				{
					var find = new DeviceManager();
					Trace.WriteLine("GetDeviceInfo Call");
					di = find.GetDeviceInfo(deviceName);
					// A successful lookup replaces the cache for next time.
					di?.SaveToXmlFile();
					Trace.WriteLine("GetDeviceInfo Call end");
				}
				if (di == null)
				{
					string deviceNameForID = string.Empty;
					var find = new DeviceManager();
					Trace.WriteLine("GetDeviceInfo Call");
					// Fallback lookup by id, where the id is the name with a fixed leading prefix
					// removed; a name without that prefix gives an empty id.
					if (deviceName.IndexOf("MIVOLIX ") == 0)
					{
						deviceNameForID = deviceName.Substring("MIVOLIX ".Length);
					}
					else
					{
						//デバイス名称にEPSON が含まれない可能性があるが 問題無い
					}
					di = find.GetDeviceInfoFromId(deviceNameForID);
					di?.SaveToXmlFile();
					Trace.WriteLine("GetDeviceInfo Call end");
				}

				Trace.WriteLine("Create device info finish");
				if (di != null)
				{
					// Serial refresh starts off here, though SetDevice may still turn it on.
					SelectDevice(progress, parent, di, Address, ispushScan, false);
				}
				else
				{
						//対応機種出ない can't select device
				}
				// SetDevice nulls projectManager on any rejection, so this falls back to the
				// selector unless in push-scan mode.
				if ((projectManager?.Device == null) && !ispushScan)
				{
					ShowDeviceSelecter(null, parent, deviceName, Address, canchangeDevice);
				}
			}
			Trace.WriteLine("ScanController Initialize Leave");
		}

		/// <summary>
		/// Shows the device finder and returns whether a device is set afterward. Each device the
		/// user tries goes through CanSelectDeviceDelegate, which resolves and applies it at once.
		/// </summary>
		public bool ShowDeviceSelecter(IProgressInfo progress, System.Windows.Window parent, string deviceName = null, string adress = null, bool CanChangeDevice = false)
		{
			var dialog = new ScanManager.DeviceFinderWindow(deviceName, CanChangeDevice);

			// The previous address is only passed when a device name was given.
			if (!String.IsNullOrEmpty(deviceName))
			{
				dialog.PreviusAddress = adress;
			}

			try
			{
				dialog.Owner = parent;
			}
			catch (InvalidOperationException ex)
			{
				//KdmfRecoveryで失敗するので無視
			}
			// Kept so the prior device can be restored when the user may not change devices.
			ProjectManager oldProjec = projectManager;

			// Resolves the chosen device the same way as Initialize, then applies it with a forced
			// serial refresh. The dialog learns whether it worked from whether a device is now
			// set.
			dialog.CanSelectDeviceDelegate = delegate (Window owner, string name, string addr)
			{
				App.WriteLogToFile("CreateFromXmlFile call");

				DeviceInfo di = DeviceInfo.CreateFromXmlFile();
				if (di?.DriverInfo.Name != name)
				{
					App.WriteLogToFile("di?.DriverInfo.Name is changed");
					di = null;
				}
				if (di == null)
				{
					App.WriteLogToFile("di is null");
					var find = new DeviceManager();
					Trace.WriteLine("GetDeviceInfo Call");
					App.WriteLogToFile("diGetDeviceInfo Call");
					di = find.GetDeviceInfo(name);
					App.WriteLogToFile("SaveToXmlFile Call");
					di?.SaveToXmlFile();
					Trace.WriteLine("GetDeviceInfo Call end");
					App.WriteLogToFile("GetDeviceInfo Call end");
				}
				if (di == null)
				{
					string deviceNameForID = string.Empty;
					var find = new DeviceManager();
					Trace.WriteLine("GetDeviceInfo Call");
					if (name.IndexOf("MIVOLIX ") == 0)
					{
						deviceNameForID = name.Substring("MIVOLIX ".Length);
					}
					else
					{
						//デバイス名称にEPSON が含まれない可能性があるが 問題無い
					}
					di = find.GetDeviceInfoFromId(deviceNameForID);
					di?.SaveToXmlFile();
					Trace.WriteLine("GetDeviceInfo Call end");
				}
				SelectDevice(progress, owner, di, addr, false, true);
				return this.ProjectManager?.Device != null;
			};

			dialog.ShowDialog();
			// When changing is not allowed, any device chosen in the dialog is discarded and the
			// earlier project manager comes back.
			if (!CanChangeDevice)
			{
				projectManager = oldProjec;
			}
			return this.ProjectManager?.Device != null;
		}

		/// <summary>
		/// Shows loading progress around LoadDeviceSettings and clears it afterward. Failures are
		/// swallowed, leaving projectManager as SetDevice left it.
		/// </summary>
		private void SelectDevice(IProgressInfo progress, System.Windows.Window parent, DeviceInfo di, string address, bool ispushScan, bool IsNeedRefreshSerial)
		{
			Trace.WriteLine("SelectDevice Enter");
			App.WriteLogToFile("SelectDevice Enter");
			if (progress != null)
			{
				progress.IsBusy = true;
				progress.ProgressTitle = di.DriverInfo.Name;
				progress.ProgressText = Properties.Resources.Message_LoadingDevice;
				progress.ProgressIcon = null;
			}
			try
			{
				LoadDeviceSettings(parent, di, address, ispushScan, IsNeedRefreshSerial);
				Trace.WriteLine("LoadDeviceSettings call finish");
				App.WriteLogToFile("LoadDeviceSettings call finish");
				Trace.WriteLine("LoadDeviceSettings await finish");
			}
			catch (Exception e)
			{
			}

			if (progress != null)
			{
				progress.ProgressText = string.Empty;
				progress.IsBusy = false;
			}
			Trace.WriteLine("SelectDevice Leave");
		}
		/// <summary>
		/// SetDevice must run first, since InitializeAction uses the project manager that SetDevice
		/// builds or clears.
		/// </summary>
		private void LoadDeviceSettings(System.Windows.Window parent, DeviceInfo di, string address, bool ispushScan, bool IsNeedRefreshSerial)
		{
			Trace.WriteLine("LoadDeviceSettings Enter");
			App.WriteLogToFile("LoadDeviceSettings Enter");
			SetDevice(parent, di, address, ispushScan, IsNeedRefreshSerial);
			Trace.WriteLine("InitializeAction Call");
			App.WriteLogToFile("InitializeAction Call");
			InitializeAction();
			Trace.WriteLine("LoadDeviceSettings Leave");
			App.WriteLogToFile("LoadDeviceSettings Leave");
		}
		/// <summary>
		/// Builds the project manager for di. It gets capabilities from cache or from the scanner,
		/// checks the app version and OCR needs, loads or creates device settings, and stores
		/// last-used device data. Every rejection sets projectManager to null and returns early.
		/// </summary>
		private void SetDevice(System.Windows.Window parent, DeviceInfo di, string address, bool ispushScan, bool IsNeedRefreshSerial)
		{
			DeviceCapability cap = null;
			App.WriteLogToFile("IsSettingExists Call");
			// Cached capabilities are used unless a refresh is requested.
			if (DeviceCapability.IsSettingExists(di))
			{
				App.WriteLogToFile("CreateFromXmlFile Call");
				cap = DeviceCapability.CreateFromXmlFile(di);
				App.WriteLogToFile("CreateFromXmlFile finish");
			}

			// IOS3.2以前
			if(di.IsSupportAccountingApp)
			{
				// A device of this kind with no saved serial number forces a refresh, so the
				// serial can be stored further down.
				if (string.IsNullOrEmpty(AppGlobalSettings.Instance.LastSelectedScannerSerialNumber))
				{
					IsNeedRefreshSerial = true;
				}
			}

			if ((cap == null) || IsNeedRefreshSerial)
			{
				App.WriteLogToFile("new DeviceManager() call");
				var find = new DeviceManager();
				App.WriteLogToFile("new DeviceManager() finish");
				App.WriteLogToFile("GetScannerInfosAsync() call");
				// Queries the scanner at the given address; null means communication failed.
				cap = find.GetScannerInfosAsync(di.DriverInfo.Name, address, di);
				if (cap == null)
				{
					App.WriteLogToFile("GetScannerInfosAsync() fail");
					// An error box appears only for push scans or explicit refreshes; otherwise
					// the failure is silent.
					if (ispushScan || IsNeedRefreshSerial)
					{
						MessageBox.Show(parent ?? Application.Current.MainWindow,
							Properties.Resources.MESSAGE_COMMUNICATION_ERROR.Replace("\\n", Environment.NewLine),
							Properties.Resources.String_AppName,
							MessageBoxButton.OK,
							MessageBoxImage.Asterisk);
					}
					projectManager = null;
					return;
				}
				else
				{
					App.WriteLogToFile("GetScannerInfosAsync() success");
				}
			}
			// スキャン関係の情報取得ができたところで、互換性チェックを行うように変更
			App.WriteLogToFile("Support App ver check");
			// A running assembly version below the device's minimum rejects the device.
			if (Assembly.GetExecutingAssembly().GetName().Version < di.MinimunSupportAppVer)
			{
				MessageBox.Show(parent ?? Application.Current.MainWindow,
					Properties.Resources.Message_UnsupportedScanner.Replace("\\n", Environment.NewLine),
					Properties.Resources.String_AppName,
					MessageBoxButton.OK,
					MessageBoxImage.Asterisk);
				projectManager = null;
				return;
			}
			App.WriteLogToFile("Support OCR ver check");
			if (di.IsSupportExternalOCR)
			{
				// A device needing an external OCR engine is rejected unless the engine is
				// installed or the user installs it now.
				if (OcrEngineConfiguration.IsExternalOCRInstalled() == false)
				{
					if (ShowNuanceDownloadConfirmation(parent, OCRCompType.Pro) == false)
					{
						MessageBox.Show(parent ?? Application.Current.MainWindow,
							Properties.Resources.MESSAGE_INSTALL_OCR_FAIL,
							Properties.Resources.String_AppName,
							MessageBoxButton.OK,
							MessageBoxImage.Asterisk);
						projectManager = null;
						return;
					}
				}
			}

			App.WriteLogToFile("DeviceSettings check");
			DeviceSettings settings;
			// Saved settings take precedence over defaults derived from the capabilities.
			if (DeviceSettings.IsSettingExists(di))
			{
				App.WriteLogToFile("CreateFromXmlFile");
				settings = DeviceSettings.CreateFromXmlFile(di);
			}
			else
			{
				App.WriteLogToFile("new DeviceSettings(di, cap);");
				settings = new DeviceSettings(di, cap);
			}

			// IOS3.2以降も、保存先の存在チェックをする必要あり。（フローの修正が必要かもしれないので別チケットでお願いしますているので、ここでは、デフォルト値の保存確認をする。）
			App.WriteLogToFile("GetSaveSettingPath");
			string defaultSaveSettingsPath = ApplicationUtility.GetSaveSettingPath();
			// Writes a default save-setting file only when none exists, passing the negation of
			// the photo-mode capability.
			if (!File.Exists(defaultSaveSettingsPath))
			{
				App.WriteLogToFile("new SaveSetting(!cap.IsSupportPhotoMode)");
				new SaveSetting(!cap.IsSupportPhotoMode).Save(defaultSaveSettingsPath);
			}


			// From here on the device is accepted.
			projectManager = new ProjectManager(di, settings, cap);
			// Global settings are rewritten only when the device name or address changed.
			if (AppGlobalSettings.Instance.LastSelectedScannerDSName != di.DriverInfo.Name || AppGlobalSettings.Instance.LastSelectedScannerAddress != address)
			{
				App.WriteLogToFile("update lastSelectedScanner info");
				AppGlobalSettings.Instance.LastSelectedScannerDSName = di.DriverInfo.Name;
				AppGlobalSettings.Instance.LastSelectedScannerAddress = address;
				// IOS3.2以前は使わないのに保存しないように対応
				if (di.IsSupportAccountingApp || App.LaunchMode == App.ScanSmartLaunchMode.NormalMode || App.LaunchMode == App.ScanSmartLaunchMode.PushScanMode)
				{
					App.WriteLogToFile("AppGlobalSettings.SaveToXmlFile();");
					AppGlobalSettings.SaveToXmlFile();
				}
			}
			App.WriteLogToFile("di.IsShowStatusNotification {0}", di.IsShowStatusNotification);
			// Records the connection in the per-user registry. USB and network devices use
			// different value names, and only network devices keep the address.
			if (di.IsShowStatusNotification)
			{
				if (address != "USB")
				{
					Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\MIVOLIX\\MivolixScanManager\\", "LastConnectDate", DateTime.Now.ToString("yyyyMMdd"));
					Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\MIVOLIX\\MivolixScanManager\\", "LastConnectAddress", address);
					Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\MIVOLIX\\MivolixScanManager\\", "LastConnectDS", di.DriverInfo.Name);
				}
				else
				{
					Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\MIVOLIX\\MivolixScanManager\\", "LastConnectDate", DateTime.Now.ToString("yyyyMMdd"));
					Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\MIVOLIX\\MivolixScanManager\\", "LastUSBConnectDS", di.DriverInfo.Name);
				}
			}
			App.WriteLogToFile("IsNeedRefreshSerial {0}", IsNeedRefreshSerial);
			// For devices of the accounting kind the fresh serial is saved to disk; otherwise the
			// serial is cleared in memory only.
			if (IsNeedRefreshSerial)
			{
				// IOS3.2以前は使わないのに保存しないように対応
				App.WriteLogToFile("IsSupportAccountingApp {0}", di.IsSupportAccountingApp);
				if (di.IsSupportAccountingApp)
				{
					AppGlobalSettings.Instance.LastSelectedScannerSerialNumber = cap.SerialNumber;
					AppGlobalSettings.SaveToXmlFile();
				}
				else
				{
					AppGlobalSettings.Instance.LastSelectedScannerSerialNumber = string.Empty;
				}
			}
			App.WriteLogToFile("SetupOcrEngineConfiguration call");
			// OCR configuration follows the accepted device.
			OcrEngineConfiguration.Instance.SetupOcrEngineConfiguration(di);
			App.WriteLogToFile("SetupOcrEngineConfiguration finish");

			// 起動した日時を SSRC のために更新
			Registry.SetValue(
				@"HKEY_CURRENT_USER\Software\MIVOLIX\Software Updater\Control\ScanSmart",
				"LastBootDate",
				DateTime.Now.ToString("yyyy;MM;dd"),
				RegistryValueKind.String);
			App.WriteLogToFile("di.DriverInfo.Name == {0}", di.DriverInfo.Name);
			// One specific model shows a notice if no transfer-after-scan action is set;
			// SHMessageBoxCheck keeps the don't-show-again choice under the given value name.
			if ((di.DriverInfo.Name == "MIVOLIX FF-680W") && string.IsNullOrEmpty(AppGlobalSettings.Instance.TransferAfterScanningActionId))
			{
				WindowInteropHelper WindowInteropHelper = new WindowInteropHelper(parent ?? Application.Current.MainWindow);
				SHMessageBoxCheck(WindowInteropHelper.Handle,
								  Properties.Resources.MESSAGE_FOR_FF_MODEL,
								  Properties.Resources.String_AppName,
								  ScanController.MessageBoxCheckFlags.MB_ICONINFORMATION,
								  0,
								  "MivolixScanSmart.ff680w.msg");
			}
		}

		/// <summary>
		/// Chooses which OCR component is downloaded and which installed check decides success.
		/// </summary>
		public enum OCRCompType
		{
			Pro,
			Normal
		}

		/// <summary>
		/// Minimal IWin32Window wrapper around a window handle.
		/// </summary>
		class DummyWindow : System.Windows.Forms.IWin32Window
		{
			public DummyWindow(IntPtr handle)
			{
				Handle = handle;
			}

			public IntPtr Handle { get; private set; }

		}

		/// <summary>
		/// Gets the window handle on the UI thread, then runs BeginScan on a thread-pool thread and
		/// returns its response.
		/// </summary>
		private async Task<ScanResponse> StartScan(System.Windows.Window window, ScanSetting setting, bool? duplexOverride, bool showUI, int? unitOverride)
		{
			Trace.WriteLine("StartScan() Enter");
			App.WriteLogToFile("StartScan() Enter");
			ScanResponse response = null;
			System.IntPtr paramHandle = System.IntPtr.Zero;
			await Task.Run(() =>
			{
				// Repeats until the handle is non-zero only when the driver UI is shown and a
				// window exists; otherwise one pass is enough, and a zero handle may be passed on.
				do
				{
					Application.Current.Dispatcher.Invoke(() =>
					{
						DummyWindow windowHandle = new DummyWindow(new WindowInteropHelper(window).Handle);
						paramHandle = windowHandle.Handle;
					});
				} while ((paramHandle == System.IntPtr.Zero) && showUI && window != null);
			});
			// The scan runs off the UI thread, so the dispatcher stays free for the dialogs and
			// message boxes raised during it.
			await Task.Run(async () =>
			{
				App.WriteLogToFile("Call BeginScan() ");
				response = await BeginScan(window, setting, paramHandle, duplexOverride, showUI, unitOverride);
			});

			return response;
		}
		private bool IsScanSettingTypeRecommendCheck()
		{
			// No project, settings or type counts as recommend, so in that case this returns true.
			return (this.projectManager?.DevSetting?.SelectedSettingType ?? DeviceSettings.ScanSettingType.TYPE_RECOMMEND) == DeviceSettings.ScanSettingType.TYPE_RECOMMEND;
		}
		private bool IsScanSettingTypeCustomCheck()
		{
			// False when the type is unknown, since the fallback is recommend.
			return (this.projectManager?.DevSetting?.SelectedSettingType ?? DeviceSettings.ScanSettingType.TYPE_RECOMMEND) == DeviceSettings.ScanSettingType.TYPE_CUSTOM;
		}
		private bool IsScaSettingColorAutoCheck()
		{
			// True when no color type is known.
			return (this.projectManager?.DevSetting?.DrvImageType ?? DrvColorType.kDrvColorTypeAuto) == DrvColorType.kDrvColorTypeAuto;
		}
		private bool IsBatchScanMode()
		{
			// JPEG and PDF save launch modes count as batch mode.
			if (App.LaunchMode == App.ScanSmartLaunchMode.JpegSaveMode || App.LaunchMode == App.ScanSmartLaunchMode.PDFSaveMode)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Writes the setting to a temp file, builds the scan context, runs the device scan and
		/// converts the result into a ScanResponse. The temp file is deleted on every path.
		/// </summary>
		private async Task<ScanResponse> DoScan(ScanSetting setting, System.IntPtr windowHandle, bool? duplexOverride, bool showUI = false, int? unitOverride = null)
		{
			Trace.WriteLine("DoScan() Enter");
			App.WriteLogToFile("DoScan() Enter");
			string tempSettingFile = string.Empty;
			try
			{
				// Creates an empty temp file that the setting then fills; the scan context gets
				// its path.
				tempSettingFile = System.IO.Path.GetTempFileName();
				setting.Save(tempSettingFile);
				int? documentSize = null;
				// An automatic document size sends null, leaving the size to the driver.
				if (projectManager.DevSetting.SelectedDocumentSize != DrvDocumentSize.kDrvDocumentSizeAuto)
				{
					documentSize = (int)projectManager.DevSetting.SelectedDocumentSize;
				}
				int? checkbox = null;
				// checkbox becomes 0 only outside batch mode, with mono high-speed enabled, and
				// with either the custom type plus auto color or the recommend type; otherwise
				// null is passed.
				if (!IsBatchScanMode() && projectManager.DevSetting.IsEnabledMonoHighSpeedScan == true)
				{
					if ((IsScanSettingTypeCustomCheck() && IsScaSettingColorAutoCheck() == true)
						|| IsScanSettingTypeRecommendCheck())
					{
						checkbox = 0;
					}
				}

				int? scanSettingType = null;
				scanSettingType = (int)projectManager.DevSetting.SelectedSettingType;
				var scanContext = new ScanContext(
					windowHandle,
					projectManager?.Device?.DriverInfo?.Name,
					tempSettingFile,
					AppGlobalSettings.Instance.LastSelectedScannerAddress,
					setting.NeedReset,
					duplexOverride,
					setting.NeedRawImage,
					documentSize,
					projectManager?.Device?.IsSupportAccountingApp ?? false,
					checkbox,
					unitOverride,
					scanSettingType);

				// A new connection is made for each scan; the field keeps only the latest one.
				connection = new DocumentCaptureCore.DeviceConnection(false);

				scanContext.IsPreviewScan = false;
				scanContext.IsShowUI = showUI;
				scanContext.IsSilent = false;
				scanContext.IsContinueScanMode = false;
				scanContext.Connnect(connection);
				// The pipe handle is attached only when StartScan has published one.
				if (!string.IsNullOrEmpty(this.PipeServerHandleString))
				{
					scanContext.PipeServerHandleString = this.PipeServerHandleString;
				}

				//3.2ベータ修正
				App.WriteLogToFile("scanContext created {0}", scanContext);
				App.WriteLogToFile("call DeviceRunner.DoScan ");
				DocumentCaptureCore.ScanImageResult result = await DocumentCaptureCore.DeviceRunner.DoScan(scanContext);
				// A communication failure reopens the device selector on the UI thread, and this
				// method is blocked until the selector closes.
				if (result.Code == DocumentCaptureCore.ScanResult.Communication)
				{
					Application.Current.Dispatcher.Invoke(() =>
					{
						ShowDeviceSelecter(null, Application.Current.MainWindow, this.projectManager?.Device?.DriverInfo?.Name);
					});
				}
				// A null result, or null parts of it, fall back to an exception code and null
				// lists.
				var rsult = new ScanResponse(result?.Code ?? ScanResult.Exception, result?.Files?.ToList(), result?.PropDict);
				return rsult;
			}
			catch (OperationCanceledException)
			{
				// ignore
			}
			catch (ApplicationException e)
			{
				// Application exceptions are shown with their message; other exceptions drop
				// through to the generic failure response.
				await Application.Current.Dispatcher.InvokeAsync(new Action(() =>
				{
					System.Windows.MessageBox.Show(Application.Current.MainWindow,
					   e.Message,
					   ScanManager.Properties.Resources.String_AppName,
					   MessageBoxButton.OK,
					   MessageBoxImage.Exclamation,
					   MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions()
					   );
				}));
			}
			catch (Exception e)
			{

			}
			finally
			{
				try
				{
					// Cleanup errors are ignored so they cannot replace the scan result.
					setting.DeleteSetting(tempSettingFile);
					File.Delete(tempSettingFile);
				}
				catch
				{
				}
			}

			// Reached only after a caught exception: an exception code with an empty file list.
			return new ScanResponse(ScanResult.Exception, new List<string>(), null);
		}

		/// <summary>
		/// Keeps an IPC connection open for the driver name while the scan runs; it is disposed
		/// when DoScan completes or throws.
		/// </summary>
		private async Task<ScanResponse> BeginScan(System.Windows.Window window, ScanSetting setting, IntPtr windowHandle, bool? duplexOverride, bool showUI, int? unitOverride)
		{
			Trace.WriteLine("BeginScan() Enter");
			App.WriteLogToFile("BeginScan() Enter ");
			using (new AppScanIPCConnection(this.projectManager?.Device?.DriverInfo?.Name, scanStarted))
			{
				App.WriteLogToFile("call DoScan() ");
				return await DoScan(setting, windowHandle, duplexOverride, showUI, unitOverride);
			}
		}

		private void scanStarted(object sender, EventArgs e)
		{
		}

		private void RefreshProjectInformation(System.Collections.Generic.IEnumerable<ProjectInfo> projects)
		{
		}

		/// <summary>
		/// Asks whether to download the office add-on. On yes, it downloads inside a progress
		/// dialog, installs, rechecks the OCR add-on and returns whether office support is now on.
		/// Every other path returns false.
		/// </summary>
		public bool ShowDownloadConfirmation(System.Windows.Window owner)
		{
			var dialog = new PluginDownloadConfirmationWindow();
			dialog.Owner = owner;
			var result = dialog.ShowDialog();
			if (result == true && dialog.Result == MessageBoxResult.Yes)
			{
				string downloadedFile=string.Empty;
				try
				{
					// The progress dialog runs the download, and the captured variable receives
					// the temp file path.
					var pdialog = new ProgressDialog(() => downloadedFile = DownloadAddon());
					pdialog.Owner = owner;
					result = pdialog.ShowDialog();
					if (result == true)
					{
						InstallOfficeAddon(downloadedFile);
						OcrEngineConfiguration.Instance.VerifyOcrAddon();
						return OcrEngineConfiguration.Instance.IsNuanceOfficeSupported;
					}
					else
					{
						System.Windows.MessageBox.Show(Resources.String_PluginDownloadError);
					}
				}
				catch // Network Error
				{
					System.Windows.MessageBox.Show(Resources.String_PluginDownloadError);
					try
					{
						// Removes a partial download; downloadedFile may still be empty if the
						// download never returned.
						File.Delete(downloadedFile);
					}
					catch
					{
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Copies the add-on from the fixed URL into a new temp file in 1024-byte chunks, blocking
		/// on the response stream.
		/// </summary>
		static string DownloadAddon()
		{
			var tempFile = Path.GetTempFileName();
			var httpClient = new System.Net.Http.HttpClient();
			var url = OfficePluginUri;
			using (var writeStream = new FileStream(tempFile, FileMode.Create))
			{
				using (Stream readStream = httpClient.GetStreamAsync(url).Result)
				{
					var buffer = new byte[1024];
					var read = readStream.Read(buffer, 0, 1024);
					while (read > 0)
					{
						writeStream.Write(buffer, 0, read);
						read = readStream.Read(buffer, 0, 1024);
					}
				}
			}
			return tempFile;
		}
		/// <summary>
		/// Clears and recreates a fixed temp folder, unzips the download there and waits for the
		/// setup program at a fixed relative path; any failure is ignored.
		/// </summary>
		static void InstallOfficeAddon(string downloadedFile)
		{
			try
			{
				var tempDir = Path.Combine(Path.GetTempPath(), "ObreTix_DL");
				if (Directory.Exists(tempDir))
				{
					Directory.Delete(tempDir, true);
				}
				Directory.CreateDirectory(tempDir);
				System.IO.Compression.ZipFile.ExtractToDirectory(downloadedFile, tempDir);
				System.Diagnostics.Process.Start(Path.Combine(tempDir, "Data\\Setup.exe")).WaitForExit();
			}
			catch// installation error
			{
			}
		}


		/// <summary>
		/// OCR counterpart of ShowDownloadConfirmation. It downloads with progress, installs when a
		/// file exists, then reports whether the chosen component type is installed.
		/// </summary>
		public static bool ShowNuanceDownloadConfirmation(System.Windows.Window owner, OCRCompType ocrCompTypeValue)
		{
			var dialog = new PluginDownloadConfirmationWindow();
			dialog.Owner = owner;
			dialog.message.Text = Properties.Resources.MESSAGE_DOWNLOAD_OCR_COMP_PRO;
			var result = dialog.ShowDialog();
			if (result == true && dialog.Result == MessageBoxResult.Yes)
			{
				var downloadedFile=string.Empty;
				try
				{
					var pdialog= new ProgressDialog2();
					pdialog.action = () => downloadedFile = DownloadAddon(pdialog, ocrCompTypeValue);
					pdialog.Owner = owner;
					result = pdialog.ShowDialog();
					if (result == true)
					{
						// A cancelled download yields an empty path, so installation is skipped
						// and only the installed check runs.
						if (!string.IsNullOrEmpty(downloadedFile) && File.Exists(downloadedFile))
						{
							InstallOCRAddon(downloadedFile);
						}
						if (ocrCompTypeValue == OCRCompType.Pro)
						{
							return OcrEngineConfiguration.IsExternalOCRInstalled();
						}
						else
						{
							return OcrEngineConfiguration.IsOCRComponentInstalled();
						}

					}
					else
					{
						System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow,
							Properties.Resources.MESSAGE_DOWNLOAD_OCR_FAIL.Replace("\\n", Environment.NewLine),
							Properties.Resources.String_AppName,
							MessageBoxButton.OK,
							MessageBoxImage.Asterisk);
					}
				}
				catch // Network Error
				{
					System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow,
						Properties.Resources.MESSAGE_DOWNLOAD_OCR_FAIL.Replace("\\n", Environment.NewLine),
						Properties.Resources.String_AppName,
						MessageBoxButton.OK,
						MessageBoxImage.Asterisk);
					try
					{
						File.Delete(downloadedFile);
					}
					catch
					{
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Downloads the component chosen by ocrCompType and reports the total and running sizes to
		/// info. It returns the temp file path, or an empty string when cancelled.
		/// </summary>
		static string DownloadAddon(IProgressDialog2 info, OCRCompType ocrCompType)
		{
			var tempFile = Path.GetTempFileName();
			try
			{
				string OCRCompProURL = "https://files.scanvendor.example/dsc/du/02/DriverDownloadInfo.do?LG2=E2&CN2=US&CTI=61&PRN=OCR%20Component%20Pro&OSC=S64&DL";
				string OCRCompURL = "https://files.scanvendor.example/dsc/du/02/DriverDownloadInfo.do?LG2=E2&CN2=US&CTI=61&PRN=OCR%20Component&OSC=S64&DL";
				string url = string.Empty;
				if (ocrCompType == OCRCompType.Pro)
				{
					url = OCRCompProURL;
				}
				else
				{
					url = OCRCompURL;
				}
				var req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
				var res = (System.Net.HttpWebResponse)req.GetResponse();

				// ContentLength is -1 when the server sends no length, so the progress total may
				// be unknown.
				info.TotalSize = res.ContentLength;

				using (var writeStream = new FileStream(tempFile, FileMode.Create))
				{
					using (Stream readStream = res.GetResponseStream())
					{
						// A read that stalls for 30000 ms, that is 30 seconds, throws instead of
						// waiting on.
						readStream.ReadTimeout = 30000;
						var buffer = new byte[1024];
						var read = readStream.Read(buffer, 0, 1024);
						while (read > 0)
						{
							info.DownloadedSize += read;
							writeStream.Write(buffer, 0, read);
							read = readStream.Read(buffer, 0, 1024);

							// Cancellation is checked after each chunk is written, and stops the
							// loop with an empty path to return.
							if (info.IsCanceled)
							{
								tempFile = string.Empty;
								break;
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				App.WriteLogToFile("download error {0}", ex.ToString());
				// Logged and thrown on, so the caller shows the download failure message.
				throw ex;
			}
			return tempFile;
		}
		/// <summary>
		/// Works like InstallOfficeAddon but with its own temp folder. It searches all subfolders
		/// for Setup.exe and runs the first match, and nothing runs if none is found.
		/// </summary>
		static void InstallOCRAddon(string downloadedFile)
		{
			try
			{
				var tempDir = Path.Combine(Path.GetTempPath(), "ObreTix_DL_OCR");
				if (Directory.Exists(tempDir))
				{
					Directory.Delete(tempDir, true);
				}
				Directory.CreateDirectory(tempDir);
				System.IO.Compression.ZipFile.ExtractToDirectory(downloadedFile, tempDir);
				string[] files = Directory.GetFileSystemEntries(tempDir, "Setup.exe", SearchOption.AllDirectories);
				if (files.Length > 0)
				{
					System.Diagnostics.Process.Start(files[0]).WaitForExit();
				}
			}
			catch// installation error
			{
			}
		}
	}
}
