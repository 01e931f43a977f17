/*
 * Shows a modal progress window that runs a caller-supplied asynchronous task as soon as it loads,
 * then closes itself with the task's boolean result as DialogResult. A spinning animation runs
 * from load until the window starts closing. The Cancel button's enabled state is bound one-way to
 * the shared PrintManager's IsCancelable, and clicking the button sets IsCanceled on that same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Input;
using EPPlus.Data;

namespace EPPlus.Dialog
{
  /// <summary>
  /// Interaction logic for PrintProgressDialog.xaml
  /// </summary>
  public partial class PrintProgressDialog : Window
  {


    /// <summary>
    /// Signature of the work the dialog runs; its true or false result becomes DialogResult.
    /// </summary>
    public delegate Task<bool> OnExecute();


    /// <summary>
    /// Initialized here so StopProgressAnimation always has an object to stop, even if Closing
    /// fires before Loaded has started the animation.
    /// </summary>
    Storyboard storyboard = new Storyboard();

    OnExecute _onExecute = null;

    public PrintProgressDialog(OnExecute onExecute)
    {
      InitializeComponent();

      _onExecute = onExecute;

      this.Loaded += Window_Loaded;

      this.Closing += Window_Closing;
      // Enablement follows PrintManager.IsCancelable one way, so whoever owns that flag decides
      // when cancelling is offered.
      CancelButton.SetBinding(UIElement.IsEnabledProperty, new Binding { Source = EPPlus.Data.PrintManager.GetInstance(), Mode = BindingMode.OneWay, Path = new PropertyPath(nameof(PrintManager.IsCancelable)) });
    }


    /// <summary>
    /// With no delegate the result stays false, so the dialog closes at once with DialogResult
    /// false. Setting DialogResult requires the window to have been opened with ShowDialog.
    /// </summary>
    async void Window_Loaded(object sender, RoutedEventArgs e)
    {

      StartProgressAnimation();

      bool ret = false;

      if (_onExecute != null)
      {
        ret = await _onExecute();
      }


      DialogResult = ret;
      Close();
    }

    void Window_Closing(object sender, CancelEventArgs e)
    {
      StopProgressAnimation();
    }

    /// <summary>
    /// Turns AnimationPath a full 360 degrees every 1.2 seconds, forever. The property path assumes
    /// its RenderTransform is a RotateTransform.
    /// </summary>
    private void StartProgressAnimation()
    {
      DoubleAnimation animation = new DoubleAnimation();
      System.Windows.Media.Animation.Storyboard.SetTarget(animation, AnimationPath);
      System.Windows.Media.Animation.Storyboard.SetTargetProperty(animation, new PropertyPath("(Path.RenderTransform).(RotateTransform.Angle)"));

      animation.To = 360;
      animation.Duration = TimeSpan.FromMilliseconds(1200);
      animation.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;

      storyboard = new Storyboard();
      storyboard.Children.Add(animation);
      // Begin is called with isControllable true so that Stop and Remove, called later with the
      // same target, can act on this storyboard.
      storyboard.Begin(AnimationPath, true);

    }

    private void StopProgressAnimation()
    {
      storyboard.Stop(AnimationPath);
      storyboard.Remove();
    }

    public static RoutedCommand DoNothingCommand = new RoutedCommand();

    /// <summary>
    /// Marks the shared PrintManager as canceled and turns off IsCancelable, which is the value the
    /// button's IsEnabled binding reads.
    /// </summary>
    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      var print = PrintManager.GetInstance();
      print.IsCanceled = true;
      print.IsCancelable = false;     
    }

    #region noclick
        
    private void DoNothing(object sender, ExecutedRoutedEventArgs e)
    { }
    #endregion noclick


  }
}
