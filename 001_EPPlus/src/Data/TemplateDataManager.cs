/*
 * Manages the template being edited. When the paper size changes, it carries existing items onto
 * the newly chosen template and rescales their coordinates. It adds and removes photos, cliparts
 * and messages, keeps their stacking order, converts coordinates between a centred origin and a
 * top-left origin, and reference-counts resource files in the template data folder. The shared
 * state is _dataRoot.editedPaperSize, which _data points at after a paper size change. Fixed
 * layers come from InitFixedZIndex, while movable items are kept on consecutive z-indices starting
 * at ItemZIndexBase by GetZIndexSortedItems and the renumbering loops. Resource counts live in
 * _resourceFileReferenceCount, keyed by lower-cased file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using EPPlus.Util;
using System.Text;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Globalization;

namespace EPPlus.Data
{
	public partial class TemplateDataManager : INotifyPropertyChanged
	{
		#region Paper size
		public void OnChangeCurrentPaperSizeID(string paperSizeID)
		{
			// If the edited template already has the requested ID, nothing is rebuilt; the edited
			// data is kept, and _data is only pointed at it when it is still unset.
			if(_dataRoot?.editedPaperSize != null)
			{
				if(_dataRoot?.editedPaperSize.paperSizeId == paperSizeID)
				{
					if(_data == null)
					{
						_data = _dataRoot.editedPaperSize;
					}
					return;
				}
			}

			// An empty or missing template list cannot supply any paper size, so state is reset
			// before throwing.
			if(_dataRoot?.paperSizeList == null || _dataRoot.paperSizeList.Count == 0)
			{
				// 情報を破棄し、例外を発生させる
				Initialize();

				throw new ReadInfoJsonException();
			}

			// The ?. in the lambda lets null entries in the list be skipped instead of failing the
			// search.
			TemplateData newPaperSize = _dataRoot?.paperSizeList.FirstOrDefault(o => { return (o?.paperSizeId == paperSizeID); });
			// First, unlike FirstOrDefault, throws when no entry is supported for the current
			// borderType, so this fallback either finds a template or ends the call with an
			// exception.
			if(newPaperSize == null)
			{
				// 選択されているテンプレートリストと paperSizeID が一致しない場合は、
				// テンプレート一覧でサポートされている最初の用紙サイズを採用する
				newPaperSize = _dataRoot?.paperSizeList.First(o => PrintManager.GetInstance().IsSupportedPaperSize(o.paperSizeId, _dataRoot.borderType));
			}

			// A template found by ID is still rejected here if the printer does not support it
			// with the current border type.
			if(newPaperSize == null || !PrintManager.GetInstance().IsSupportedPaperSize(newPaperSize.paperSizeId, _dataRoot.borderType))
			{
				// テンプレートの取得や印刷サイズのチェックに失敗した場合は、
				// 情報を破棄し、例外を発生させる
				Initialize();

				throw new TemplatePaparSizeException();
			}

			if(Data != null && !IsVertical)
			{
				// 縦横反転機能使用時、IsVertical==false、且つ、editedPaperSize!=nullのとき
				// IsVerticalプロパティにより、paperSizeIdに対応するレイアウト向きが縦となっている
				// こと示す様に余白および座標が補正されたテンプレートがeditedPaperSizeにセットされて
				// 返却されてくる（本メソッドコール前にセットしておく）ので、期待しているレイアウト
				// 向きのテンプレートを再取得し渡すことで、レイアウト向きが異なっていた場合の補正を
				// 正しく動作させる
				IsVertical = true;
				// IsVertical is held true only around this update and set back to false right
				// after, so the rest of the class sees its usual value.
				UpdateEditedPaperSizeData(newPaperSize);
				_data = _dataRoot.editedPaperSize;
				IsVertical = false;
			}
			else
			{
				UpdateEditedPaperSizeData(newPaperSize);
				// _data is set after the update so that Data refers to the newly built edited
				// template, not the previous one.
				_data = _dataRoot.editedPaperSize;
			}
		}

		/// <summary>
		/// Stores a copy of the chosen template, with fixed layers set, as editedPaperSize, then
		/// carries the previous template's content onto it. Margins, background pattern settings,
		/// photos, cliparts, messages, sender and frame dates are taken over, and centre points are
		/// scaled by the size ratio. For example, an old size of 1000x1500 and a new size of
		/// 2000x1500 give widthRatio 2 and heightRatio 1, so a clipart at CenterX 100 moves to 200
		/// and keeps its CenterY.
		/// </summary>
		private void UpdateEditedPaperSizeData(TemplateData newPaperSize)
		{
			// マージンおよび位置情報の補正に使用する
			var baseRect = PrintManager.GetInstance().BaseRect;

			var oldPaperSize = _dataRoot.editedPaperSize;
			var nextPaperSize = newPaperSize;

			// If no "5A" entry exists, the A5 template chosen earlier is used unchanged.
			if(PrintManager.GetInstance().IsModelDependedTarget(PrintManager.ModelDependedFlag.A5_10mmMargine) &&
				newPaperSize.paperSizeId == "A5")
			{
				// A5をマージン10mmで出力定義する機種の場合、印刷エリア情報は"5A"から取得する。
				var a5PaperSize = _dataRoot?.paperSizeList.FirstOrDefault(o => { return (o?.paperSizeId == "5A"); });
				if(a5PaperSize != null)
				{
					newPaperSize = new TemplateData(a5PaperSize);
					newPaperSize.paperSizeId = "A5";
				}
			}


			// Z-Index は固定
			InitFixedZIndex(newPaperSize);

			_dataRoot.editedPaperSize = new TemplateData(newPaperSize);

			// 使用履歴がない場合は終了
			if(oldPaperSize == null)
			{
				// Without a previous edited template there is nothing to carry over, so the new
				// template's own content stays.
				return;
			}

			var newEditedPaperSize = _dataRoot.editedPaperSize;

			// 余白の調整
			newEditedPaperSize.vergeData = new TemplateVergeData(oldPaperSize.vergeData);

			// 座標の調整
			float widthRatio = (float)newEditedPaperSize.size[0] / (float)oldPaperSize.size[0];
			float heightRatio = (float)newEditedPaperSize.size[1] / (float)oldPaperSize.size[1];

			// 背景パターンのサイズを調整する
			var oldBgPattern = oldPaperSize.backgroundData?.backgroundPattern;
			var newBgPattern = newEditedPaperSize.backgroundData?.backgroundPattern;
			if(oldBgPattern != null && newBgPattern != null)
			{
				// The previous pattern settings are kept but take the new template's pattern size,
				// and this happens only when both templates define a pattern.
				TemplateBackgndPattern replaceBgPattern = new TemplateBackgndPattern(oldBgPattern);
				replaceBgPattern.size = newBgPattern.size;
				newEditedPaperSize.backgroundData.backgroundPattern = replaceBgPattern;

			}

			// The same list object is assigned, so the photo items are moved over and adjusted in
			// place rather than duplicated.
			newEditedPaperSize.photos = oldPaperSize.photos;
			if(newEditedPaperSize.photos != null)
			{
				foreach(var photo in newEditedPaperSize.photos)
				{
					// Framed photos are refitted to the frame with the same index in the new
					// template; if no frame index matches, the photo is left as it was.
					if(photo.frameIndex > 0)
					{
						// フォトフレームに枚数している写真
						// →フレームに合わせる
						foreach(var imageFrame in newEditedPaperSize.imageFrames)
						{
							var itemIndex = imageFrame?.index;
							if(itemIndex == photo.frameIndex)
							{
								InitializePhotoToFitImageFrame(photo, imageFrame);
							}
						}
					}
					else
					{
						// フォトフレーム以外に配置している写真
						// →念のため、チェックして座標だけ修正
						photo.CenterX = (float)(photo.CenterX * widthRatio);
						photo.CenterY = (float)(photo.CenterY * heightRatio);


						// After ratio scaling, center is recomputed by AdjustCenter against the
						// printer's base rectangle.
						photo.center = AdjustCenter(photo.center, true, baseRect);
					}
				}
			}

			newEditedPaperSize.cliparts = oldPaperSize.cliparts;
			if(newEditedPaperSize.cliparts != null)
			{
				foreach(var clipart in newEditedPaperSize.cliparts)
				{
					// 座標のみ調整
					clipart.CenterX = (float)(clipart.CenterX * widthRatio);
					clipart.CenterY = (float)(clipart.CenterY * heightRatio);


					clipart.center = AdjustCenter(clipart.center, true, baseRect);
				}
			}

			newEditedPaperSize.messages = oldPaperSize.messages;

			if(newEditedPaperSize.messages != null)
			{
				foreach(var message in newEditedPaperSize.messages)
				{
					// 座標など調整
					var messageSize = message.size;
					if(messageSize != null)
					{
						// The int cast truncates, so a width of 301 scaled by 0.5 becomes 150.
						messageSize[0] = (int)(messageSize[0] * widthRatio);
						messageSize[1] = (int)(messageSize[1] * heightRatio);
					}
					message.CenterX = (float)(message.CenterX * widthRatio);
					message.CenterY = (float)(message.CenterY * heightRatio);

					message.center = AdjustCenter(message.center, true, baseRect);
				}
			}

			// The sender moves by ratio only; its size and center are not adjusted.
			newEditedPaperSize.sender = oldPaperSize.sender;
			if(newEditedPaperSize.sender != null)
			{
				// 座標のみ調整
				newEditedPaperSize.sender.CenterX = (float)(newEditedPaperSize.sender.CenterX * widthRatio);
				newEditedPaperSize.sender.CenterY = (float)(newEditedPaperSize.sender.CenterY * heightRatio);
				// senderはcenter補正不要
			}

			// Date info is copied only onto a new frame with the same index; old frames without a
			// match lose their date info.
			foreach(var oldFrame in oldPaperSize.imageFrames)
			{
				if(oldFrame.DateInfo != null)
				{
					var newFrame = newEditedPaperSize.imageFrames?.FirstOrDefault(o => o.index == oldFrame.index);
					if(newFrame != null)
					{
						newFrame.DateInfo = new TemplateImageDateTime(oldFrame.DateInfo);
						// 座標のみ調整
						newFrame.DateInfo.CenterX = (float)(newFrame.DateInfo.CenterX * widthRatio);
						newFrame.DateInfo.CenterY = (float)(newFrame.DateInfo.CenterY * heightRatio);
						// 表示用のコントロールの座標を補正する必要があるが、この関数はデータのみしか処理していないので対応なし
					}
				}
			}
		}
		#endregion Paper size

		// data.photos へのバインドはしない（保存する際に邪魔になるため）
		public bool InitializePhotoToFitImageFrame(TemplatePhoto photo, TemplateImageFrame frame)
		{
			// Fits a photo so it covers a frame. It returns false without touching the photo when
			// the image size cannot be read. Otherwise it limits the decode size for the frame,
			// scales the rotated size by that decode ratio, and places the photo's centre at the
			// frame centre converted to centred coordinates of editedPaperSize. It also clears the
			// rotation.
			var path = Path.Combine(_workingBaseDirPath, photo.CachePath);
			var orientation = ImageUtil.GetImageOrientation(path);

			Size orgSize = Size.Empty;
			Size rotatedSize = Size.Empty;
			if(!ImageUtil.GetImageSize(path, orientation, out orgSize, out rotatedSize))
			{
				return false;
			}

			var decodeSize = GetMaxDecodeSizeForFramePhotoForUI(frame);

			// The decode ratio is based on the unrotated size, but it is applied to the rotated
			// size below, so both stay consistent in orientation.
			var ratio = ImageUtil.CalculateReducedDecodeScale(new Size(orgSize.Width, orgSize.Height), decodeSize, true);

			rotatedSize.Width = rotatedSize.Width * ratio;
			rotatedSize.Height = rotatedSize.Height * ratio;

			var baseSize = GetImageSizeInfoFrame(frame, rotatedSize.Width, rotatedSize.Height);

			photo.CenterX = (float)ConvertCordinateX(frame.Left + frame.Width / 2, false, _dataRoot.editedPaperSize);
			photo.CenterY = (float)ConvertCordinateY(frame.Top + frame.Height / 2, false, _dataRoot.editedPaperSize);
			photo.angle = 0.0f;

			photo.DecodeScale = ratio;
			// Scale maps the decoded bitmap width to the cover width; for example, a 200x100 frame
			// and a 400x400 bitmap give a cover size of 200x200 and a Scale of 0.5.
			photo.Scale = (float)(baseSize.Width / rotatedSize.Width);
			photo.OriginalWidth = (int)orgSize.Width;
			photo.OriginalHeight = (int)orgSize.Height;

			return true;
		}

        /// <summary>
        /// Returns the smallest size with the bitmap's aspect ratio that fully covers the frame,
        /// overflowing on one axis. The larger of the two ratios wins. For example, a 200x100 frame
        /// and a 400x400 bitmap give ratios 0.5 and 0.25, so width 0.5 is used and the result is
        /// 200x200.
        /// </summary>
        public static Size GetImageSizeInfoFrame(TemplateImageFrame frame, double bitmapWidth, double bitmapHeight)
        {
            var baseSize = new Size(0, 0);

            var ratioWidth = frame.Width / bitmapWidth;
            var ratioHeight = frame.Height / bitmapHeight;

            if (ratioWidth >= ratioHeight)
            {
                baseSize.Width = frame.Width;
                baseSize.Height = bitmapHeight * ratioWidth;
            }
            else
            {
                baseSize.Width = bitmapWidth * ratioHeight;
                baseSize.Height = frame.Height;
            }

            return baseSize;
        }


		#region Project operation
		public void UpdateUserTemplate(Encoding encoding)
		{
			// Writes the whole DataRoot to the info JSON file in the template data folder, using
			// the given encoding.
			var infoPath = Path.Combine(TemplateDataDirPath, INFO_JSON_FILENAME);

			ProjectManager.UpdateJsonFile<TemplateDataRoot>(infoPath, encoding, DataRoot);
		}

		/// <summary>
		/// Deletes the working folder recursively and swallows any failure; the path is cleared
		/// either way, so later calls return at once.
		/// </summary>
		public void DeleteWorkingBaseDir()
		{
			if(_workingBaseDirPath == null)
			{
				return;
			}

			try
			{
				Directory.Delete(_workingBaseDirPath, true);
			}
			catch(Exception)
			{
				// ディレクトリが存在しない場合に Exception が発生するが、
				// 削除に失敗しても起動は可能＆リトライも面倒なので無視する
			}

			_workingBaseDirPath = null;
		}

		/// <summary>
		/// Same handling as DeleteWorkingBaseDir, applied to the thumbnail temp folder.
		/// </summary>
		public void DeleteWorkingForThumbnailTempDir()
		{
			if(_workingForThumbnailTempDirPath == null)
			{
				return;
			}

			try
			{
				Directory.Delete(_workingForThumbnailTempDirPath, true);
			}
			catch(Exception)
			{
				// ディレクトリが存在しない場合に Exception が発生するが、
				// 削除に失敗しても起動は可能＆リトライも面倒なので無視する
			}

			_workingForThumbnailTempDirPath = null;
		}

		// 更新チェック用データ保持
		public void SaveDataForUpdateCheck()
		{
			// The snapshot is cleared first, so when nothing is loaded IsDataUpdated reports false
			// until the next snapshot is taken.
			_jsonForUpdateCheck = null;
			if(IsLoaded)
			{
				_jsonForUpdateCheck = JsonConvert.SerializeObject(DataRoot);
			}
		}

		// データ更新有無のチェック
		public bool IsDataUpdated
		{
			get
			{
				// Each read re-serializes the whole DataRoot and compares it with the snapshot
				// text; without a snapshot the result is false.
				return ((DataRoot != null) && (_jsonForUpdateCheck != null) &&
					(JsonConvert.SerializeObject(DataRoot) != _jsonForUpdateCheck));
			}
		}


		#endregion Project operation

		#region Clipart and Photos operation
		public int MaxAdditionalPhotoNum { get { return MAX_ADDITIONAL_PHOTO_NUM; } }
		/// <summary>
		/// The total photo capacity is every frame slot plus the fixed allowance for free-placed
		/// photos.
		/// </summary>
		public int MaxPhotoNum { get { return PhotoFrameNum + MaxAdditionalPhotoNum; } }

		public int PhotoFrameNum
		{
			get
			{
				if(this.Data == null || this.Data.imageFrames == null)
				{
					return 0;
				}
				return this.Data.imageFrames.Count;
			}
		}

		public bool ExistsPhotoFrame() { return (PhotoFrameNum > 0); }

		/// <summary>
		/// Only photos with frameIndex zero or below count here, meaning photos not placed in a
		/// frame.
		/// </summary>
		public int AdditionalPhotoNum
		{
			get
			{
				int addPhotoNum = 0;
				if(this.Data != null && this.Data.photos != null)
				{
					foreach(var photo in this.Data.photos)
					{
						if(photo.frameIndex <= 0)
						{
							addPhotoNum++;
						}
					}
				}
				return addPhotoNum;
			}
		}

		public bool CanAddPhoto
		{
			get
			{
				return (AdditionalPhotoNum < MaxAdditionalPhotoNum);
			}
		}

		public int MaxClipartNum { get { return MAX_CLIPART_NUM; } }
		public bool CanAddClipart
		{
			get
			{
				var cliparts = this.Data?.cliparts;
				// A missing clipart list counts as zero items.
				return ((cliparts != null ? cliparts.Count : 0) < MaxClipartNum);
			}
		}

		public int MaxMessageNum { get { return MAX_MESSAGE_NUM; } }
		public bool CanAddMessage
		{
			get
			{
				var messages = this.Data?.messages;
				return ((messages != null ? messages.Count : 0) < MaxMessageNum);
			}
		}

		public bool AddPhoto(TemplatePhoto photo)
		{
			return AddPhoto(photo, null);
		}

		/// <summary>
		/// Checks the request in order and returns false on the first failure: no data, a null
		/// photo, a photo already in the list, or a frame that is absent from data.imageFrames when
		/// matched by itemId. The additional-photo limit applies only when frame is null. A free
		/// photo is stacked above the current top item, and a framed photo joins the fixed frame
		/// layer.
		/// </summary>
		public bool AddPhoto(TemplatePhoto photo, TemplateImageFrame frame)
		{
			var data = this.Data;
			if(data == null)
			{
				return false;
			}

			if(photo == null)
			{
				return false;
			}

			if(photo != null && data.photos != null && data.photos.Contains(photo))
			{
				return false;
			}

			if(frame != null && data.imageFrames == null)
			{
				return false;
			}

			if(frame != null && !data.imageFrames.Any((imageFrame) => imageFrame.itemId == frame.itemId))
			{
				return false;
			}

			if(frame == null && !CanAddPhoto)
			{
				return false;
			}

			photo.frameIndex = frame != null ? frame.index : 0;

			if(data.photos == null)
			{
				data.photos = new List<TemplatePhoto>();
			}

			data.photos.Add(photo);

			if(frame == null)
			{
				// With a current top z-index of 12 the photo gets 13; if the top is below
				// ItemZIndexBase, the photo gets ItemZIndexBase.
				photo.zindex = Math.Max(GetTopZIndex() + 1, ItemZIndexBase);
				OnZIndexChanged();
			}
			else
			{
				photo.zindex = PhotoFrameZIndex;
			}

			return true;
		}

		/// <summary>
		/// Removes a photo only if it is present in the data. Z-indices are renumbered and
		/// announced only when the removed photo had a frame index above zero.
		/// </summary>
		public void DeletePhoto(TemplatePhoto photo)
		{
			var data = this.Data;
			if(data == null)
			{
				return;
			}

			if(photo == null)
			{
				return;
			}

			if(data.photos == null)
			{
				return;
			}

			if(!data.photos.Contains(photo))
			{
				return;
			}

			data.photos.Remove(photo);

			if(photo.frameIndex > 0)
			{
				ReorderZIndex();
				OnZIndexChanged();
			}
		}

		/// <summary>
		/// Returns a new photo preset to the photo-frame layer, with no other fields set.
		/// </summary>
		public static TemplatePhoto CreateFramePhoto(int image_index)
		{
			return new TemplatePhoto
			{
				zindex = PhotoFrameZIndex,
			};
		}

		/// <summary>
		/// Appends the clipart and stacks it on top. The CanAddClipart limit is not checked here.
		/// </summary>
		public bool AddClipart(TemplateClipart clipart)
		{
			var data = this.Data;
			if(data == null)
			{
				return false;
			}

			if(clipart == null)
			{
				return false;
			}

			if(data.cliparts == null)
			{
				data.cliparts = new List<TemplateClipart>();
			}

			data.cliparts.Add(clipart);

			clipart.zindex = Math.Max(GetTopZIndex() + 1, ItemZIndexBase);
			OnZIndexChanged();

			return true;
		}

		public void DeleteClipart(TemplateClipart clipart)
		{
			var data = this.Data;
			if(data == null)
			{
				return;
			}

			if(clipart == null)
			{
				return;
			}

			if(data.cliparts == null)
			{
				return;
			}

			if(!data.cliparts.Contains(clipart))
			{
				return;
			}

			data.cliparts.Remove(clipart);

			ReorderZIndex();
			OnZIndexChanged();
		}

		/// <summary>
		/// Replaces only the content of the stored message with the same itemId; it does nothing
		/// when the message list is missing or no itemId matches.
		/// </summary>
		public void AddContent(TemplateMessage tplMessage)
		{
			var data = this.Data;
			if(data?.messages == null || tplMessage == null)
			{
				return;
			}

			var message = data.messages.Find((o) => { return o.itemId == tplMessage.itemId; });
			if(message != null)
			{
				message.content = tplMessage.content;
			}
		}

		public bool AddMessage(TemplateMessage message)
		{
			var data = this.Data;
			if(data == null)
			{
				return false;
			}

			if(message == null)
			{
				return false;
			}

			if(data.messages == null)
			{
				data.messages = new List<TemplateMessage>();
			}

			data.messages.Add(message);

			message.zindex = Math.Max(GetTopZIndex() + 1, ItemZIndexBase);
			OnZIndexChanged();

			return true;
		}

		/// <summary>
		/// Copies every field that CopyTo handles from the given message onto the stored message
		/// with the same itemId.
		/// </summary>
		public void UpdateMessage(TemplateMessage tplMessage)
		{
			var data = this.Data;
			if(data?.messages == null || tplMessage == null)
			{
				return;
			}

			var message = data.messages.Find((o) => { return o.itemId == tplMessage.itemId; });
			if(message != null)
			{
				tplMessage.CopyTo(message);
			}
		}

		/// <summary>
		/// Clears the matched message's content to an empty string but keeps the message in the
		/// list, then renumbers z-indices.
		/// </summary>
		internal void DeleteContent(TemplateMessage tplMessage)
		{
			var data = this.Data;
			if(data?.messages == null || tplMessage == null)
			{
				return;
			}

			var message = data.messages.Find((o) => { return o.itemId == tplMessage.itemId; });
			if(message != null)
			{
				message.content = "";

				ReorderZIndex();
				OnZIndexChanged();
			}
		}

		/// <summary>
		/// Removes the message if it is present, then closes the gap in z-indices and raises the
		/// change event.
		/// </summary>
		public void DeleteMessage(TemplateMessage message)
		{
			var data = this.Data;
			if(data == null)
			{
				return;
			}

			if(message == null)
			{
				return;
			}

			if(data.messages == null)
			{
				return;
			}

			if(!data.messages.Contains(message))
			{
				return;
			}

			data.messages.Remove(message);

			ReorderZIndex();
			OnZIndexChanged();
		}
		#endregion Clipart and Photos operation

		// TemplateData中のUI座標はiOS側の画面の左上を原点とした座標を使用している
		public double ConvertCordinateX(double src, bool toLeftTop = false, TemplateData td_src = null)
		{
			// Shifts a coordinate between the centred system and the top-left system by a fixed
			// offset; toLeftTop adds the offset, and false subtracts it. For a disk label or
			// jacket, the offset is half of (width + 2 x left margin), so a width of 1200 with a
			// margin of 30 gives 630. Otherwise it is half of the base rectangle width in vertical
			// layout, or half its height otherwise. A null template returns src unchanged.
			double result = src;

			// 座標系を補正する
			TemplateData td = (td_src == null) ? Data : td_src;
			if(td != null)
			{
				double offset = 0.0;
				if(Data.IsDiskLabel || Data.IsDiskJacket)
				{
					offset = (td.size != null && td.topleft != null) ? ((td.size[0] + td.topleft[0] * 2) / 2.0) : 0.0;
				}
				else
				{
					var baseRect = PrintManager.GetInstance().BaseRect;
					offset = ((this.Data.IsVerticalLayout ? baseRect.Width : baseRect.Height) / 2.0);
				}

				if(toLeftTop)
				{
					result = src + offset;
				}
				else
				{
					result = src - offset;
				}
			}

			return result;
		}

		public double ConvertCordinateY(double src, bool toLeftTop = false, TemplateData td_src = null)
		{
			// Mirrors ConvertCordinateX on the other axis, using size[1], topleft[1], and the base
			// rectangle height in vertical layout or its width otherwise.
			double result = src;

			// 座標系を補正する
			TemplateData td = (td_src == null) ? Data : td_src;
			if(td != null)
			{
				double offset = 0.0;
				if(Data.IsDiskLabel || Data.IsDiskJacket)
				{
					offset = (td.size != null && td.topleft != null) ? ((td.size[1] + td.topleft[1] * 2) / 2.0) : 0.0;
				}
				else
				{
					var baseRect = PrintManager.GetInstance().BaseRect;
					offset = ((this.Data.IsVerticalLayout ? baseRect.Height : baseRect.Width) / 2.0);
				}

				if(toLeftTop)
				{
					result = src + offset;
				}
				else
				{
					result = src - offset;
				}
			}

			return result;
		}

		#region Z-Order operation

		#region Move Order
		public bool CanMoveToUpper(TemplateItemBase item)
		{
			if(item == null)
			{
				return false;
			}

			// The comparison is by exact runtime type, so subclasses of these five types are
			// rejected too.
			if(item.GetType() != typeof(TemplatePhoto) &&
				item.GetType() != typeof(TemplateClipart) &&
				item.GetType() != typeof(TemplateMessage) &&
				item.GetType() != typeof(TemplateSender) &&
				item.GetType() != typeof(TemplateSendee))
			{
				return false;
			}

			if(item.GetType() == typeof(TemplatePhoto))
			{
				var photo = item as TemplatePhoto;
				// Framed photos sit on the fixed frame layer and are never reordered.
				if(photo.frameIndex > 0)
				{
					return false;
				}
			}

			return (GetUpperItem(item) != null);
		}

		public bool CanMoveToLower(TemplateItemBase item)
		{
			if(item == null)
			{
				return false;
			}

			if(item.GetType() != typeof(TemplatePhoto) &&
				item.GetType() != typeof(TemplateClipart) &&
				item.GetType() != typeof(TemplateMessage) &&
				item.GetType() != typeof(TemplateSender) &&
				item.GetType() != typeof(TemplateSendee))
			{
				return false;
			}

			if(item.GetType() == typeof(TemplatePhoto))
			{
				var photo = item as TemplatePhoto;
				if(photo.frameIndex > 0)
				{
					return false;
				}
			}

			return (GetLowerItem(item) != null);
		}

		/// <summary>
		/// Swaps z-index values with the nearest item above, so no other item's index changes.
		/// </summary>
		public void MoveToUpper(TemplateItemBase item)
		{
			if(Data == null)
			{
				return;
			}

			if(!CanMoveToUpper(item))
			{
				return;
			}

			var srcItem = item;
			var upperItem = GetUpperItem(srcItem);
			if(upperItem != null)
			{
				var swap = upperItem.zindex;
				upperItem.zindex = srcItem.zindex;
				srcItem.zindex = swap;

				OnZIndexChanged();
			}
		}

		public void MoveToLower(TemplateItemBase item)
		{
			if(Data == null)
			{
				return;
			}

			if(!CanMoveToLower(item))
			{
				return;
			}

			var srcItem = item;
			var lowerItem = GetLowerItem(srcItem);
			if(lowerItem != null)
			{
				var swap = lowerItem.zindex;
				lowerItem.zindex = srcItem.zindex;
				srcItem.zindex = swap;

				OnZIndexChanged();
			}
		}

		/// <summary>
		/// Moves the item to the end of the sorted list and renumbers every movable item from
		/// ItemZIndexBase, so indices stay consecutive. An item already at the top is left alone.
		/// </summary>
		public void MoveToTop(TemplateItemBase item)
		{
			if(Data == null)
			{
				return;
			}

			if(!CanMoveToUpper(item))
			{
				return;
			}

			if(item.zindex < GetTopZIndex())
			{
				var itemList = GetZIndexSortedItems();
				itemList.Remove(item);
				itemList.Add(item);

				int localZIndex = ItemZIndexBase;
				foreach(var o in itemList)
				{
					o.zindex = localZIndex++;
				}

				OnZIndexChanged();
			}
		}

		public void MoveToBottom(TemplateItemBase item)
		{
			if(Data == null)
			{
				return;
			}

			if(!CanMoveToLower(item))
			{
				return;
			}

			// An item at or below ItemZIndexBase is already at the bottom, so nothing is
			// renumbered.
			if(item.zindex > ItemZIndexBase)
			{
				var itemList = GetZIndexSortedItems();
				if(itemList != null)
				{
					itemList.Remove(item);
					itemList.Insert(0, item);

					int localZIndex = ItemZIndexBase;
					foreach(var o in itemList)
					{
						o.zindex = localZIndex++;
					}
					OnZIndexChanged();
				}
			}
		}

		/// <summary>
		/// Places the item among the sorted movable items so that it sits just above every item
		/// whose z-index is below the requested value. All items are then renumbered from
		/// ItemZIndexBase.
		/// </summary>
		public void MoveZOrder(TemplateItemBase item, int zindex)
		{
			if(item == null)
			{
				return;
			}

			if(item.zindex == zindex)
			{
				return;
			}

			if(Data == null)
			{
				// Without loaded data, the value is set directly with no range check and no event.
				item.zindex = zindex;
				return;
			}

			if(zindex < ItemZIndexBase || zindex > ItemZIndexMax)
			{
				return;
			}

			var itemList = GetZIndexSortedItems();
			if(itemList == null)
			{
				return;
			}

			int currentItemIndex = -1;
			int targetItemIndex = -1;
			for(int i = 0; i < itemList.Count; i++)
			{
				if(itemList[i] == item)
				{
					currentItemIndex = i;
				}

				// The list is ascending, so after the increment targetItemIndex equals the number
				// of items below the requested value. For example, with A..D at 10..13, moving D
				// to 11 gives a target of 1, the order becomes A,D,B,C, and D ends at 11.
				if(itemList[i].zindex < zindex)
				{
					targetItemIndex = i;
				}
			}

			if(currentItemIndex < 0)
			{
				return;
			}

			targetItemIndex++;

			// No item below the requested value means the bottom, and every item below it means
			// the top; these go through the normal move checks.
			if(targetItemIndex <= 0)
			{
				MoveToBottom(item);
				return;
			}

			if(targetItemIndex >= itemList.Count)
			{
				MoveToTop(item);
				return;
			}

			// When the position would not change, the value is stored as given without renumbering
			// or raising an event.
			if(currentItemIndex == targetItemIndex)
			{
				item.zindex = zindex;
				return;
			}

			itemList.Remove(item);

			if((targetItemIndex - 1) <= currentItemIndex)
			{
				itemList.Insert(targetItemIndex, item);
			}
			else
			{
				itemList.Insert(targetItemIndex - 1, item);
			}

			int localZIndex = ItemZIndexBase;
			foreach(var o in itemList)
			{
				o.zindex = localZIndex++;
			}

			OnZIndexChanged();
		}
        #endregion Move Order

        /// <summary>
        /// Sets the fixed layers, then numbers free photos, cliparts and messages consecutively
        /// from ItemZIndexBase in that order, so photos end up lowest. Sender and address keep
        /// their fixed layers here.
        /// </summary>
        private void InitializeZIndex()
		{
			var data = this.Data;
			if(data == null)
			{
				return;
			}

			InitFixedZIndex(data);

			var list = new List<TemplateItemBase>();

			var addPhotos = this.Data.AdditionalPhotos;
			if(addPhotos != null)
			{
				list.AddRange(addPhotos);
			}

			if(data.cliparts != null && data.cliparts.Count > 0)
			{
				list.AddRange(data.cliparts.ToList());
			}

			if(data.messages != null && data.messages.Count > 0)
			{
				list.AddRange(data.messages.ToList());
			}

			int localZIndex = ItemZIndexBase;
			foreach(var o in list)
			{
				o.zindex = localZIndex++;
			}

			OnZIndexChanged();
		}

		/// <summary>
		/// Puts every non-movable element on its constant layer: frames and framed photos,
		/// background, photo details, frame dates, sender and address.
		/// </summary>
		private void InitFixedZIndex(TemplateData data)
		{
			if(data.imageFrames != null)
			{
				foreach(var o in data.imageFrames)
				{
					o.zindex = PhotoFrameZIndex;
				}
			}

			var framePhotos = data.FramePhotos;
			if(framePhotos != null)
			{
				foreach(var o in framePhotos)
				{
					o.zindex = PhotoFrameZIndex;
				}
			}

			if(data.backgroundData != null)
			{
				data.backgroundData.zindex = BodyZIndex;
			}

			var photoDetails = data.photoDetails;
			if(photoDetails != null)
			{
				foreach(var pd in photoDetails)
				{
					if(pd != null)
					{
						pd.zindex = PhotoDetailsZIndex;
					}
				}
			}

			if(data.imageFrames != null)
			{
				foreach(var o in data.imageFrames)
				{
					if(o.DateInfo != null)
					{
						o.DateInfo.zindex = DateTimeZIndexBase;
					}
				}
			}

			if(data.sender != null)
			{
				data.sender.zindex = SenderZIndex;
			}

			if(data.address != null)
			{
				data.address.zindex = SendeeZIndex;
			}
		}

		/// <summary>
		/// Collects the reorderable items: free photos, cliparts, messages, and sender and address
		/// when their size is set. They are sorted by z-index ascending, and OrderBy is stable, so
		/// equal values keep this collection order. It returns null only when no data is loaded.
		/// </summary>
		private List<TemplateItemBase> GetZIndexSortedItems()
		{
			var data = this.Data;
			if(data == null)
			{
				return null;
			}

			var list = new List<TemplateItemBase>();

			if(data.photos != null && data.photos.Count > 0)
			{
				foreach(var o in this.Data.photos)
				{
					if(o.frameIndex <= 0)
					{
						list.Add(o);
					}
				}
			}

			if(data.cliparts != null && data.cliparts.Count > 0)
			{
				foreach(var o in data.cliparts)
				{
					list.Add(o);
				}
			}

			if(data.messages != null && data.messages.Count > 0)
			{
				foreach(var o in data.messages)
				{
					list.Add(o);
				}
			}

			// senderとaddresseは常に最前面
			if(data.sender != null && data.sender.size != null)
			{
				list.Add(data.sender);
			}
			if(data.address != null && data.address.size != null)
			{
				list.Add(data.address);
			}

			list = list.OrderBy(x => x.zindex).ToList();

			return list;
		}

		private int GetTopZIndex()
		{
			// With no data loaded, ItemZIndexBase is returned as the top value.
			int topZIndex = ItemZIndexBase;
			var data = this.Data;
			if(data == null)
			{
				return topZIndex;
			}

			var list = GetZIndexSortedItems();
			if(list != null)
			{
				topZIndex = list.Last().zindex;
			}

			return topZIndex;
		}

		/// <summary>
		/// Renumbers the sorted items consecutively from ItemZIndexBase to close gaps left by
		/// removals. It raises no event, so callers follow it with OnZIndexChanged.
		/// </summary>
		private void ReorderZIndex()
		{
			var data = this.Data;
			if(data == null)
			{
				return;
			}

			var list = GetZIndexSortedItems();
			if(list == null)
			{
				return;
			}

			int localZIndex = ItemZIndexBase;
			foreach(var o in list)
			{
				o.zindex = localZIndex++;
			}
		}

		/// <summary>
		/// Returns the first item with a strictly greater z-index, which is the next item above;
		/// items below ItemZIndexBase have none.
		/// </summary>
		private TemplateItemBase GetUpperItem(TemplateItemBase targetItem)
		{
			TemplateItemBase upperItem = null;
			var data = this.Data;
			if(data == null)
			{
				return null;
			}

			if(targetItem == null)
			{
				return null;
			}

			if(targetItem.zindex < ItemZIndexBase)
			{
				return null;
			}

			var zIndex = targetItem.zindex;

			var list = GetZIndexSortedItems();
			if(list != null)
			{
				foreach(var o in list)
				{
					if(o.zindex > zIndex)
					{
						upperItem = o;
						break;
					}
				}
			}

			return upperItem;
		}

		/// <summary>
		/// Returns the last item with a strictly smaller z-index, which is the next item below; an
		/// item at or below ItemZIndexBase has none.
		/// </summary>
		private TemplateItemBase GetLowerItem(TemplateItemBase targetItem)
		{
			TemplateItemBase lowerItem = null;
			var data = this.Data;
			if(data == null)
			{
				return null;
			}

			if(targetItem == null)
			{
				return null;
			}

			if(targetItem.zindex <= ItemZIndexBase)
			{
				return null;
			}

			var zIndex = targetItem.zindex;

			var list = GetZIndexSortedItems();
			if(list != null)
			{
				foreach(var o in list)
				{
					if(o.zindex >= zIndex)
					{
						break;
					}
					lowerItem = o;
				}
			}

			return lowerItem;
		}
		#endregion Z-Order operation

		internal bool ContainsApfAppliedItem()
		{
			// Only framed photos that have a cached file and a correction mode other than off are
			// candidates; the Where filters run lazily inside the loop.
			var list = Data.FramePhotos?.Where(o => !string.IsNullOrEmpty(o.CachePath))
									   .Where(o => o.apfInfo != null && o.apfInfo.mode != ApfManager.ApfModeValue.MODE_OFF);
			if(list != null)
			{
				foreach(var o in list)
				{
					if(ApfManager.IsApfApplicable(Path.Combine(this.WorkingBaseDirPath, o.CachePath)))
					{
						// 1枚だけでも補正対象が存在する場合は true を返却する
						return true;
					}
				}
			}
			return false;
		}

		#region Resource file management
		/// <summary>
		/// Replaces the whole reference table with the given entries; a null argument leaves the
		/// table as it was.
		/// </summary>
		private void IncResourceFileReferenceCounterCopyTo(Dictionary<string, int> resourceFileReferenceCount)
		{
			if(resourceFileReferenceCount == null)
			{
				return;
			}
			_resourceFileReferenceCount.Clear();
			foreach(var o in resourceFileReferenceCount)
			{
				_resourceFileReferenceCount.Add(o.Key, o.Value);
			}
		}

		private void IncResourceFileReferenceCount(string name)
		{
			if(name == null)
			{
				return;
			}

			// Keys are lower-cased with the invariant culture, so names that differ only in case
			// share one count.
			var key = name.ToLower(CultureInfo.InvariantCulture);

			if(_resourceFileReferenceCount.ContainsKey(key))
			{
				_resourceFileReferenceCount[key]++;
			}
			else
			{
				_resourceFileReferenceCount.Add(key, 1);
			}
		}

		/// <summary>
		/// Names that are not tracked are ignored, and a count of 1 or less drops the key instead
		/// of reaching zero.
		/// </summary>
		private void DecResourceFileReferenceCount(string name)
		{
			if(name == null)
			{
				return;
			}

			var key = name.ToLower(CultureInfo.InvariantCulture);

			if(_resourceFileReferenceCount.ContainsKey(key))
			{
				if(_resourceFileReferenceCount[key] <= 1)
				{
					_resourceFileReferenceCount.Remove(key);
				}
				else
				{
					_resourceFileReferenceCount[key]--;
				}
			}
		}

		private int GetResourceFileReferenceCount(string name)
		{
			if(name == null)
			{
				return 0;
			}

			var key = name.ToLower(CultureInfo.InvariantCulture);

			if(_resourceFileReferenceCount.ContainsKey(key))
			{
				return _resourceFileReferenceCount[key];
			}

			return 0;
		}

		/// <summary>
		/// When the name is kept and the file is already referenced, no copy is made: the existing
		/// path in the template folder is returned and its count goes up. Otherwise the file is
		/// copied and the returned name is counted; a null result from the copy adds no count.
		/// </summary>
		public string AddResourceFile(string srcFilePath, bool changeName = false)
		{
			if(!changeName)
			{
				var name = System.IO.Path.GetFileName(srcFilePath);
				if(GetResourceFileReferenceCount(name) > 0)
				{
					IncResourceFileReferenceCount(name);
					return Path.Combine(TemplateDataDirPath, name);
				}
			}

			var path = FileCopyToLocal(srcFilePath, changeName);
			if(path != null)
			{
				IncResourceFileReferenceCount(Path.GetFileName(path));
			}

			return path;
		}

		/// <summary>
		/// Copies the file to the destination, overwriting any file there, after taking one
		/// reference away. The source is deleted only when no references remain. A missing source
		/// leaves the count unchanged.
		/// </summary>
		public void MoveResourceFile(string fileName, string dstFilePath)
		{
			var srcFilePath = Path.Combine(TemplateDataDirPath, fileName);
			if(!File.Exists(srcFilePath))
			{
				return;
			}

			DecResourceFileReferenceCount(fileName);

			File.Copy(srcFilePath, dstFilePath, true);
			if(GetResourceFileReferenceCount(fileName) <= 0)
			{
				File.Delete(srcFilePath);
			}
		}

		public void RemoveResouceFile(string fileName)
		{
			if(fileName != null)
			{
				var srcFilePath = Path.Combine(TemplateDataDirPath, fileName);
				if(!File.Exists(srcFilePath))
				{
					return;
				}

				// The file is deleted when this is the last reference, or when the name is not
				// tracked at all; the count is lowered afterwards.
				if(GetResourceFileReferenceCount(fileName) <= 1)
				{
					File.Delete(srcFilePath);
				}
				DecResourceFileReferenceCount(fileName);
			}
		}

		/// <summary>
		/// Takes one reference away and throws FileNotFoundException if the file is missing. When
		/// the last reference goes, the file moves to the undo backup folder, or is simply deleted
		/// if a backup of the same name is already there. The undo manager then counts one more
		/// reference to that backup.
		/// </summary>
		public void RemoveResourceFileForUndo(string fileName)
		{
			var srcFilePath = Path.Combine(TemplateDataDirPath, fileName);
			var undo = ProjectManager.GetInstance().UndoManager;
			var undoFilePath = Path.Combine(undo.BackupDirPath, fileName);

			if(!File.Exists(srcFilePath))
			{
				throw new FileNotFoundException();
			}

			DecResourceFileReferenceCount(fileName);

			if(GetResourceFileReferenceCount(fileName) <= 0)
			{
				// 直前のバックアップの場合は、既に移動しているか確認
				// 既に移動している場合は削除のみ行う
				if(File.Exists(undoFilePath))
				{
					File.Delete(srcFilePath);
				}
				else
				{
					File.Move(srcFilePath, undoFilePath);
				}
				undo.IncBackupFileReferenceCount(fileName);
			}
		}
		#endregion Resource file management

	}
}
