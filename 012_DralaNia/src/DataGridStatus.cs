/*
 * Captures the column layout of a WPF DataGrid into DataGridColumnInfo records and applies such
 * records back to a grid. GetColumnInfo yields one record per column in definition order.
 * SetColumnInfo accepts that list after it has been stored and reloaded, matches each record to
 * its column by ColumnIndex, and restores display order, width and visibility.
 */
namespace DralaNia
{
	using System.Collections.Generic;
	using System.Linq;

	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// DataGridの列情報を表現するクラス
	/// </summary>
	public class DataGridColumnInfo
	{
		/// <summary>
		/// DataGridに表示されている列のヘッダーテキスト
		/// </summary>
		public string DisplayName { get; set; }

		/// <summary>
		/// DataGridに定義されている列のインデックス。
		/// XAMLの上から0番目に定義された列のColumnIndexは0です。
		/// </summary>
		public int ColumnIndex { get; set; }

		/// <summary>
		/// DisplayIndex。
		/// DisplayIndexはDataGrid.Columns[ColumnIndex].DisplayIndexの事です。
		/// </summary>
		public int DisplayIndex { get; set; }

		/// <summary>
		/// 列の幅です。
		/// </summary>
		public double Width { get; set; }

		/// <summary>
		/// 列が表示されているか。
		/// （列の表示非表示をユーザーに設定させる場合にTrueを使います。）
		/// </summary>
		public bool IsVisible { get; set; }
	}

	/// <summary>
	/// DataGridの状態（列情報）を取得、適用するクラス
	/// </summary>
	public static class DataGridStatus
	{
		/// <summary>
		/// DataGridの列情報を取得します。
		/// Preferencesに保存して、後でSetColumnInfoメソッドを使い列情報を戻してください。
		/// </summary>
		/// <param name="dataGrid">対象のDataGrid</param>
		/// <returns>列情報。DataGridの列定義順にList化されて格納されています。</returns>
		public static List<DataGridColumnInfo> GetColumnInfo(DataGrid dataGrid)
		{
			// ToString is called on each Header, so every column needs a non-null header.
			// Width.Value keeps only the number of the DataGridLength and not its unit type, and
			// SetColumnInfo rebuilds it as a plain width from that number.
			return (dataGrid.Columns
				.Select((x, index) => new DataGridColumnInfo
				{
					DisplayName = x.Header.ToString(),
					ColumnIndex = index,
					DisplayIndex = x.DisplayIndex,
					Width = x.Width.Value,
					IsVisible = x.Visibility == Visibility.Visible,
				})).ToList();
		}

		/// <summary>
		/// DataGridに列情報を適用します。
		/// Preferencesから列情報を読み込んで、適用するために使います。
		/// </summary>
		/// <param name="dataGrid">対象のDataGrid</param>
		/// <param name="settings">列情報</param>
		public static void SetColumnInfo(DataGrid dataGrid, List<DataGridColumnInfo> settings)
		{
			// The list is applied only when it has exactly one record per column. A null or empty
			// list leaves the grid unchanged, and so does a count mismatch, such as a list saved
			// when the grid had a different number of columns.
			if (settings != null && settings.Count > 0 && settings.Count == dataGrid.Columns.Count)
			{
				// This sorts the caller's list in place. Ordering by ColumnIndex lets
				// settings[index] line up with Columns[index] whatever order the stored records
				// came in; for example, records stored as 2, 0, 1 are applied as 0, 1, 2.
				settings.Sort((a, b) => a.ColumnIndex - b.ColumnIndex);
				for (int index = 0; index < dataGrid.Columns.Count; index++)
				{
					var c = settings[index];
					dataGrid.Columns[index].DisplayIndex = c.DisplayIndex;
					dataGrid.Columns[index].Width = new DataGridLength(c.Width);
					dataGrid.Columns[index].Visibility = c.IsVisible ? Visibility.Visible : Visibility.Hidden;
				}
			}
		}
	}
}
