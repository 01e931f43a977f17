/*
 * Provides the shared behavior of items placed on an editing Canvas: selection, free dragging,
 * resizing about the center, rotation by a handle, and drag-and-drop of photos between
 * ImageEditView frames. A large set of dependency properties holds state for the adorner and its
 * handles, and most Can* flags raise AllowedActionChanged when they change. Mouse and thumb
 * handlers move or resize the element directly through Canvas.Left/Top, Width and Height, and
 * bracket each gesture with OnActionStarted/OnActionFinished. On completion they call virtual
 * hooks such as UpdateTemplate, UpdateTemplateDataCenter, UpdateTemplateDataScale and
 * UpdateTemplateDataAngle, which subclasses override to persist the change. Positions exist in two
 * systems: canvas left-top coordinates and center-based coordinates converted through
 * TemplateDataManager; a single static DragAdorner is shared by all instances during a photo drag.
 */
using EPPlus.Data;
using EPPlus.Util;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Graphics = System.Drawing.Graphics;
using Point = System.Windows.Point;

namespace EPPlus.UI
{
    /// <summary>
    /// EditViewItemBase.xaml の相互作用ロジック
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true)]
    public partial class EditViewItemBase : StackPanel
    {
        //------------------------------------------------------------
        // Dependency Property
        //------------------------------------------------------------
        public static readonly DependencyProperty IsSelectableProperty =
            DependencyProperty.Register("IsSelectable", typeof(bool), typeof(EditViewItemBase),
                new FrameworkPropertyMetadata(false, null));

        /// <summary>
        /// Like the Can* properties and IsArc, a change here runs OnAllowedActionPropertyChanged,
        /// so listeners to AllowedActionChanged learn that the set of permitted operations may
        /// differ.
        /// </summary>
        public static readonly DependencyProperty IsRemovableProperty =
            DependencyProperty.Register("IsRemovable", typeof(bool), typeof(EditViewItemBase),
                new FrameworkPropertyMetadata(false, OnAllowedActionPropertyChanged));

        //adorner用のプロパティ
        public static readonly DependencyProperty IsThumbVisibleProperty =
             DependencyProperty.Register("IsThumbVisible", typeof(bool), typeof(EditViewItemBase),
                 new FrameworkPropertyMetadata(false, null));

        /// <summary>
        /// The field is spelled IsDrogOverProperty but registers the property under the name
        /// "IsDragOver", which is the name bindings and the IsDragOver wrapper use.
        /// </summary>
        public static readonly DependencyProperty IsDrogOverProperty =
       DependencyProperty.Register("IsDragOver", typeof(bool), typeof(EditViewItemBase),
           new FrameworkPropertyMetadata(false, null));


        /// <summary>
        /// Changing selection runs OnSelectedPropertyChanged, which shows the handles for
        /// selectable items and raises Selected or Unselected.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(EditViewItemBase),
                new FrameworkPropertyMetadata(false, OnSelectedPropertyChanged));

        /// <summary>
        /// Every change is forwarded to the virtual OnRotateAngleChanged so subclasses can apply
        /// the new angle to their visuals.
        /// </summary>
        public static readonly DependencyProperty RotateAngleProperty =
           DependencyProperty.Register("RotateAngle", typeof(double), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(0d, OnRotateAnglePropertyChanged));

        /// <summary>
        /// A change reorders the element on the Canvas and recomputes CanZIndexUp and CanZIndexDown
        /// from the TemplateDataManager.
        /// </summary>
        public static readonly DependencyProperty ZOrderIndexProperty =
           DependencyProperty.Register("ZOrderIndex", typeof(int), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(0, OnZOrderIndexPropertyChanged));

        /// <summary>
        /// All permission flags start as false, so an item allows nothing until a subclass or
        /// caller enables each action.
        /// </summary>
        public static readonly DependencyProperty CanMoveProperty =
           DependencyProperty.Register("CanMove", typeof(bool), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(false, OnAllowedActionPropertyChanged));
        public static readonly DependencyProperty CanScaleUpProperty =
           DependencyProperty.Register("CanScaleUp", typeof(bool), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(false, OnAllowedActionPropertyChanged));
        public static readonly DependencyProperty CanScaleDownProperty =
           DependencyProperty.Register("CanScaleDown", typeof(bool), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(false, OnAllowedActionPropertyChanged));
        public static readonly DependencyProperty CanRotateProperty =
           DependencyProperty.Register("CanRotate", typeof(bool), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(false, OnAllowedActionPropertyChanged));
        public static readonly DependencyProperty CanZIndexUpProperty =
           DependencyProperty.Register("CanZIndexUp", typeof(bool), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(false, OnAllowedActionPropertyChanged));
        public static readonly DependencyProperty CanZIndexDownProperty =
           DependencyProperty.Register("CanZIndexDown", typeof(bool), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(false, OnAllowedActionPropertyChanged));
        public static readonly DependencyProperty CanCroppingProperty =
           DependencyProperty.Register("CanCropping", typeof(bool), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(false, OnAllowedActionPropertyChanged));
        public static readonly DependencyProperty CanUniqueRemoveProperty =
           DependencyProperty.Register("CanUniqueRemove", typeof(bool), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(false, OnAllowedActionPropertyChanged));
        public static readonly DependencyProperty CanColorCorrectionProperty =
           DependencyProperty.Register("CanColorCorrection", typeof(bool), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(false, OnAllowedActionPropertyChanged));

        /// <summary>
        /// Rotate handle geometry: the angle defaults to CustomTextView.DefaultCenterAngle and both
        /// origins to the element's middle (0.5, 0.5).
        /// </summary>
        public static readonly DependencyProperty RotateHandleAngleProperty =
           DependencyProperty.Register("RotateHandleAngle", typeof(double), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata((double)CustomTextView.DefaultCenterAngle, null));

        /// <summary>
        /// RotateHandleOrigin and RotateLineOrigin are relative points, so (0.5, 0.5) is the center
        /// of the element they transform.
        /// </summary>
        public static readonly DependencyProperty RotateHandleOriginProperty =
           DependencyProperty.Register("RotateHandleOrigin", typeof(Point), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(new Point(0.5d, 0.5d), null));

        public static readonly DependencyProperty RotateHandleHeightProperty =
           DependencyProperty.Register("RotateHandleHeight", typeof(double), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(11d, null));

        public static readonly DependencyProperty RotateLineOriginProperty =
           DependencyProperty.Register("RotateLineOrigin", typeof(Point), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(new Point(0.5d, 0.5d), null));

        public static readonly DependencyProperty RotateLineHeightProperty =
           DependencyProperty.Register("RotateLineHeight", typeof(double), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(30d, null));

        /// <summary>
        /// Positions, origins and angles for the three arc handles; all start at zero and are
        /// filled in by subclasses that show arcs.
        /// </summary>
        public static readonly DependencyProperty ArcCenterHandleLeftProperty =
            DependencyProperty.Register("ArcCenterHandleLeft", typeof(double), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(0d, null));

        public static readonly DependencyProperty ArcCenterHandleTopProperty =
            DependencyProperty.Register("ArcCenterHandleTop", typeof(double), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(0d, null));

        public static readonly DependencyProperty ArcCenterHandleOriginProperty =
            DependencyProperty.Register("ArcCenterHandleOrigin", typeof(Point), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(new Point(0d, 0d), null));

        public static readonly DependencyProperty ArcCenterHandleAngleProperty =
            DependencyProperty.Register("ArcCenterHandleAngle", typeof(double), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(0d, null));

        public static readonly DependencyProperty ArcLeftHandleLeftProperty =
            DependencyProperty.Register("ArcLeftHandleLeft", typeof(double), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(0d, null));

        public static readonly DependencyProperty ArcLeftHandleTopProperty =
            DependencyProperty.Register("ArcLeftHandleTop", typeof(double), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(0d, null));

        public static readonly DependencyProperty ArcLeftHandleOriginProperty =
            DependencyProperty.Register("ArcLeftHandleOrigin", typeof(Point), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(new Point(0d, 0d), null));

        public static readonly DependencyProperty ArcLeftHandleAngleProperty =
            DependencyProperty.Register("ArcLeftHandleAngle", typeof(double), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(0d, null));

        public static readonly DependencyProperty ArcRightHandleLeftProperty =
            DependencyProperty.Register("ArcRightHandleLeft", typeof(double), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(0d, null));

        public static readonly DependencyProperty ArcRightHandleTopProperty =
            DependencyProperty.Register("ArcRightHandleTop", typeof(double), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(0d, null));

        public static readonly DependencyProperty ArcRightHandleOriginProperty =
            DependencyProperty.Register("ArcRightHandleOrigin", typeof(Point), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(new Point(0d, 0d), null));

        public static readonly DependencyProperty ArcRightHandleAngleProperty =
            DependencyProperty.Register("ArcRightHandleAngle", typeof(double), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(0d, null));

        public static readonly DependencyProperty ArcWidthProperty =
            DependencyProperty.Register("ArcWidth", typeof(double), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(0d, null));

        public static readonly DependencyProperty ArcHeightProperty =
            DependencyProperty.Register("ArcHeight", typeof(double), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(0d, null));

        public static readonly DependencyProperty ArcThicknessProperty =
            DependencyProperty.Register("ArcThickness", typeof(double), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(0d, null));

        /// <summary>
        /// Arc start and end angles default to the CustomTextView constants rather than zero.
        /// </summary>
        public static readonly DependencyProperty ArcStartAngleProperty =
            DependencyProperty.Register("ArcStartAngle", typeof(double), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata((double)CustomTextView.DefaultStartAngle, null));

        public static readonly DependencyProperty ArcEndAngleProperty =
            DependencyProperty.Register("ArcEndAngle", typeof(double), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata((double)CustomTextView.DefaultEndAngle, null));

        public static readonly DependencyProperty IsInvertProperty =
            DependencyProperty.Register("IsInvert", typeof(bool), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(false, null));

        /// <summary>
        /// IsArc also counts as an allowed-action change, and while it is true the
        /// ResizeThumbVisibility getter reports Collapsed.
        /// </summary>
        public static readonly DependencyProperty IsArcProperty =
            DependencyProperty.Register("IsArc", typeof(bool), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(false, OnAllowedActionPropertyChanged));

        /// <summary>
        /// Registered without a change callback, so setting it raises no event here.
        /// </summary>
        public static readonly DependencyProperty CanChangeMovableStateProperty =
            DependencyProperty.Register("CanChangeMovableState", typeof(bool), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(false, null));

        /// <summary>
        /// Resize handles start visible; the photo-drag handle below starts collapsed.
        /// </summary>
        public static readonly DependencyProperty ResizeThumbVisibilityProperty =
            DependencyProperty.Register("ResizeThumbVisibility", typeof(Visibility), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(Visibility.Visible, null));

        public static readonly DependencyProperty IsPhotoProperty =
            DependencyProperty.Register("IsPhoto", typeof(bool), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(false, null));

        /// <summary>
        /// OnDragOver collapses this while a photo is dragged; OnDrop and a mouse-up on an
        /// ImageEditView make it visible again.
        /// </summary>
        public static readonly DependencyProperty DragThumbVisibilityProperty =
            DependencyProperty.Register("DragThumbVisibility", typeof(Visibility), typeof(EditViewItemBase),
               new FrameworkPropertyMetadata(Visibility.Collapsed, null));

        //------------------------------------------------------------
        // Event
        //------------------------------------------------------------
        public event EventHandler Selected;
        /// <summary>
        /// Selected and Unselected are raised by OnSelectedPropertyChanged with the item itself as
        /// sender.
        /// </summary>
        public event EventHandler Unselected;
        /// <summary>
        /// Raised with empty EventArgs, so a listener has to reread every Can* flag to learn what
        /// changed.
        /// </summary>
        public event EventHandler AllowedActionChanged;
        /// <summary>
        /// Move, resize and rotate gestures raise ActionStarted at their start and ActionFinished
        /// at their end, with the gesture type.
        /// </summary>
        internal event EventHandler<ActionEventArgs> ActionStarted;
        internal event EventHandler<ActionEventArgs> ActionFinished;
        /// <summary>
        /// Carries only the gesture type; Type is fixed by the constructor.
        /// </summary>
        internal class ActionEventArgs : EventArgs
        {
            public enum ActionType
            {
                Move,
                Resize,
                Rotate
            }
            public ActionType Type
            {
                get;
                private set;
            }
            public ActionEventArgs(ActionType type)
            {
                Type = type;
            }
        }
        /// <summary>
        /// IsDuringAction is set before the event fires so handlers already see the item as busy.
        /// </summary>
        internal void OnActionStarted(ActionEventArgs.ActionType actionType)
        {
            IsDuringAction = true;

            if (ActionStarted != null)
                ActionStarted(this, new ActionEventArgs(actionType));
        }
        /// <summary>
        /// Clears IsDuringAction before notifying; the flag is a single bool, so overlapping
        /// gestures of different types are not counted separately.
        /// </summary>
        internal void OnActionFinished(ActionEventArgs.ActionType actionType)
        {
            IsDuringAction = false;
            if (ActionFinished != null)
                ActionFinished(this, new ActionEventArgs(actionType));
        }

        //各プロパティのgetter/setter

        public bool IsSelectable
        {
            get { return (bool)GetValue(IsSelectableProperty); }
            set { SetValue(IsSelectableProperty, value); }
        }
        /// <summary>
        /// Read by RemoveItem: when false, RemoveItem empties the item instead of leaving it to a
        /// subclass.
        /// </summary>
        public bool IsRemovable
        {
            get { return (bool)GetValue(IsRemovableProperty); }
            set { SetValue(IsRemovableProperty, value); }
        }

        //IsSelectedがtrueのとき、ドラッグなどを行うためのアクターを付けるか。
        private bool IsThumbVisible
        {
            get { return (bool)GetValue(IsThumbVisibleProperty); }
            set { SetValue(IsThumbVisibleProperty, value); }
        }

        /// <summary>
        /// Highlight flag for a drop target; OnDragOver sets it on the ImageEditView under the
        /// cursor and OnDrop or mouse-up clears it.
        /// </summary>
        public bool IsDragOver
        {
            get { return (bool)GetValue(IsDrogOverProperty); }
            set { SetValue(IsDrogOverProperty, value); }
        }

        //画像の時にtrue、文字と幅詫びの時にfalseが渡ってくるプロパティ
        public bool IsPhoto
        {
            // The wrapper only reads and writes the value; nothing in this class changes behavior
            // based on it.
            get { return (bool)GetValue(IsPhotoProperty); }
            set { SetValue(IsPhotoProperty, value); }
        }

        /// <summary>
        /// Writing the same value again fires no change callback, which is why OnDrop sets false
        /// and then true.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        /// <summary>
        /// Only this class and subclasses can set the angle, either by dragging the rotate thumb or
        /// through SetAngle.
        /// </summary>
        public double RotateAngle
        {
            get { return (double)GetValue(RotateAngleProperty); }
            protected set { SetValue(RotateAngleProperty, value); }
        }
        /// <summary>
        /// Setting this moves the element in Canvas z-order through OnZOrderIndexPropertyChanged.
        /// </summary>
        public int ZOrderIndex
        {
            get { return (int)GetValue(ZOrderIndexProperty); }
            set { SetValue(ZOrderIndexProperty, value); }
        }
        public bool CanMove
        {
            get { return (bool)GetValue(CanMoveProperty); }
            set { SetValue(CanMoveProperty, value); }
        }
        public bool CanScaleUp
        {
            get { return (bool)GetValue(CanScaleUpProperty); }
            set { SetValue(CanScaleUpProperty, value); }
        }
        public bool CanScaleDown
        {
            get { return (bool)GetValue(CanScaleDownProperty); }
            set { SetValue(CanScaleDownProperty, value); }
        }
        public bool CanRotate
        {
            get { return (bool)GetValue(CanRotateProperty); }
            set { SetValue(CanRotateProperty, value); }
        }
        public bool CanZIndexUp
        {
            get { return (bool)GetValue(CanZIndexUpProperty); }
            set { SetValue(CanZIndexUpProperty, value); }
        }
        public bool CanZIndexDown
        {
            get { return (bool)GetValue(CanZIndexDownProperty); }
            set { SetValue(CanZIndexDownProperty, value); }
        }
        public bool CanCropping
        {
            get { return (bool)GetValue(CanCroppingProperty); }
            set { SetValue(CanCroppingProperty, value); }
        }
        public bool CanUniqueRemove
        {
            get { return (bool)GetValue(CanUniqueRemoveProperty); }
            set { SetValue(CanUniqueRemoveProperty, value); }
        }
        public bool CanColorCorrection
        {
            get { return (bool)GetValue(CanColorCorrectionProperty); }
            set { SetValue(CanColorCorrectionProperty, value); }
        }

        public double RotateHandleAngle
        {
            get { return (double)GetValue(RotateHandleAngleProperty); }
            set { SetValue(RotateHandleAngleProperty, value); }
        }

        public Point RotateHandleOrigin
        {
            get { return (Point)GetValue(RotateHandleOriginProperty); }
            set { SetValue(RotateHandleOriginProperty, value); }
        }
        /// <summary>
        /// Getter only, so the value stays at its default of 11 unless something calls SetValue on
        /// the property directly.
        /// </summary>
        public double RotateHandleHeight
        {
            get { return (double)GetValue(RotateHandleHeightProperty); }
        }

        public Point RotateLineOrigin
        {
            get { return (Point)GetValue(RotateLineOriginProperty); }
            set { SetValue(RotateLineOriginProperty, value); }
        }
        /// <summary>
        /// Getter only as well; stays at 30 unless set through SetValue.
        /// </summary>
        public double RotateLineHeight
        {
            get { return (double)GetValue(RotateLineHeightProperty); }
        }

        public double ArcCenterHandleLeft
        {
            get { return (double)GetValue(ArcCenterHandleLeftProperty); }
            set { SetValue(ArcCenterHandleLeftProperty, value); }
        }

        public double ArcCenterHandleTop
        {
            get { return (double)GetValue(ArcCenterHandleTopProperty); }
            set { SetValue(ArcCenterHandleTopProperty, value); }
        }

        public Point ArcCenterHandleOrigin
        {
            get { return (Point)GetValue(ArcCenterHandleOriginProperty); }
            set { SetValue(ArcCenterHandleOriginProperty, value); }
        }

        public double ArcCenterHandleAngle
        {
            get { return (double)GetValue(ArcCenterHandleAngleProperty); }
            set { SetValue(ArcCenterHandleAngleProperty, value); }
        }

        public double ArcLeftHandleLeft
        {
            get { return (double)GetValue(ArcLeftHandleLeftProperty); }
            set { SetValue(ArcLeftHandleLeftProperty, value); }
        }

        public double ArcLeftHandleTop
        {
            get { return (double)GetValue(ArcLeftHandleTopProperty); }
            set { SetValue(ArcLeftHandleTopProperty, value); }
        }

        public Point ArcLeftHandleOrigin
        {
            get { return (Point)GetValue(ArcLeftHandleOriginProperty); }
            set { SetValue(ArcLeftHandleOriginProperty, value); }
        }

        public double ArcLeftHandleAngle
        {
            get { return (double)GetValue(ArcLeftHandleAngleProperty); }
            set { SetValue(ArcLeftHandleAngleProperty, value); }
        }

        public double ArcRightHandleLeft
        {
            get { return (double)GetValue(ArcRightHandleLeftProperty); }
            set { SetValue(ArcRightHandleLeftProperty, value); }
        }

        public double ArcRightHandleTop
        {
            get { return (double)GetValue(ArcRightHandleTopProperty); }
            set { SetValue(ArcRightHandleTopProperty, value); }
        }

        public Point ArcRightHandleOrigin
        {
            get { return (Point)GetValue(ArcRightHandleOriginProperty); }
            set { SetValue(ArcRightHandleOriginProperty, value); }
        }

        public double ArcRightHandleAngle
        {
            get { return (double)GetValue(ArcRightHandleAngleProperty); }
            set { SetValue(ArcRightHandleAngleProperty, value); }
        }

        public double ArcWidth
        {
            get { return (double)GetValue(ArcWidthProperty); }
            set { SetValue(ArcWidthProperty, value); }
        }

        public double ArcHeight
        {
            get { return (double)GetValue(ArcHeightProperty); }
            set { SetValue(ArcHeightProperty, value); }
        }

        public double ArcThickness
        {
            get { return (double)GetValue(ArcThicknessProperty); }
            set { SetValue(ArcThicknessProperty, value); }
        }

        public double ArcStartAngle
        {
            get { return (double)GetValue(ArcStartAngleProperty); }
            set { SetValue(ArcStartAngleProperty, value); }
        }

        public double ArcEndAngle
        {
            get { return (double)GetValue(ArcEndAngleProperty); }
            set { SetValue(ArcEndAngleProperty, value); }
        }

        public bool IsInvert
        {
            get { return (bool)GetValue(IsInvertProperty); }
            set { SetValue(IsInvertProperty, value); }
        }

        public bool IsArc
        {
            get { return (bool)GetValue(IsArcProperty); }
            set { SetValue(IsArcProperty, value); }
        }

        public bool CanChangeMovableState
        {
            get { return (bool)GetValue(CanChangeMovableStateProperty); }
            set { SetValue(CanChangeMovableStateProperty, value); }
        }

        /// <summary>
        /// The override applies only through this CLR getter;
        /// GetValue(ResizeThumbVisibilityProperty) still returns the stored value.
        /// </summary>
        public Visibility ResizeThumbVisibility
        {
            get
            {
                // Arc items have no resize handles, whatever value was stored.
                if (IsArc)
                {
                    return Visibility.Collapsed;
                }

                return (Visibility)GetValue(ResizeThumbVisibilityProperty);
            }
            set { SetValue(ResizeThumbVisibilityProperty, value); }
        }

        public Visibility DragThumbVisibility
        {
            get { return (Visibility)GetValue(DragThumbVisibilityProperty); }
            set { SetValue(DragThumbVisibilityProperty, value); }
        }

        //------------------------------------------------------------
        // Dependency Property Event Handler
        //------------------------------------------------------------
        private static void OnSelectedPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Static callback shared by all instances; obj is the item whose IsSelected changed.
            var itemControl = obj as EditViewItemBase;
            var value = (bool)e.NewValue;
            // Handles only appear for selectable items, but the events below are raised for every
            // item regardless.
            if (itemControl.IsSelectable)
            {
                itemControl.IsThumbVisible = value;
            }

            // NewValue tells which event to raise: true raises Selected, false raises Unselected.
            if (value)
            {
                if (itemControl.Selected != null)
                {
                    itemControl.Selected(obj, new EventArgs());
                }
            }
            else
            {
                if (itemControl.Unselected != null)
                {
                    itemControl.Unselected(obj, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Static DependencyProperty callbacks cannot be virtual, so this forwards to the instance
        /// hook OnRotateAngleChanged.
        /// </summary>
        private static void OnRotateAnglePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var itemControl = obj as EditViewItemBase;
            if (itemControl != null)
            {
                itemControl.OnRotateAngleChanged();
            }
        }

        /// <summary>
        /// Order matters: the Canvas z-index is set first, then the subclass updates its template,
        /// and only then are the up/down flags recomputed.
        /// </summary>
        private static void OnZOrderIndexPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var itemControl = obj as EditViewItemBase;
            if (itemControl != null)
            {
                //ZIndexを変更
                Canvas.SetZIndex(itemControl, (int)e.NewValue);

                // Lets the subclass copy the new index into its working template item before the
                // manager is asked what moves are possible.
                itemControl.UpdateWorkTemplateZIndex();

                //可能な重なりの順番移動を更新
                var workTemplateItem = itemControl.TemplateItem;
                // Both flags are themselves allowed-action properties, so each assignment can
                // raise AllowedActionChanged.
                itemControl.CanZIndexDown = itemControl.TemplateDataManager.CanMoveToLower(workTemplateItem);
                itemControl.CanZIndexUp = itemControl.TemplateDataManager.CanMoveToUpper(workTemplateItem);
            }
        }

        /// <summary>
        /// Shared by IsRemovable, IsArc and every Can* property; it does not say which property
        /// changed.
        /// </summary>
        private static void OnAllowedActionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var target = obj as EditViewItemBase;

            // Only raised when someone has subscribed; target is assumed to be an
            // EditViewItemBase.
            if (target.AllowedActionChanged != null)
            {
                target.AllowedActionChanged(obj, new EventArgs());
            }
        }

        /// <summary>
        /// Plain string identifier; this class only stores it.
        /// </summary>
        public string ItemId { get; set; }

        /// <summary>
        /// Supplies coordinate conversion and z-order queries; set once by the constructor.
        /// </summary>
        protected TemplateDataManager TemplateDataManager { get; private set; }
        public TemplateItemBase TemplateItem
        {
            get { return _templateItem; }
            set { _templateItem = value; }
        }
        /// <summary>
        /// The Canvas this item is placed on; the constructor requires it, because OutputCanvasSize
        /// and event wiring dereference it immediately.
        /// </summary>
        public Canvas OutputCanvas { get; private set; }
        /// <summary>
        /// Uses ActualWidth and ActualHeight, so the size reflects the last layout pass and is 0 x
        /// 0 before the canvas has been laid out.
        /// </summary>
        public Size OutputCanvasSize
        {
            get
            {
                return new Size(OutputCanvas.ActualWidth, OutputCanvas.ActualHeight);
            }
        }

        /// <summary>
        /// Found by walking up the visual tree from OutputCanvas on each access, so it can be null
        /// if the canvas is not inside an EditViewControl.
        /// </summary>
        public EditViewControl ParentEditViewControl
        {
            get { return VisualUtil.FindVisualParent<EditViewControl>(OutputCanvas); }
        }

        /// <summary>
        /// Bounds in canvas coordinates that UpdateEditViewItemCenter keeps the item's center
        /// inside.
        /// </summary>
        protected Rect MovableRect
        {
            get { return _movableRect; }
            set { _movableRect = value; }
        }

        /// <summary>
        /// Limits applied by ResizeItem; they default to Size.Empty values until a caller sets
        /// them.
        /// </summary>
        public Size MinItemSize { get; set; }
        public Size MaxItemSize { get; set; }
        /// <summary>
        /// Scale bounds used by GetDownScale, GetUpScale and the callers of SetCanScale.
        /// </summary>
        public float ScaleMin { get; set; }
        public float ScaleMax { get; set; }

        /// <summary>
        /// Fixed print resolution; GetDPIScaleX and GetDPIScaleY divide such a value by the screen
        /// DPI.
        /// </summary>
        public static double PRINT_DPI
        {
            get { return 360d; }
        }

        /// <summary>
        /// Written by the HitTestResult callback during VisualTreeHelper.HitTest; callers reset it
        /// to null first so a stale hit is not reused.
        /// </summary>
        private HitTestResult hitResult
        {
            get; set;
        }

        /// <summary>
        /// Example: with PRINT_DPI of 360 and a screen reporting 96 DPI, the result is 3.75 device
        /// pixels per printed pixel. The window must already have a handle.
        /// </summary>
        public static double GetDPIScaleX(Window ownerWindow, double printDpi)
        {
            var wih = new System.Windows.Interop.WindowInteropHelper(ownerWindow);
            // The GDI+ Graphics is disposed after reading DpiX; DpiY is read the same way in
            // GetDPIScaleY.
            using (Graphics gfx = Graphics.FromHwnd(wih.Handle))
            {
                return printDpi / gfx.DpiX;
            }
        }
        public static double GetDPIScaleY(Window ownerWindow, double printDpi)
        {
            var wih = new System.Windows.Interop.WindowInteropHelper(ownerWindow);
            using (Graphics gfx = Graphics.FromHwnd(wih.Handle))
            {
                return printDpi / gfx.DpiY;
            }
        }

        /// <summary>
        /// A subfolder of the cache directory from CacheManager; this property only builds the path
        /// and does not create the folder.
        /// </summary>
        public static string CopyPasteCachePath
        {
            get { return Path.Combine(CacheManager.GetInstance().CacheDirPath, "CopyPasteCache"); }
        }

        /// <summary>
        /// An item counts as empty when its ImageDockPanel has no children; resize handlers and
        /// ResizeItem do nothing for empty items.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (ImageDockPanel.Children.Count <= 0) return true;
                return false;
            }
        }

        /// <summary>
        /// True between OnActionStarted and OnActionFinished.
        /// </summary>
        public bool IsDuringAction
        {
            get;
            private set;
        }

        /// <summary>
        /// Static so that any instance receiving DragOver, Drop or mouse-up during a photo drag can
        /// update or detach the single adorner created in DragHandle_MouseDown.
        /// </summary>
        private static DragAdorner _adorner;
        private TemplateItemBase _templateItem;
        private Rect _movableRect;

        /// <summary>
        /// Public field; this class only initializes it to false.
        /// </summary>
        public bool IsOutOfMemory = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="templateDataManager"></param>
        /// <param name="templateItem"></param>
        /// <param name="parentCanvas"></param>
        public EditViewItemBase(TemplateDataManager templateDataManager, Canvas parentCanvas)
            : this(templateDataManager, null, parentCanvas)
        {
        }
        /// <summary>
        /// The second overload is the real constructor; the two-argument one passes a null template
        /// item.
        /// </summary>
        public EditViewItemBase(TemplateDataManager templateDataManager, TemplateItemBase templateItem, Canvas parentCanvas)
        {
            // Named parts such as ImageDockPanel and IconDockPanel exist only after
            // InitializeComponent, so it runs first.
            InitializeComponent();

            TemplateDataManager = templateDataManager;
            TemplateItem = templateItem;
            OutputCanvas = parentCanvas;

            // MovableRect starts as the whole canvas as measured at this moment; subclasses can
            // narrow it through the protected setter.
            MovableRect = new Rect(0, 0, OutputCanvasSize.Width, OutputCanvasSize.Height);

            MouseLeftButtonDown += EditViewItemBase_MouseLeftButtonDown;
            MouseLeftButtonUp += EditViewItemBase_MouseLeftButtonUp;
            MouseMove += EditViewItemBase_MouseMove;
            LostMouseCapture += EditViewItemBase_LostMouseCapture;
            DragOver += OnDragOver;
            Drop += OnDrop;
            // The item also listens to its parent canvas, so dragging over empty canvas space
            // still updates the adorner and clears the highlight.
            OutputCanvas.DragOver += OnDragOver;
            Unloaded += EditViewItemBase_Unloaded;
        }

        /// <summary>
        /// Clearing the image panel on unload makes IsEmpty true afterwards.
        /// </summary>
        private void EditViewItemBase_Unloaded(object sender, RoutedEventArgs e)
        {
            ImageDockPanel.Children.Clear();
        }

        /// <summary>
        /// Uses the first window in the application's window collection as the owner for
        /// UpdateEditView and DPI calls.
        /// </summary>
        protected static Window GetOwnerWindow()
        {
            return Application.Current.Windows[0];
        }

        /// <summary>
        /// A null panel is ignored; an empty one is left untouched.
        /// </summary>
        protected static void RemoveChildlenItem(DockPanel panel)
        {
            if (panel == null) return;

            var childCount = panel.Children.Count;
            if (childCount > 0)
            {
                // The count is taken before the loop and index 0 removed each time, because the
                // list shrinks on every removal.
                for (var i = 0; i < childCount; i++)
                {
                    panel.Children.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Returns null on any exception, so callers must handle a missing image.
        /// </summary>
        protected static Image CreateBitmapImage(string file, object source, System.Windows.Media.Stretch stretch)
        {
            try
            {
                var image = new Image();

                //画像読み込み
                var wpfImage = new BitmapImage();
                wpfImage.BeginInit();
                // OnLoad reads the whole file during EndInit, so the decoded image does not depend
                // on the file afterwards.
                wpfImage.CacheOption = BitmapCacheOption.OnLoad;
                wpfImage.UriSource = new Uri(file);
                wpfImage.EndInit();

                //画像のピクセルサイズを取得。
                var width = wpfImage.PixelWidth;
                var height = wpfImage.PixelHeight;

                image.Stretch = stretch;
                image.IsHitTestVisible = false;
                image.Source = wpfImage;
                // Width and Height are bound two-way to the "Width" and "Height" properties of
                // source, so the image and the source object stay the same size.
                image.SetBinding(FrameworkElement.WidthProperty, new Binding { Source = source, Mode = BindingMode.TwoWay, Path = new PropertyPath("Width") });
                image.SetBinding(FrameworkElement.HeightProperty, new Binding { Source = source, Mode = BindingMode.TwoWay, Path = new PropertyPath("Height") });

                // Assigning the pixel size after binding writes it through the two-way bindings to
                // source; a 1200 x 800 file makes both 1200 wide and 800 high.
                image.Width = width;
                image.Height = height;

                return image;
            }
            catch
            {
                // Loading or decoding failures end here.
                return null;
            }
        }

        /// <summary>
        /// Example: if the center converts to (500, 300) and the item is 200 x 100, Canvas.Left
        /// becomes 400 and Canvas.Top 250.
        /// </summary>
        protected static void SetPositionByCenter(EditViewItemBase editViewItem, double centerX, double centerY, double width, double height)
        {
            var tempCanvasX= editViewItem.ConvertToLeftTopCordinateX(centerX);
            var tempCanvasY = editViewItem.ConvertToLeftTopCordinateY(centerY);
            // Width and height are the caller's values, not the element's current size.
            var left = tempCanvasX - width / 2;
            var top = tempCanvasY - height / 2;
            Canvas.SetLeft(editViewItem, left);
            Canvas.SetTop(editViewItem, top);
        }

        /// <summary>
        /// The boolean tells TemplateDataManager the direction: true converts a center-based value
        /// to left-top coordinates, false the reverse.
        /// </summary>
        public double ConvertToLeftTopCordinateX(double x)
        {
            return TemplateDataManager.ConvertCordinateX(x, true, null);
        }
        public double ConvertToLeftTopCordinateY(double y)
        {
            return TemplateDataManager.ConvertCordinateY(y, true, null);
        }
        public double ConvertToCenterCordinateX(double x)
        {
            return TemplateDataManager.ConvertCordinateX(x, false, null);
        }
        public double ConvertToCenterCordinateY(double y)
        {
            return TemplateDataManager.ConvertCordinateY(y, false, null);
        }

        /// <summary>
        /// Sets size and position together without any clamping or template update.
        /// </summary>
        protected static void SetRect(EditViewItemBase editViewItem, double left, double top, double width, double height)
        {
            editViewItem.Width = width;
            editViewItem.Height = height;
            Canvas.SetLeft(editViewItem, left);
            Canvas.SetTop(editViewItem, top);
        }

        /// <summary>
        /// Takes the left-top canvas center from GetCenterPoint and converts each axis into the
        /// center-based system used for templates.
        /// </summary>
        public Point GetCenterPointInCenterCordinate()
        {
            var centerPoint = GetCenterPoint();
            var currentCenterPointX = ConvertToCenterCordinateX(centerPoint.X);
            var currentCenterPointY = ConvertToCenterCordinateY(centerPoint.Y);

            return new Point(currentCenterPointX, currentCenterPointY);
        }

        /// <summary>
        /// Uses ActualWidth and ActualHeight, so the result reflects the last layout; if
        /// Canvas.Left or Top has never been set, Canvas.GetLeft and GetTop return NaN.
        /// </summary>
        public Point GetCenterPoint()
        {
            return new Point(Canvas.GetLeft(this) + ActualWidth / 2, Canvas.GetTop(this) + ActualHeight / 2);
        }

        public Point GetTopLeftPoint()
        {
            return new Point(Canvas.GetLeft(this), Canvas.GetTop(this));
        }

        /// <summary>
        /// Only non-removable items are reset here: the image is removed, selection and handles are
        /// cleared, and the placeholder IconDockPanel is shown again.
        /// </summary>
        public virtual void RemoveItem()
        {
            if (!IsRemovable)
            {
                RemoveChildlenItem(ImageDockPanel);
                // An emptied ImageEditView stays selectable so it can still receive a photo; other
                // item types become unselectable.
                IsSelectable = (this is ImageEditView) ? true : false;
                IsSelected = false;
                IsThumbVisible = false;
                IconDockPanel.Visibility = Visibility.Visible;
            }
        }

        public virtual void DeleteTemplate()
        {
        }

        /// <summary>
        /// Selection and the z-order flags are refreshed only for selectable items; the window
        /// argument is not used here.
        /// </summary>
        public virtual void SingleClickEditView(Window ownerWindow)
        {
            if (IsSelectable)
            {
                IsSelected = true;
                // Recomputed on each click because other items may have changed the stacking order
                // since the last check.
                CanZIndexDown = TemplateDataManager.CanMoveToLower(TemplateItem);
                CanZIndexUp = TemplateDataManager.CanMoveToUpper(TemplateItem);
            }
        }
        public virtual void DoubleClickEditView(Window ownerWindow)
        {
        }

        /// <summary>
        /// Runs for the item and for OutputCanvas during a photo drag; it updates the adorner,
        /// highlights the ImageEditView under the cursor and sets the allowed effect.
        /// </summary>
        protected virtual void OnDragOver(object sender, DragEventArgs e)
        {
            // With an adorner the position is taken relative to the adorned element, otherwise
            // relative to the canvas.
            var pos = e.GetPosition(_adorner != null ? (IInputElement)_adorner.AdornedElement : OutputCanvas);
            var newMousePosition = new Point(pos.X, pos.Y);
            
            // The hit test reports through HitTestResult, which stores only the first
            // ImageEditView hit; resetting first means null when nothing qualifies.
            hitResult = null;
            VisualTreeHelper.HitTest(OutputCanvas, null, HitTestResult, new PointHitTestParameters(e.GetPosition(OutputCanvas)));
            // Only ImageEditView items count as drop targets; any other element under the cursor
            // gives null.
            var imageViewItem = hitResult?.VisualHit as ImageEditView;//検知するフキダシをImageEditViewのものだけにした。

            //ドラッグ中の表示
            if (e.Data.GetDataPresent(DRAG_DATA_FMT))
            {
                // For this app's drag format, the frame under the cursor is highlighted and
                // selected; over anything else all selection is cleared.
                if (imageViewItem != null)
                {
                    imageViewItem.IsDragOver = true;
                    imageViewItem.IsSelected = true;
                }
                else
                {
                    // ParentEditViewControl is looked up from the visual tree here and assumed
                    // present.
                    ParentEditViewControl.ClearItemSelection();
                }
                DragThumbVisibility = Visibility.Collapsed;
            }
            // The adorner follows the cursor using the position computed relative to the adorned
            // element.
            if (_adorner != null)
            {
                _adorner.CurrentPoint = newMousePosition; //adoner のアップデート
            }

            //ドロップ時の挙動
            if (e.Data.GetDataPresent(DRAG_DATA_FMT))
            {
                // Only data in DRAG_DATA_FMT can be dropped, and only as a move.
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                // Foreign drag data is refused, and any highlight on the frame under the cursor is
                // removed.
                e.Effects = DragDropEffects.None;
                if (imageViewItem != null)
                    imageViewItem.IsDragOver = false;
            }
        }

        /// <summary>
        /// Hit-test callback: stops at the first visual that is an ImageEditView and records it in
        /// hitResult, skipping every other visual.
        /// </summary>
        public HitTestResultBehavior HitTestResult(HitTestResult result)
        {
            // VisualHit must itself be an ImageEditView; a hit on one of its child visuals does
            // not match.
            if (result.VisualHit is ImageEditView)
            {
                hitResult = result;
                return HitTestResultBehavior.Stop;
            }
            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// Resolves the dragged frame from the drag data and the target frame from a hit test at
        /// the drop point, then swaps or moves the photo between them.
        /// </summary>
        protected virtual void OnDrop(object sender, DragEventArgs e)
        {
            // The drag data is the thumb passed to DoDragDrop; the adorned ImageEditView is
            // recovered from that template child.
            var element = CustomViewAdorner.GetAdornedElementFromTemplateChild(e.Data.GetData(DRAG_DATA_FMT) as FrameworkElement) as ImageEditView;
            hitResult = null;
            VisualTreeHelper.HitTest(OutputCanvas, null, HitTestResult, new PointHitTestParameters(e.GetPosition(OutputCanvas)));
            var imageViewItem = hitResult?.VisualHit as ImageEditView;

            // Nothing is exchanged unless the source has an image path and a target frame was hit.
            if ((element != null) && (element.TemplatePhoto?.imagepath != null) && (imageViewItem != null))
            {
                // Frames are compared by frameIndex; dropping onto the same frame only clears
                // selection.
                if (element.TemplatePhoto?.frameIndex != imageViewItem.TemplatePhoto?.frameIndex)
                {
                    // Target already has a photo: both image paths and APF information are
                    // exchanged and both frames redrawn.
                    if (imageViewItem.TemplatePhoto?.imagepath != null)
                    {
                        //ドラッグ元、ドロップ先で写真を交換する
                        var temp = imageViewItem.TemplatePhoto.imagepath;
                        // Paths and apfInfo are swapped as pairs so each photo keeps its own APF
                        // information.
                        imageViewItem.TemplatePhoto.imagepath = element.TemplatePhoto.imagepath;
                        element.TemplatePhoto.imagepath = temp;

                        //APF情報も同時に交換する
                        var tempApfInfo = imageViewItem.TemplatePhoto.apfInfo;
                        imageViewItem.TemplatePhoto.apfInfo = element.TemplatePhoto.apfInfo;
                        element.TemplatePhoto.apfInfo = tempApfInfo;

                        //写真の貼り合わせを行い表示を変更する
                        imageViewItem.UpdateEditView(GetOwnerWindow(), imageViewItem.TemplatePhoto.imagepath, imageViewItem.TemplatePhoto.apfInfo);
                        // Each frame is redrawn with the values it holds after the swap.
                        element.UpdateEditView(GetOwnerWindow(), element.TemplatePhoto.imagepath, element.TemplatePhoto.apfInfo);
                    }
                    else
                    {
                        //ドラッグ元写真を、ドロップ先の枠に移動する
                        imageViewItem.UpdateEditView(GetOwnerWindow(), element.TemplatePhoto.imagepath, element.TemplatePhoto.apfInfo);
                        // Target was empty: it receives the source photo, and the source is
                        // deleted, emptied by RemoveItem and has its TemplatePhoto cleared, in
                        // that order.
                        element.DeleteTemplate();
                        element.RemoveItem();
                        element.TemplatePhoto = null;
                    }
                }
                else
                {
                    // Same frame as the source, so nothing changes except clearing the selection.
                    ParentEditViewControl.ClearItemSelection();
                }
            }

            //ドロップ後の表示
            if (imageViewItem != null)
            {
                // The highlight is removed and the drag thumb shown again on the item handling the
                // drop.
                imageViewItem.IsDragOver = false;
                DragThumbVisibility = Visibility.Visible;
                // Setting false and then true forces OnSelectedPropertyChanged to run and raise
                // Selected even when the frame was already selected.
                imageViewItem.IsSelected = false;
                imageViewItem.IsSelected = true;
            }
            // Ends the drag visuals: capture is released and the shared adorner detached and
            // forgotten, so DragThumb_MouseMove and mouse-up find nothing left to clean.
            if (_adorner != null)
            {
                _adorner.AdornedElement.ReleaseMouseCapture();
                _adorner.Detach();
                _adorner = null;
            }
        }

        /// <summary>
        /// Move-gesture state: _isDragging is true between mouse-down and release, _dragStartPoint
        /// holds the last cursor position in canvas coordinates, and _isDragMoved records whether
        /// any movement happened.
        /// </summary>
        private bool _isDragging;
        private Point _dragStartPoint;
        /// <summary>
        /// Exposed through IsDragMoved and reset on each new mouse-down.
        /// </summary>
        private bool _isDragMoved;

        /// <summary>
        /// True only after a press on the drag handle; DragThumb_MouseMove starts a drag-and-drop
        /// only while it is set, and clears it afterwards.
        /// </summary>
        public bool _isEnableDrag;
        protected bool IsTemplatePhotoEditing;
        /// <summary>
        /// Clipboard-style format name identifying this app's photo drag data in DoDragDrop,
        /// OnDragOver and OnDrop.
        /// </summary>
        private const string DRAG_DATA_FMT = "ImageDragAndDropData";
        private const string DRAG_CAVAS = "DragCanvas";

        /// <summary>
        /// Pivot point for rotation, captured in ParentEditViewControl coordinates at the start of
        /// a rotate drag.
        /// </summary>
        private Point _rotateCenter;

        public bool IsDragMoved
        {
            get { return _isDragMoved; }
            set { _isDragMoved = value; }
        }

        /// <summary>
        /// Starts a move gesture for movable items: records the start point, captures the mouse and
        /// raises ActionStarted with Move.
        /// </summary>
        protected virtual void EditViewItemBase_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //文字フキダシの場合はここに入らない
            var item = sender as UIElement;
            // Items with CanMove false ignore the press entirely.
            if (item != null && this.CanMove)
            { 
                // _isEnableDrag is cleared so a plain move cannot start a photo drag-and-drop in
                // DragThumb_MouseMove.
                _isDragging = true;
                _isEnableDrag = false;
                _isDragMoved = false;
                // Position is taken relative to OutputCanvas, matching the coordinates used by
                // MouseMove.
                _dragStartPoint = e.GetPosition(OutputCanvas);

                // Capture keeps MouseMove and MouseLeftButtonUp coming to this item even when the
                // cursor leaves it.
                item.CaptureMouse();

                OnActionStarted(ActionEventArgs.ActionType.Move);
            }
        }

        /// <summary>
        /// Press on the drag handle: prepares a photo drag by creating the shared DragAdorner over
        /// the nearest Panel ancestor.
        /// </summary>
        private void DragHandle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var item = sender as UIElement;
            if (item != null)
            {
                // Both flags are set so DragThumb_MouseMove will call DoDragDrop on the next
                // movement with the button held.
                _isDragging = true;
                _isEnableDrag = true;

                var control = e.OriginalSource as FrameworkElement;
                // The adorner layer belongs to the nearest Panel above the clicked element, found
                // by FindAnchestor.
                var panel = control != null ? FindAnchestor<Panel>(control) : null;
                var currentElement = CustomViewAdorner.GetAdornedElementFromTemplateChild(sender as FrameworkElement) as FrameworkElement;

                if (panel != null && currentElement != null)
                {
                    // The press point inside the element, negated, is passed as the offset so the
                    // ghost keeps the grab point under the cursor.
                    var p = e.GetPosition(currentElement);
                    var offset = new Point(-p.X, -p.Y);
                    // Replaces any previous static adorner without detaching it; the adorner
                    // ignores hit tests so it cannot block drop detection.
                    _adorner = new DragAdorner(panel, currentElement, p, offset) { IsHitTestVisible = false }; //_adornerを初期化
                    currentElement.CaptureMouse();
                }
            }
        }

        /// <summary>
        /// Keeps the item's center inside the allowed area and moves the item back when needed;
        /// returns true when no correction was required and false when it was.
        /// </summary>
        private bool UpdateEditViewItemCenter()
        {
            var point = GetCenterPoint();
            var newPoint = new Point(point.X, point.Y);

            //ディスクレーベルの時
            if (ParentEditViewControl.IsDiskLabel)
            {
                // On a disk label the center is limited to a circle of Radius around Center taken
                // from the parent control.
                var center = ParentEditViewControl.Center;
                var radius = ParentEditViewControl.Radius;

                //移動境界を円に設定する
                if (Math.Pow(point.X - center.X, 2) + Math.Pow(point.Y - center.Y, 2) > Math.Pow(radius, 2))
                {
                    // When the squared distance from Center exceeds the squared Radius, the
                    // coordinates are pulled in toward the circle edge along the offset from
                    // Center.
                    point.X = (center.X + radius * ((point.X - center.X) / Math.Sqrt(Math.Pow(point.X - center.X, 2) + Math.Pow(point.Y - center.Y, 2))));
                    point.Y = (center.Y + radius * ((point.Y - center.Y) / Math.Sqrt(Math.Pow(point.X - center.X, 2) + Math.Pow(point.Y - center.Y, 2))));
                }

                // During template photo editing the rectangle bound applies on top of the circle
                // bound.
                if (IsTemplatePhotoEditing)
                {
                    if (point.X < MovableRect.X) point.X = MovableRect.X;
                    if (point.Y < MovableRect.Y) point.Y = MovableRect.Y;
                    if (point.X > (MovableRect.X + MovableRect.Width)) point.X = (MovableRect.X + MovableRect.Width);
                    if (point.Y > (MovableRect.Y + MovableRect.Height)) point.Y = (MovableRect.Y + MovableRect.Height);
                }
            }

            //ディスクレーベル以外の通常処理
            else
            {
                // Clamp each axis into MovableRect; e.g. with MovableRect (0, 0, 800, 600) a
                // center at (850, -20) becomes (800, 0).
                if (point.X < MovableRect.X) point.X = MovableRect.X;
                if (point.Y < MovableRect.Y) point.Y = MovableRect.Y;
                if (point.X > (MovableRect.X + MovableRect.Width)) point.X = (MovableRect.X + MovableRect.Width);
                if (point.Y > (MovableRect.Y + MovableRect.Height)) point.Y = (MovableRect.Y + MovableRect.Height);
            }

            // Point is a value type, so point holds the clamped copy and newPoint the original;
            // they differ only if a clamp changed something.
            if (point != newPoint)
            {
                Canvas.SetLeft(this, (double)point.X - Width / 2);
                Canvas.SetTop(this, (double)point.Y - Height / 2);
                // Placement uses Width and Height, not ActualWidth, to turn the corrected center
                // back into Left and Top.
                return false;
            }
            return true;
        }

        //ドロップ対象となるパネルの取得処理
        private static T FindAnchestor<T>(DependencyObject current) where T : DependencyObject
        {
            // Starts with the element itself, so an element that already is a T is returned as is.
            do
            {
                if (current is T)
                {
                    return (T)current;
                }

                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        /// <summary>
        /// Ends a move gesture: clears highlight state, releases capture, persists the move if any
        /// happened and detaches any drag adorner.
        /// </summary>
        protected virtual void EditViewItemBase_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only acts if MouseLeftButtonDown or DragHandle_MouseDown started a gesture.
            if (_isDragging)
            {
                var element = (sender as ImageEditView);

                if (element != null)
                {
                    element.IsDragOver = false;
                    DragThumbVisibility = Visibility.Visible;
                }

                // sender is assumed to be a UIElement because a gesture is in progress.
                var item = sender as UIElement;
                // _isDragging is cleared before releasing capture, so the LostMouseCapture raised
                // by the release does not finish the gesture a second time.
                _isDragging = false;
                item.ReleaseMouseCapture();

                // A click without movement does not update the template.
                if (_isDragMoved)
                {
                    UpdateTemplate();
                }

                // Covers a press on the drag handle released without a drag-and-drop having run.
                if (_adorner != null)
                {
                    _adorner.AdornedElement.ReleaseMouseCapture();
                    _adorner.Detach();
                    _adorner = null;
                }

                // Paired with the OnActionStarted call of MouseLeftButtonDown, even when the
                // gesture began on the drag handle.
                OnActionFinished(ActionEventArgs.ActionType.Move);
            }
        }

        /// <summary>
        /// Ends the gesture when capture is lost for another reason, such as another element taking
        /// capture; it persists the move but does not touch the adorner.
        /// </summary>
        protected virtual void EditViewItemBase_LostMouseCapture(object sender, MouseEventArgs e)
        {
            if (_isDragging)
            {
                var item = sender as UIElement;
                // Cleared before releasing so this handler does not run twice for the same
                // gesture.
                _isDragging = false;
                item.ReleaseMouseCapture();

                if (_isDragMoved)
                {
                    UpdateTemplate();
                }

                OnActionFinished(ActionEventArgs.ActionType.Move);
            }
        }

        /// <summary>
        /// Moves the item by the cursor's change since the previous event, then clamps its center.
        /// </summary>
        protected virtual void EditViewItemBase_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDragging)
            {
                // Example: last point (100, 100), new point (110, 95), Left 50, Top 40 gives Left
                // 60 and Top 35.
                var newPoint = e.GetPosition(OutputCanvas);
                var tmpLeft = Canvas.GetLeft(this) + newPoint.X - _dragStartPoint.X;
                var tmpTop = Canvas.GetTop(this) + newPoint.Y - _dragStartPoint.Y;

                Canvas.SetLeft(this, tmpLeft);
                Canvas.SetTop(this, tmpTop);
                // Storing the new point makes each event apply only its own increment.
                _dragStartPoint = newPoint;
                this.InvalidateVisual();

                // Clamping runs after the move so the item is pulled back into the allowed area on
                // the same event.
                UpdateEditViewItemCenter();
                _isDragMoved = true;
            }
        }

        /// <summary>
        /// Starts a drag-and-drop of the handle once the left button is held after
        /// DragHandle_MouseDown; DoDragDrop does not return until the drop ends.
        /// </summary>
        protected virtual void DragThumb_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && _isEnableDrag)
            {
                var item = sender as UIElement;
                var data = new DataObject(DRAG_DATA_FMT, item);
                // The data object carries the handle itself under DRAG_DATA_FMT; OnDrop maps it
                // back to its ImageEditView.
                var result = DragDrop.DoDragDrop(item as DependencyObject, data, DragDropEffects.Move);
                // None means the drag was cancelled or ended where no drop was accepted, so
                // selection is cleared.
                if (result == DragDropEffects.None)
                {
                    ParentEditViewControl.ClearItemSelection();
                }

                // Reset after the drag so further moves do not start a new one until the handle is
                // pressed again.
                _isEnableDrag = false;
                if (_adorner != null)
                {
                    _adorner.AdornedElement.ReleaseMouseCapture();
                    _adorner.Detach();
                    _adorner = null;
                }
            }
        }

        /// <summary>
        /// Position and size of the item when a resize began.
        /// </summary>
        protected Rect _resizeStartRect;

        /// <summary>
        /// Empty items neither start a resize nor raise ActionStarted, keeping the start and finish
        /// events paired with DragCompleted.
        /// </summary>
        protected virtual void ResizeThumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            //画像が無い時は動かさない
            if (!IsEmpty)
            {
                // IsDuringAction is set before the start rectangle is captured.
                OnActionStarted(ActionEventArgs.ActionType.Resize);
                _resizeStartRect = new Rect(Canvas.GetLeft(this), Canvas.GetTop(this), Width, Height);
            }
        }

        /// <summary>
        /// Delegates to ResizeItem and marks the event handled so it goes no further up the tree.
        /// </summary>
        protected virtual void ResizeThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            var thumb = sender as System.Windows.Controls.Primitives.Thumb;
            if (thumb == null) return;
            ResizeItem(thumb, e);
            // Handled is set even when ResizeItem declines the change.
            e.Handled = true;
        }

        /// <summary>
        /// Item（画像、文字書き込みフキダシ、吹き出し）を拡大縮小する
        /// </summary>
        /// <param name="thumb"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool ResizeItem(System.Windows.Controls.Primitives.Thumb thumb, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            //画像が無い時は拡大縮小しない
            if (this is ImageEditView && IsEmpty)
                return false;

            // Only Thumb senders are handled.
            if (thumb == null)
                return false;  // Can only handle Thumb controls

            // The element being resized is the one adorned by the thumb's template, not
            // necessarily this item.
            var control = CustomViewAdorner.GetAdornedElementFromTemplateChild(thumb) as FrameworkElement;
            if (control == null) return false;// Can only work with target element set


            //元の縦横比 = 高さ/幅
            var asptctRatio = (control.Height / control.Width);

            //ビジュアルとしてのadornerの位置・サイズ
            var adornerRect = GetVisualRectForAdorner();

            //ビジュアルとしてのitemの位置・サイズ
            var thumbImageRect = new Rect(Canvas.GetLeft(control), Canvas.GetTop(control), control.Width, control.Height);

            //拡大に対する比率（adorner/item）
            double resizeRate = thumbImageRect.Width / adornerRect.Width;
            // Converts screen drag distance to item units: with an item 400 wide shown 200 wide,
            // resizeRate is 2, so a 10 px drag becomes 20 units; it is doubled below because the
            // item grows on both sides of its center.
            double newWidth = e.HorizontalChange * resizeRate;
            double newHeight = e.VerticalChange * resizeRate;
            Size newResizeSize;
            // Thumb names pick the growth direction: moving a right thumb right or a bottom thumb
            // down enlarges, the left and top thumbs do the opposite. Example: width 400 and
            // newWidth 20 on ResizeThumb_RB asks for 440.
            if (thumb.Name == "ResizeThumb_LT")
                newResizeSize = GetOutsideFitSize(asptctRatio, control.Width - newWidth * 2, control.Height - newHeight * 2);
            else if (thumb.Name == "ResizeThumb_RT")
                newResizeSize = GetOutsideFitSize(asptctRatio, control.Width + newWidth * 2, control.Height - newHeight * 2);
            else if (thumb.Name == "ResizeThumb_LB")
                newResizeSize = GetOutsideFitSize(asptctRatio, control.Width - newWidth * 2, control.Height + newHeight * 2);
            else if (thumb.Name == "ResizeThumb_RB")
                newResizeSize = GetOutsideFitSize(asptctRatio, control.Width + newWidth * 2, control.Height + newHeight * 2);
            else
                return false;

            //画像を指定した大きさにおさめたい時の設定
            if (newResizeSize.Width < MinItemSize.Width || newResizeSize.Height < MinItemSize.Height)
            {
                // Below the minimum on either axis, the size restarts from MinItemSize and is
                // refitted to the aspect ratio, which can exceed the minimum on one axis.
                newResizeSize.Width = MinItemSize.Width;
                newResizeSize.Height = MinItemSize.Height;

                newResizeSize = GetOutsideFitSize(asptctRatio, newResizeSize.Width, newResizeSize.Height);
            }

            //画像を指定した大きさにおさめたい時の設定
            if (newResizeSize.Width > MaxItemSize.Width || newResizeSize.Height > MaxItemSize.Height)
            {
                // Checked after the minimum, so the maximum wins when both apply; the size
                // restarts from MaxItemSize and is refitted to the aspect ratio.
                newResizeSize.Width = MaxItemSize.Width;
                newResizeSize.Height = MaxItemSize.Height;

                newResizeSize = GetOutsideFitSize(asptctRatio, newResizeSize.Width, newResizeSize.Height);
            }

            //新しい位置
            var targetRect0 = new Rect(Canvas.GetLeft(control), Canvas.GetTop(control), control.Width, control.Height);

            //新しい中心点（=直前の中心点）
            var targetRect = Rect.Empty;
            // Half of each size change is taken off Left and Top so the center stays where it was.
            var diffWight = newResizeSize.Width - targetRect0.Width;
            var diffHight = newResizeSize.Height - targetRect0.Height;
            // Example: a 400 x 200 item at (100, 100) growing to 440 x 220 moves to (80, 90).
            targetRect = new Rect(targetRect0.Left - diffWight / 2, targetRect0.Top - diffHight / 2, newResizeSize.Width, newResizeSize.Height);

            Canvas.SetLeft(control, targetRect.Left);
            Canvas.SetTop(control, targetRect.Top);
            control.Width = newResizeSize.Width;
            control.Height = newResizeSize.Height;

            return true;
        }

        /// <summary>
        /// Finishes a resize on a non-empty item: restores the center transform origin, persists
        /// center and scale, then raises ActionFinished.
        /// </summary>
        protected virtual void ResizeThumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            //画像が無い時は動かさないようにする
            if (!IsEmpty)
            {
                // Rotation pivots on the element's middle again after the resize.
                RenderTransformOrigin = new Point(0.5, 0.5);
                UpdateTemplateDataCenter();
                // UpDown reevaluates both scale permissions against the new size.
                UpdateTemplateDataScale(ScaleCheckTypes.UpDown);

                OnActionFinished(ActionEventArgs.ActionType.Resize);
            }
        }

        /// <summary>
        /// Arc thumb handlers are empty hooks for subclasses that show arc handles.
        /// </summary>
        protected virtual void ArcResizeThumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
        }
        protected virtual void ArcResizeThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
        }
        protected virtual void ArcResizeThumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Arc angle thumb handlers, likewise empty here.
        /// </summary>
        protected virtual void ArcAngleThumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
        }
        protected virtual void ArcAngleThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
        }
        protected virtual void ArcAngleThumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Empty hook for subclasses with an inner Viewbox.
        /// </summary>
        public virtual void UpdateViewboxScale(double scaleX, double scaleY)
        {
        }

        /// <summary>
        /// リサイズ中のTransformOriginを修正する 
        /// TransformOriginをリサイズ前の中心点にする
        /// </summary>
        private void CorrectTransformOriginForDuringResize()
        {
            // Center of the rectangle recorded at the start of the resize, in canvas coordinates.
            var centerPoint = new Point(_resizeStartRect.Left + _resizeStartRect.Width / 2, _resizeStartRect.Top + _resizeStartRect.Height / 2);
            // Expressed as fractions of the current size; e.g. start center (200, 150), current
            // Left 100, Top 90, size 240 x 120 gives origin (0.4167, 0.5).
            var offsetXRate = (centerPoint.X - Canvas.GetLeft(this)) / Width;
            var offsetYRate = (centerPoint.Y - Canvas.GetTop(this)) / Height;
            var centerPointRate = new Point(offsetXRate, offsetYRate);
            RenderTransformOrigin = centerPointRate;
        }

        //領域のビジュアル上の大きさを抜ける（拡大縮小時考慮）
        //アイテムの中心は（ILDコードを考慮した）canvasの中心を原点とした座標系で保持している
        //　Canvas.GetLeftは画面左上が原点なので
        //　GetVisualRectで得られる画面座標系⇔アイテムの中心の座標系の変換が必要になる
        private Rect GetVisualRect()
        {
            // Forces pending layout so ActualWidth, ActualHeight and the transform are current.
            UpdateLayout();

            // The bounds include render transforms, so a rotated item yields its axis-aligned
            // bounding box in OutputCanvas coordinates.
            var current = TransformToVisual(OutputCanvas);
            var visualRect = current.TransformBounds(new Rect(0, 0, ActualWidth, ActualHeight));

            return visualRect;
        }

        /// <summary>
        /// EditViewItemの中心座標を返す
        /// </summary>
        /// <returns></returns>
        public Point GetVisualCenterPoint()
        {
            // The center of the transformed bounds, in OutputCanvas coordinates.
            var visualRect = GetVisualRect();
            return new Point(visualRect.Left + visualRect.Width / 2, visualRect.Top + visualRect.Height / 2);
        }

        /// <summary>
        /// OCを（ILDコードを考慮して拡大縮小して）描いた時のMotionCanvasの倍率
        /// </summary>
        /// <returns></returns>
        public double GetVisualScaleForAdorner()
        {
            // Product of the Viewbox scaling of the canvas and the parent control's own scale.
            var canvasSize = OutputCanvasSize;
            var viewBox = VisualUtil.FindVisualParent<Viewbox>(OutputCanvas);
            // Example: a canvas 1000 wide shown in a Viewbox 500 wide gives 0.5; with
            // parent.GetScale() of 1.5 the result is 0.75; without a Viewbox it starts at 1.
            var scale = (viewBox != null) ? viewBox.ActualWidth / canvasSize.Width : 1;
            var parent = ParentEditViewControl;
            if (parent != null)
            {
                // The parent's scale is only applied when an EditViewControl is found above the
                // canvas.
                scale *= parent.GetScale();
            }
            return scale;
        }

        /// <summary>
        /// 編集ビュー上でのItemのビジュアル表現を求める⇒AdornerRectで使う
        /// ビジュアルでの大きさを知りたくてEditViewControlに対しての相対位置を得たい時に使う
        /// （ILD拡大＆縮小も考慮する）
        /// </summary>
        /// <returns></returns>
        public Rect GetVisualRectForAdorner()
        {
            //GetVisualRect()だと普通の倍率で描いていると間違う
            //ステージビュー用の座標で描画するRectを使うとEditViewの描画領域にもズレが出るので
            //描画領域の取得はCenter時の物を流用する
            var parent = ParentEditViewControl;
            // Maps the canvas origin into the parent's coordinates; ParentEditViewControl is
            // assumed present here.
            var current = OutputCanvas.TransformToVisual((Visual)parent);
            var controlRect = current.TransformBounds(new Rect(0, 0, parent.Width, parent.Height));

            //低連度の倍率を適用させる
            var ratio = GetVisualScaleForAdorner();
            // Left, Top and the unrotated ActualWidth/Height are scaled, so rotation is not
            // reflected in this rectangle.
            var offsetX = Canvas.GetLeft(this) * ratio;
            var offsetY = Canvas.GetTop(this) * ratio;
            var width = ActualWidth * ratio;
            var height = ActualHeight * ratio;

            // Example: canvas origin at (20, 10) in the parent, ratio 0.5, Left 100, Top 60 and
            // size 200 x 100 gives (70, 40, 100, 50).
            return new Rect(controlRect.X + offsetX, controlRect.Y + offsetY, width, height);
        }

        /// <summary>
        /// Records the pivot for the rotation and raises ActionStarted; the angle itself is
        /// computed in DragDelta.
        /// </summary>
        protected virtual void RotateThumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            //回転ハンドルを取得
            var thumb = sender as System.Windows.Controls.Primitives.Thumb;
            if (thumb == null) return;

            //回転対象のコントロール取得、
            var control = CustomViewAdorner.GetAdornedElementFromTemplateChild(thumb) as FrameworkElement;
            if (control == null) return;

            // Subclasses can adjust the angle through GetRotateHandleAngle before it is applied to
            // the drag vector.
            var rotateAngle = RotateAngle;
            // The base hook leaves the angle unchanged.
            GetRotateHandleAngle(ref rotateAngle);

            //単位ベクトルを求める
            var d = Math2D.RotateVector2d(e.HorizontalOffset, e.VerticalOffset, Math2D.D2R(rotateAngle));
            // Only the pivot computed next is kept for the drag.
            var start = thumb.TranslatePoint(new Point(d.X, d.Y), ParentEditViewControl);

            //回転対象の中心
            var itemCenterPoint = control.TranslatePoint(new Point(control.ActualWidth / 2, control.ActualHeight / 2),
                ParentEditViewControl);

            //--回転軸点（起点）
            _rotateCenter = itemCenterPoint;

            // Raised after the pivot is stored, so handlers see a complete rotate state.
            OnActionStarted(ActionEventArgs.ActionType.Rotate);
        }

        /// <summary>
        /// Computes the angle from the pivot to the handle after the drag change, rounds it to
        /// whole degrees and applies it.
        /// </summary>
        protected virtual void RotateThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            System.Windows.Controls.Primitives.Thumb thumb = sender as System.Windows.Controls.Primitives.Thumb;
            if (thumb == null) return;

            //回転対象のEditView要素を取得
            var element = CustomViewAdorner.GetAdornedElementFromTemplateChild(thumb) as FrameworkElement;
            if (element == null) return;

            // The drag change is reported in the thumb's own frame, so it is rotated by the
            // current angle before being added to the handle center.
            var rotateAngle = RotateAngle;
            GetRotateHandleAngle(ref rotateAngle);

            //回転ハンドルの中心
            var itemCenterPoint = thumb.TranslatePoint(
                new Point(thumb.ActualWidth / 2, thumb.ActualHeight / 2), ParentEditViewControl);

            //回転軸点（起点）
            var rotatePoint = _rotateCenter;

            //単位ベクトルを求める
            var d = Math2D.RotateVector2d(e.HorizontalChange, e.VerticalChange, Math2D.D2R(rotateAngle));
            // Handle center plus the rotated change gives the handle's new position in
            // ParentEditViewControl coordinates.
            var originX = itemCenterPoint.X + d.X;
            var originY = itemCenterPoint.Y + d.Y;
            // Atan2 measures the direction from the handle to the pivot, and adding 270 makes a
            // handle straight above the pivot 0: Atan2 gives 90, and 90 + 270 = 360 becomes 0. A
            // handle to the right gives 180 + 270 = 450, then 90.
            var currentPoint = new Point(originX, originY);

            //現在の角度を求める
            var newAngle = Math2D.R2D(System.Math.Atan2(rotatePoint.Y - currentPoint.Y, rotatePoint.X - currentPoint.X));

            //回転補正
            newAngle += 270;
            // Atan2 ranges over -180 to 180, so after adding 270 the remainder is never negative.
            newAngle %= 360;

            // Rounding keeps the angle at whole degrees.
            newAngle = Math.Round(newAngle);

            //size回転角を設定
            RotateAngle = newAngle;
            // Persisting is left to DragCompleted; during the drag only the visual changes.
            this.InvalidateVisual();

            e.Handled = true;
        }

        /// <summary>
        /// Saves the final angle once, when the drag ends, then raises ActionFinished.
        /// </summary>
        protected virtual void RotateThumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            //テンプートファイル更新
            UpdateTemplateDataAngle();

            // Paired with OnActionStarted from RotateThumb_DragStarted.
            OnActionFinished(ActionEventArgs.ActionType.Rotate);
        }

        /// <summary>
        /// Empty hooks below are extension points; the base class calls them at the end of each
        /// gesture and subclasses persist their state in them.
        /// </summary>
        protected virtual void GetRotateHandleAngle(ref double rotateAngle)
        {
        }
        /// <summary>
        /// Called after a move that actually changed position, from mouse-up, lost capture and
        /// SetPosition.
        /// </summary>
        protected virtual void UpdateTemplate()
        {
        }
        protected virtual void UpdateTemplateDataCenter()
        {
        }

        /// <summary>
        /// UpDown reevaluates both permissions from scratch; Up and Down make SetCanScale change
        /// only flags whose state no longer matches.
        /// </summary>
        protected enum ScaleCheckTypes
        {
            UpDown,
            Up,
            Down
        }
        /// <summary>
        /// Called after a resize with UpDown.
        /// </summary>
        protected virtual void UpdateTemplateDataScale(ScaleCheckTypes type)
        {
        }
        protected virtual void UpdateTemplateDataAngle()
        {
        }
        protected virtual void UpdateTemplateDataArc()
        {
        }
        protected virtual void UpdateArcText()
        {
        }
        /// <summary>
        /// The base always reports success without changing anything.
        /// </summary>
        protected virtual bool UpdateEditViewItemScale(System.Windows.Controls.Primitives.Thumb thumb, double horizontalChange, double verticalChange)
        {
            return true;
        }

        /// <summary>
        /// The base returns a new empty TemplateItemBase; subclasses return copies of their own
        /// data.
        /// </summary>
        public virtual TemplateItemBase GetCopyTemplateItem()
        {
            return new TemplateItemBase();
        }

        public virtual void SetVisualPropetryWithoutUndo(TemplateItemBase template)
        {
        }

        /// <summary>
        /// Called from OnZOrderIndexPropertyChanged before the z-order flags are recomputed.
        /// </summary>
        protected virtual void UpdateWorkTemplateZIndex()
        {
        }

        public virtual void MoveToLower()
        {
        }
        public virtual void MoveToUpper()
        {
        }

        /// <summary>
        /// Called for every RotateAngle change, including those from SetAngle and rotate drags.
        /// </summary>
        protected virtual void OnRotateAngleChanged()
        {
        }

        /// <summary>
        /// 外接四角形のサイズを返す
        /// </summary>
        /// <param name="ratio"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        protected Size GetOutsideFitSize(double ratio, double width, double height)
        {
            // Returns the smallest size of the given ratio (height / width) that contains the
            // requested box; only a request negative on both axes gives 0 x 0.
            if (width < 0 && height < 0) return new Size(0, 0);
            double outputWidth, outputHeight;

            // Example: ratio 0.5 and request 200 x 80: 200 * 0.5 = 100 >= 80, so the result is 200
            // x 100. With 200 x 150 instead, 100 < 150, so width becomes 300 and the result 300 x
            // 150.
            if (width * ratio >= height)
            {
                outputWidth = width;
                outputHeight = width * ratio;
            }
            else
            {
                // A ratio of zero would make this division produce infinity; callers pass the
                // element's height / width.
                outputWidth = height / ratio;
                outputHeight = height;
            }

            return new Size(outputWidth, outputHeight);
        }

        public virtual void ScaleDownEditViewItem()
        {
        }
        public virtual void ScaleUpEditViewItem()
        {
        }
        public virtual void AutoFit()
        {
        }

        /// <summary>
        /// Turns the current scale into CanScaleUp/CanScaleDown: down allowed above scaleMin, up
        /// allowed below scaleMax.
        /// </summary>
        protected virtual void SetCanScale(ScaleCheckTypes type, float scale, float scaleMin, float scaleMax)
        {
            // Rounding to 3 decimals stops values like 0.99999 from being treated as below a
            // minimum of 1.
            var round_scale = Math.Round(scale, 3); // そのままだとわずかな誤差で以下の条件に引っかかってしまうので丸めておく

            // Example with scaleMin 0.5 and scaleMax 2: a scale of 0.5 disables down and enables
            // up; 1.2 enables both.
            if (type == ScaleCheckTypes.UpDown)
            {
                if (round_scale <= scaleMin) CanScaleDown = false;
                else if (round_scale > scaleMin) CanScaleDown = true;
                if (round_scale >= scaleMax) CanScaleUp = false;
                else if (round_scale < scaleMax) CanScaleUp = true;
            }
            else
            {
                // For Up or Down only a flag whose state is wrong is flipped, so flags already
                // correct are not written again.
                if (CanScaleDown && round_scale <= scaleMin) CanScaleDown = false;
                else if (CanScaleDown == false && round_scale > scaleMin) CanScaleDown = true;
                if (CanScaleUp && round_scale >= scaleMax) CanScaleUp = false;
                else if (CanScaleUp == false && round_scale < scaleMax) CanScaleUp = true;
            }
        }
        /// <summary>
        /// Returns the next scale step below the current width, with steps as powers of 0.9 or 1.1
        /// applied to defaultWidth and bounded by ScaleMin and ScaleMax.
        /// </summary>
        protected virtual float GetDownScale(float defaultWidth)
        {
            // Stays 1 if no step qualifies.
            var scale = 1f;
            int i = 0;
            float width = (float)this.Width;

            // At or below the default width, search downward through 0.9^i; a 0.01 tolerance
            // treats nearly equal widths as equal.
            if (defaultWidth >= width || Math.Abs(defaultWidth - width) < 0.01)
            {
                while (true)
                {
                    // Example: default 100, width 100: i = 0 gives 100, not smaller; i = 1 gives
                    // 90, so 0.9 is returned unless ScaleMin is at least 0.9.
                    float tScale = (float)Math.Pow(0.9, i);
                    if (tScale <= ScaleMin)
                    {
                        scale = ScaleMin;
                        break;
                    }
                    else
                    {
                        float tWidth = (float)(defaultWidth * tScale);
                        if (tWidth < width && Math.Abs(tWidth - width) > 0.01)
                        {
                            scale = tScale;
                            break;
                        }
                        i++;
                    }
                }
            }
            else
            {
                // Wider than the default: search upward through 1.1^i for the largest step still
                // narrower than the current width.
                while (true)
                {
                    float tScale = (float)Math.Pow(1.1, i);
                    // Steps at or past ScaleMax stop the search, keeping the last accepted step.
                    if (tScale >= ScaleMax) break;

                    float tWidth = (float)(defaultWidth * tScale);
                    // Example: default 100, width 150: steps give 100, 110, 121, 133.1, 146.41,
                    // then 161.05 breaks, so 1.4641 is returned.
                    if (tWidth > width || Math.Abs(tWidth - width) < 0.01) break;

                    scale = tScale;
                    i++;
                }
            }

            return scale;
        }
        /// <summary>
        /// Mirror of GetDownScale: returns the next scale step above the current width.
        /// </summary>
        protected virtual float GetUpScale(float defaultWidth)
        {
            var scale = 1f;
            int i = 0;
            float width = (float)this.Width;

            // At or above the default width, search upward through 1.1^i; e.g. default 100 and
            // width 100 give 1.1 at i = 1, unless ScaleMax caps it.
            if (width >= defaultWidth || Math.Abs(defaultWidth - width) < 0.01)
            {
                while (true)
                {
                    float tScale = (float)Math.Pow(1.1, i);
                    if (tScale >= ScaleMax)
                    {
                        scale = ScaleMax;
                        break;
                    }
                    else
                    {
                        float tWidth = (float)(defaultWidth * tScale);
                        if (tWidth > width && Math.Abs(tWidth - width) > 0.01)
                        {
                            scale = tScale;
                            break;
                        }
                        i++;
                    }
                }
            }
            else
            {
                // Narrower than the default: search downward for the smallest 0.9^i step still at
                // least as wide; e.g. default 100 and width 50 give 0.531441 (53.14), since 0.9^7
                // gives 47.83.
                while (true)
                {
                    float tScale = (float)Math.Pow(0.9, i);
                    if (tScale <= ScaleMin) break;

                    float tWidth = (float)(defaultWidth * tScale);
                    if (tWidth < width || Math.Abs(tWidth - width) < 0.01) break;

                    scale = tScale;
                    i++;
                }
            }

            return scale;
        }
        /// <summary>
        /// Applies an angle directly, then persists it through UpdateTemplateDataAngle.
        /// </summary>
        public virtual void SetAngle(double angle)
        {
            // C# % keeps the sign, so 370 becomes 10 but -30 stays -30.
            RotateAngle = angle % 360;
            UpdateTemplateDataAngle();
        }
        /// <summary>
        /// Places the item at a left-top position, clamps its center, and persists only if the
        /// final position differs from the starting one.
        /// </summary>
        public virtual void SetPosition(double left, double top)
        {
            // Recorded before the move so a call that ends where the item started triggers no
            // template update.
            var itemLeftTopOld = GetTopLeftPoint();
            Canvas.SetLeft(this, left);
            Canvas.SetTop(this, top);
            this.InvalidateVisual();

            // May move the item again if its center fell outside the allowed area.
            UpdateEditViewItemCenter();

            Point itemLeftTop = GetTopLeftPoint();
            // Compares after clamping, so a request fully undone by the clamp counts as no change.
            if (itemLeftTopOld != itemLeftTop)
            {
                UpdateTemplate();
            }
        }
    }
}
