/*
 * Adds an extension that runs a handler whenever a chosen property of an INotifyPropertyChanged
 * object reports a change, naming the property by lambda instead of string.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
namespace DralaNia.ViewModel
{
    public static class NotifyPropertyChangedEx
    {
        /// NotifyPropertyChanged を拡張したデリゲートを登録します。
        /// Type of property.
        /// INotifyPropertyChanged を実装したクラス。
        /// 登録対象のプロパティ名。
        /// 任意のタイミングで実行するデリゲート。
        public static void AddPropertyChanged<TObj,TProp>(
            this TObj _this, Expression<Func<TObj,TProp>> propertyName, Action<TObj> handler)
            where TObj:INotifyPropertyChanged
        {
            // Throws InvalidCastException unless the lambda body is a plain member access.
            var name = ((MemberExpression)propertyName.Body).Member.Name;

            _this.PropertyChanged += (sender, e) => {
                if (e.PropertyName == name) {
                    handler(_this);
                }
            };
        }
    }
}
