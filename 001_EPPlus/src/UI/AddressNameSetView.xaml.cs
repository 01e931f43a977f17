using System;
using System.Windows;
using System.Windows.Controls;
using EPPlus.Util;

namespace EPPlus.UI
{
    public partial class AddressNameSetView : System.Windows.Controls.UserControl
    {
        public AddressNameSetView()
        {
            InitializeComponent();

            // Loadedイベントの不具合を回避するための処理
            Dispatcher.BeginInvoke(new Action(async () =>
            {
                // Waits in 10 ms steps only while Width and Height are both exactly 0. An unset
                // size is NaN, which ends the wait at once.
                while (Width == 0 && Height == 0)
                {
                    await TaskUtil.Delay(10);
                }
                NameSetRootCanvas.Width = this.Width;
                NameSetRootCanvas.Height = this.Height;
            }));
        }
    }
}
