/*
 * Adds an extension that subscribes a handler to PropertyChanged and runs it only when the event
 * names the property picked by a lambda such as x => x.Name.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace ScanManager
{
	/// <summary>
	/// INotifyPropertyChanged を実装したオブジェクトの拡張機能。
	/// </summary>
	public static class NotifyPropertyChangedEx
	{
		/// <summary>
		/// INotifyPropertyChanged を実装したオブジェクトのプロパティが変更された際のイベントハンドラを追加する。
		/// </summary>
		/// <typeparam name="TObj">イベントの送信元。</typeparam>
		/// <typeparam name="TProp">監視するプロパティの型。</typeparam>
		/// <param name="_this">イベントの送信元。</param>
		/// <param name="propertyName">監視するプロパティ。</param>
		/// <param name="handler">プロパティ変更時に呼び出す処理。</param>
		public static void AddPropertyChanged<TObj, TProp>(this TObj _this, Expression<Func<TObj, TProp>> propertyName, Action<TObj> handler)
	where TObj : INotifyPropertyChanged
		{

			// The lambda body must be a plain member access. A body that is not a
			// MemberExpression, for example one wrapped in a conversion, makes this cast throw
			// InvalidCastException. The name is resolved once, when the handler is added.
			var name = ((System.Linq.Expressions.MemberExpression)(propertyName.Body)).Member.Name;
			// The anonymous handler is never unsubscribed, and it passes the source object itself,
			// not the event's sender, to the callback.
			_this.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == name)
				{
					handler(_this);
				}
			};
		}

	}
}
