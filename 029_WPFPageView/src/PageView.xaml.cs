/*
 * Shows one page at a time from a list of IPageViewItem inside a panel three pages wide: the left
 * and right neighbours sit beside the centre page, and the panel is panned and zoomed through a
 * scale-then-translate TransformGroup. Page changes from the CurrentPage setter, the wheel,
 * PageUp/PageDown and swipe gestures go through RefreshLayoutLater. That call waits 50 ms, keeps
 * only the latest request and then runs RefreshLayout. RefreshLayout resets the geometry and calls
 * RenderPages, which renders the centre page first, then its neighbours, and clears every other
 * page. Pointer input on the centre image is scaled to bitmap pixels and passed to the page item,
 * as hover and clicks in normal mode or as a selection rectangle in edit mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WPF.PageView.Annotations;
using Point = System.Windows.Point;

namespace WPF.PageView
{
    public partial class PageView : INotifyPropertyChanged, IDisposable
    {
        #region Dependency Properties

        /// <summary>
        /// Changes go to OnAvailableItemsChanged, which casts the new value to
        /// List&lt;IPageViewItem&gt; and assigns the CLR Pages property, so a debounced layout
        /// refresh follows.
        /// </summary>
        public static readonly DependencyProperty PagesProperty =
            DependencyProperty.Register("Pages", typeof(List<IPageViewItem>), typeof(PageView),
                new FrameworkPropertyMetadata(OnAvailableItemsChanged));

        /// <summary>
        /// Forwards to the CLR setter, which works out the shift direction and schedules the
        /// refresh; that setter does not write back to this dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register("CurrentPage", typeof(int), typeof(PageView),
                new FrameworkPropertyMetadata((d, e) => ((PageView)d).CurrentPage = (int)e.NewValue));

        /// <summary>
        /// Edit mode turns pointer input into selection drawing instead of hover and click
        /// forwarding, and stops pan and pinch handling in the PagesPanel manipulation handlers.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool),
                typeof(PageView), new FrameworkPropertyMetadata((d, e) => ((PageView)d).IsInEditMode = (bool)e.NewValue));

        #endregion

        #region Constants

        /// <summary>
        /// Bounds used by AnimateZoom and Zoom for a single zoom step, e.g. 1.8 × 1.2 = 2.16 is
        /// clamped to 2.0. ArrangePagesTransform separately animates the scale back into the range
        /// 1 to 2 after gestures.
        /// </summary>
        private const double MaxScale = 2.0;
        private const double MinScale = 0.5;

        #endregion

        #region Fields

        /// <summary>
        /// Page that the latest RenderPages placed in the centre slot; it is compared by reference
        /// so that it is left out of the clearing pass.
        /// </summary>
        private IPageViewItem _centerPage;
        /// <summary>
        /// Window whose PreviewKeyDown is hooked in PageView_OnLoaded and unhooked in
        /// PageView_OnUnloaded.
        /// </summary>
        private Window _ownerWindow;
        /// <summary>
        /// Size of one page slot, taken from the last MainCanvas size change. It stays zero until
        /// the first SizeChanged, and RenderPages does nothing while _width * _height is zero.
        /// </summary>
        private double _width;
        private double _height;
        private IList<IPageViewItem> _pages;
        /// <summary>
        /// Source of the most recent RenderPages call; each new call cancels the previous one so
        /// its late results are not assigned to the image properties.
        /// </summary>
        private CancellationTokenSource _renderCancellationToken;
        /// <summary>
        /// Raised by every RefreshLayoutLater call; a timer tick runs RefreshLayout only if this
        /// still equals the value it captured.
        /// </summary>
        private long _pageChangeRequestCounter;

        /// <summary>
        /// Allows only one RenderPages body to run at a time, while _locker below does the same for
        /// RefreshLayout.
        /// </summary>
        readonly SemaphoreSlim _renderLocker = new SemaphoreSlim(1);
        readonly SemaphoreSlim _locker = new SemaphoreSlim(1);

        /// <summary>
        /// Drag start in PageCenterImg coordinates. default(Point), i.e. (0,0), means no drag is in
        /// progress, so a drag that starts exactly at the image origin is treated as none.
        /// </summary>
        private Point _selectionStartPoint;
        private Point _selectionEndPoint;
        /// <summary>
        /// Current selection in bitmap pixel coordinates; default(Rect) means nothing is selected,
        /// and OnMouseUp then clears instead of accepting.
        /// </summary>
        private Rect _selectionRectTranslated;

        /// <summary>
        /// Cursor position saved when the context menu opens, so RemoveNoteMenuItem_OnClick acts
        /// where the menu was opened rather than where the item was clicked.
        /// </summary>
        private Point _contextMenuPopupLastPosition;

        #endregion

        #region Bindable Properties

        /// <summary>
        /// Setting the list keeps the displayed centre image (ShiftDirection.None) until the
        /// debounced re-render replaces it.
        /// </summary>
        public IList<IPageViewItem> Pages
        {
            get => _pages;
            set
            {
                _pages = value;
                RefreshLayoutLater(ShiftDirection.None);
            }
        }

        private int _currentPage;

        /// <summary>
        /// No range check here: an index outside the list simply makes ElementAtOrDefault return
        /// null pages during rendering.
        /// </summary>
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                if (_currentPage != value)
                {
                    var sd = ShiftDirection.None;
                    // A step of exactly one page lets RefreshLayout reuse the neighbour image
                    // already rendered as the new centre, e.g. 3→4 gives Forward and ImgRight is
                    // shown at once; 3→5 gives None and the old centre stays until re-rendered.
                    if (Math.Abs(value - _currentPage) == 1)
                    {
                        sd = value > _currentPage ? ShiftDirection.Forward : ShiftDirection.Backward;
                    }

                    _currentPage = value;
                    RefreshLayoutLater(sd);
                }

                // Raised even when the value is unchanged.
                OnPropertyChanged();
            }
        }

        private ImageSource _imgCenter;

        public ImageSource ImgCenter
        {
            get { return _imgCenter; }
            set
            {
                _imgCenter = value;
                OnPropertyChanged();
            }
        }

        private ImageSource _imgLeft;

        public ImageSource ImgLeft
        {
            get { return _imgLeft; }
            set
            {
                _imgLeft = value;
                OnPropertyChanged();
            }
        }

        private ImageSource _imgRight;

        public ImageSource ImgRight
        {
            get { return _imgRight; }
            set
            {
                _imgRight = value;
                OnPropertyChanged();
            }
        }

        private bool _isInEditMode;

        public bool IsInEditMode
        {
            get { return _isInEditMode; }
            set
            {
                _isInEditMode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only the horizontal factor is reported; the scale code changes X and Y together, but
        /// they are animated separately.
        /// </summary>
        public double ScaleFactor => ScaleTransform.ScaleX;

        #endregion

        #region Public Methods

        /// <summary>
        /// Zoom in and out are not inverse: 1.0 × 1.2 × 0.8 = 0.96.
        /// </summary>
        public void ZoomIn()
        {
            AnimateZoom(1.2, 1.2);
        }

        public void ZoomOut()
        {
            AnimateZoom(0.8, 0.8);
        }

        /// <summary>
        /// Scales around the middle of PagesPanel (the middle of the centre slot, since the panel
        /// is three slots wide) over 200 ms per axis, clamped to [MinScale, MaxScale]. When both
        /// axes finish, the pan is rearranged and only the centre page is re-rendered at its new
        /// on-screen size.
        /// </summary>
        private void AnimateZoom(double dx, double dy)
        {
            var pagesWidth = PagesPanel.ActualWidth / 2;
            var pagesHeight = PagesPanel.ActualHeight / 2;
            ScaleTransform.CenterX = pagesWidth;
            ScaleTransform.CenterY = pagesHeight;

            var newScaleX = Math.Min(Math.Max(MinScale, ScaleTransform.ScaleX * dx), MaxScale);
            var newScaleY = Math.Min(Math.Max(MinScale, ScaleTransform.ScaleY * dy), MaxScale);

            // Lets the Y completion handler wait until the X animation has also ended before it
            // rearranges and renders.
            var allFinished = new TaskCompletionSource<bool>();

            {
                var animX = GetAnimation(ScaleTransform.ScaleX, newScaleX);
                animX.Completed += (o, args) =>
                {
                    // Copying the animated value into the local value before removing the
                    // animation keeps the end value; otherwise the property would fall back to its
                    // value from before the animation and could not be set freely later.
                    ScaleTransform.ScaleX = ScaleTransform.ScaleX;
                    ScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                    allFinished.TrySetResult(true);
                };
                ScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animX);
            }

            {
                var animY = GetAnimation(ScaleTransform.ScaleY, newScaleY);
                animY.Completed += async (o, args) =>
                {
                    ScaleTransform.ScaleY = ScaleTransform.ScaleY;
                    ScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                    await allFinished.Task;

                    // May itself animate the scale back to at least 1, e.g. ZoomOut from 1.0 goes
                    // to 0.8 and is then brought back to 1.
                    ArrangePagesTransform(false);

                    var gt = GroupTransform;
                    // The corners of the centre slot, (_width, 0) and (2·_width, _height), are
                    // mapped through the transforms; their difference is the slot's on-screen
                    // size, and the translation cancels out. With _width 400, _height 300 and
                    // scale 2 about (600,150): x goes from 200 to 1000 and y from -150 to 450, so
                    // the page is rendered at 800×600.
                    var t1 = gt.Transform(new Point(_width, 0));
                    var t2 = PagesPanel.RenderTransform.Transform(new Point(_width * 2, _height));
                    await RenderPages((int)(t2.X - t1.X), (int)(t2.Y - t1.Y), true);
                };
                ScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animY);
            }
        }

        /// <summary>
        /// Converts device-independent units to device pixels so pages are rendered sharp at the
        /// monitor's DPI, e.g. 400×300 at 150% becomes 600×450. If the control is not yet in a
        /// presentation source, the size is returned unchanged.
        /// </summary>
        private Size GetCanvasPixelSize(double width, double height)
        {
            var canvasSize = new Size(width, height);
            var source = PresentationSource.FromVisual(this);
            if (source == null)
            {
                return canvasSize;
            }

            var pixelSize = source.CompositionTarget.TransformToDevice.Transform((Vector)canvasSize);
            return (Size)pixelSize;
        }

        #endregion

        #region Constructor

        public PageView()
        {
            InitializeComponent();

            // The control is its own binding source; ImgLeft, ImgCenter, ImgRight and IsInEditMode
            // raise PropertyChanged for that reason.
            DataContext = this;

            MouseTouchDevice.RegisterEvents(PagesPanel);


            // The preview mouse and touch events, and below them the manipulation events, all feed
            // OnMouseDown, OnMouseMove and OnMouseUp. Clicks go only through the bubbling
            // MouseDown and TouchDown handlers.
            PageCenterImg.PreviewMouseMove += PageCenterImgOnPreviewMouseMove;

            PageCenterImg.PreviewMouseDown += PageCenterImgOnPreviewMouseDown;
            PageCenterImg.PreviewMouseUp += PageCenterImgOnPreviewMouseUp;
            PageCenterImg.PreviewTouchDown += PageCenterImgOnPreviewTouchDown;
            PageCenterImg.PreviewTouchMove += PageCenterImgOnPreviewTouchMove;
            PageCenterImg.PreviewTouchUp += PageCenterImgOnPreviewTouchUp;

            PageCenterImg.MouseDown += PageCenterImgOnMouseDown;

            PageCenterImg.TouchDown += PageCenterImgOnTouchDown;

            PageCenterImg.ManipulationStarting += PageCenterImgOnManipulationStarting;
            PageCenterImg.ManipulationStarted += PageCenterImgOnManipulationStarted;
            PageCenterImg.ManipulationDelta += PageCenterImgOnManipulationDelta;
            PageCenterImg.ManipulationCompleted += PageCenterImgOnManipulationCompleted;
        }

        private void PageCenterImgOnManipulationStarting(object sender, ManipulationStartingEventArgs manipulationStartingEventArgs)
        {
            if (IsInEditMode)
            {
                manipulationStartingEventArgs.Handled = true;
            }
        }

        /// <summary>
        /// The manipulation handlers use the position of the first manipulator only; with no
        /// manipulator they do nothing.
        /// </summary>
        private void PageCenterImgOnManipulationCompleted(object sender, ManipulationCompletedEventArgs manipulationCompletedEventArgs)
        {
            var manipulator = manipulationCompletedEventArgs.Manipulators.FirstOrDefault();
            if (manipulator != null)
            {
                OnMouseUp(manipulator.GetPosition(PageCenterImg));
            }
        }

        private void PageCenterImgOnManipulationDelta(object sender, ManipulationDeltaEventArgs manipulationDeltaEventArgs)
        {
            var d = manipulationDeltaEventArgs.Manipulators.FirstOrDefault();
            if (d != null)
            {
                OnMouseMove(d.GetPosition(PageCenterImg));
            }
        }

        private void PageCenterImgOnManipulationStarted(object sender, ManipulationStartedEventArgs manipulationStartedEventArgs)
        {
            var d = manipulationStartedEventArgs.Manipulators.FirstOrDefault();
            if (d != null)
            {
                OnMouseDown(d.GetPosition(PageCenterImg));
            }
        }

        /// <summary>
        /// Detaches the preview mouse and touch handlers and the TouchDown handler added in the
        /// constructor.
        /// </summary>
        public void Dispose()
        {
            PageCenterImg.PreviewMouseMove -= PageCenterImgOnPreviewMouseMove;
            PageCenterImg.PreviewMouseDown -= PageCenterImgOnPreviewMouseDown;
            PageCenterImg.PreviewMouseUp -= PageCenterImgOnPreviewMouseUp;
            PageCenterImg.TouchDown -= PageCenterImgOnTouchDown;
            PageCenterImg.PreviewTouchDown -= PageCenterImgOnPreviewTouchDown;
            PageCenterImg.PreviewTouchMove -= PageCenterImgOnPreviewTouchMove;
            PageCenterImg.PreviewTouchUp -= PageCenterImgOnPreviewTouchUp;
        }

        private void PageCenterImgOnPreviewTouchUp(object sender, TouchEventArgs touchEventArgs)
        {
            OnMouseUp(touchEventArgs.GetTouchPoint(PageCenterImg).Position);
        }

        private void PageCenterImgOnPreviewTouchMove(object sender, TouchEventArgs touchEventArgs)
        {
            OnMouseMove(touchEventArgs.GetTouchPoint(PageCenterImg).Position);
        }

        private void PageCenterImgOnPreviewTouchDown(object sender, TouchEventArgs touchEventArgs)
        {
            OnMouseDown(touchEventArgs.GetTouchPoint(PageCenterImg).Position);
        }

        private void PageCenterImgOnPreviewMouseUp(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            OnMouseUp(mouseButtonEventArgs.GetPosition(PageCenterImg));
        }

        private void PageCenterImgOnPreviewMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            OnMouseDown(mouseButtonEventArgs.GetPosition(PageCenterImg));
        }

        /// <summary>
        /// In edit mode, a press starts a new selection: the page's old selection is cleared, the
        /// stored rectangle is reset and the press point becomes the anchor. Outside edit mode
        /// nothing happens.
        /// </summary>
        private void OnMouseDown(Point point)
        {
            if (IsInEditMode)
            {
                var centerPage = Pages.ElementAtOrDefault(_currentPage);
                centerPage?.ClearSelection();
                _selectionRectTranslated = default(Rect);
                _selectionStartPoint = point;
            }
        }

        /// <summary>
        /// The hover is passed on first (MouseEvent does nothing in edit mode). Then, while a drag
        /// is active, both ends are scaled from image units to bitmap pixels and normalised into a
        /// rectangle.
        /// </summary>
        private async void OnMouseMove(Point point)
        {
            var centerPage = Pages.ElementAtOrDefault(_currentPage);
            var bmp = ImgCenter as System.Windows.Media.Imaging.BitmapSource;

            if (centerPage != null && bmp != null)
            {
                var pointClicked = point;

                await MouseEvent(pointClicked, true, null);
            }

            if (IsInEditMode)
            {
                if (_selectionStartPoint != default(Point) && centerPage != null && bmp != null)
                {
                    _selectionEndPoint = point;

                    var pointStart = _selectionStartPoint;
                    // Example: the image is displayed at 500 units wide for a 1000 px bitmap, so
                    // the factor is 2. A start of (10,20) and an end of (60,5) give pixels (20,40)
                    // and (120,10), so Rect(20,10,100,30).
                    var startX = pointStart.X * bmp.PixelWidth / PageCenterImg.ActualWidth;
                    var startY = pointStart.Y * bmp.PixelHeight / PageCenterImg.ActualHeight;

                    var pointEnd = _selectionEndPoint;
                    var endX = pointEnd.X * bmp.PixelWidth / PageCenterImg.ActualWidth;
                    var endY = pointEnd.Y * bmp.PixelHeight / PageCenterImg.ActualHeight;

                    var rectTranslated =
                        new Rect(Math.Min(startX, endX), Math.Min(startY, endY), Math.Abs(startX - endX),
                            Math.Abs(startY - endY));
                    // The page is told only when the rectangle actually changes, so sub-pixel
                    // moves that give the same rectangle cause no repeated SetSelection calls.
                    if (!rectTranslated.Equals(_selectionRectTranslated))
                    {
                        _selectionRectTranslated = rectTranslated;
                        centerPage.SetSelection(_selectionRectTranslated);
                    }
                }
            }
        }

        /// <summary>
        /// Commits the dragged rectangle if one exists and the centre image is a bitmap; otherwise
        /// it clears the page's selection. The drag anchor is reset in either case.
        /// </summary>
        private void OnMouseUp(Point point)
        {
            if (IsInEditMode)
            {
                var centerPage = Pages.ElementAtOrDefault(_currentPage);
                var bmp = ImgCenter as System.Windows.Media.Imaging.BitmapSource;

                if (centerPage != null)
                {
                    if (bmp != null && _selectionRectTranslated != default(Rect))
                    {
                        centerPage.AcceptSelection(_selectionRectTranslated);
                    }
                    else
                    {
                        centerPage.ClearSelection();
                    }
                }

                _selectionStartPoint = default(Point);
            }
        }

        /// <summary>
        /// Touches from a MouseTouchDevice are ignored here; the event is marked handled only when
        /// the page reports that it handled the click.
        /// </summary>
        private async void PageCenterImgOnTouchDown(object sender, TouchEventArgs args)
        {
            if (args.TouchDevice is MouseTouchDevice)
            {
                return;
            }

            var pointClicked = args.GetTouchPoint(PageCenterImg).Position;
            args.Handled = await MouseEvent(pointClicked, false, new TouchClickSource());
        }

        /// <summary>
        /// Only input from a real MouseDevice is forwarded, together with the button that changed.
        /// </summary>
        private async void PageCenterImgOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!(e.Device is MouseDevice))
            {
                return;
            }

            var pointClicked = e.GetPosition(PageCenterImg);
            e.Handled = await MouseEvent(pointClicked, false, new MouseClickSource(e.ChangedButton));
        }

        private async void PageCenterImgOnPreviewMouseMove(object sender, MouseEventArgs args)
        {
            OnMouseMove(args.GetPosition(PageCenterImg));
        }

        /// <summary>
        /// Outside edit mode, maps the point to bitmap pixels (truncated to int) using the ratio of
        /// bitmap size to displayed size. Returns the page's click result, or false when nothing
        /// was clicked, in edit mode, or when the centre has no bitmap.
        /// </summary>
        private async Task<bool> MouseEvent(Point point, bool move, IClickSource clickSource)
        {
            var centerPage = Pages.ElementAtOrDefault(_currentPage);
            var bmp = (ImgCenter as System.Windows.Media.Imaging.BitmapSource);

            if (!IsInEditMode && centerPage != null && bmp != null)
            {
                var pointClicked = point;
                var tx = pointClicked.X * bmp.PixelWidth / PageCenterImg.ActualWidth;
                var ty = pointClicked.Y * bmp.PixelHeight / PageCenterImg.ActualHeight;

                if (move)
                {
                    // Over a clickable area only the hand cursor is set and MouseMoveAsync is not
                    // called; elsewhere the cursor override is cleared and the move is passed to
                    // the page.
                    if (centerPage.IsInClickableArea((int)tx, (int)ty))
                    {
                        Mouse.OverrideCursor = Cursors.Hand;
                    }
                    else
                    {
                        Mouse.OverrideCursor = null;
                        await centerPage.MouseMoveAsync((int)tx, (int)ty);
                    }
                }
                else
                {
                    return await centerPage.MouseClickAsync((int)tx, (int)ty, clickSource);
                }
            }

            return false;
        }

        public static void OnAvailableItemsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var lv = (PageView)sender;
            lv.Pages = (List<IPageViewItem>)e.NewValue;
        }
        #endregion

        /// <summary>
        /// Relies on PagesPanel.RenderTransform being a TransformGroup with the ScaleTransform at
        /// index 0 and the TranslateTransform at index 1. Because the translation is applied after
        /// the scale, pan offsets are in canvas units whatever the zoom.
        /// </summary>
        protected TransformGroup GroupTransform
        {
            get => (TransformGroup)PagesPanel.RenderTransform;
        }

        protected ScaleTransform ScaleTransform
        {
            get => (ScaleTransform)GroupTransform.Children[0];
        }

        protected TranslateTransform TranslateTransform
        {
            get => (TranslateTransform)GroupTransform.Children[1];
        }

        #region CanvasEvents

        /// <summary>
        /// A resize throws away zoom and pan and schedules a full re-render at the new slot size.
        /// </summary>
        private void MainCanvas_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            _width = e.NewSize.Width;
            _height = e.NewSize.Height;

            ScaleTransform.ScaleX = 1;
            ScaleTransform.ScaleY = 1;

            TranslateTransform.X = 0;
            TranslateTransform.Y = 0;

            RefreshLayoutLater(ShiftDirection.None);
            ArrangePagesTransform(false);
        }

        #endregion


        #region Layout

        /// <summary>
        /// Runs under _locker so layouts do not interleave. It first shows the neighbour bitmap
        /// that matches the shift, then lays out three slots of one canvas size each. The panel is
        /// placed at -_width so the centre slot exactly covers the canvas, the transforms are
        /// reset, and all three pages are rendered at full size.
        /// </summary>
        private async void RefreshLayout(ShiftDirection shiftDirection)
        {
            await _locker.WaitAsync();
            try
            {
                var c = ImgCenter;

                if (shiftDirection == ShiftDirection.Forward)
                {
                    c = ImgRight;
                }

                if (shiftDirection == ShiftDirection.Backward)
                {
                    c = ImgLeft;
                }

                // The side images are cleared because they belong to the old neighbours;
                // RenderPages fills them for the new ones.
                ImgLeft = null;
                ImgRight = null;
                ImgCenter = c;

                PagesPanel.Width = _width * 3;
                PagesPanel.Height = _height;

                PageLeft.Width = PageCenter.Width = PageRight.Width = _width;
                PageLeft.Height = PageCenter.Height = PageRight.Height = _height;

                Canvas.SetLeft(PagesPanel, -_width);
                Canvas.SetTop(PagesPanel, 0);

                TranslateTransform.X = 0;
                TranslateTransform.Y = 0;
                ScaleTransform.ScaleX = 1;
                ScaleTransform.ScaleY = 1;

                await RenderPages((int)_width, (int)_height);
            }
            finally
            {
                _locker.Release();
            }
        }

        /// <summary>
        /// w and h are in device-independent units and are converted to pixels. The previous render
        /// is cancelled before this one waits for the lock, so a call that was overtaken while
        /// waiting returns at once. The centre page is awaited before the neighbours so the visible
        /// page appears first.
        /// </summary>
        private async Task RenderPages(int w, int h, bool onlyCenter = false)
        {
            var size = GetCanvasPixelSize(w, h);
            var width = (int)size.Width;
            var height = (int)size.Height;

            if (_renderCancellationToken != null)
            {
                _renderCancellationToken.Cancel();
            }

            var cancellation = new CancellationTokenSource();
            _renderCancellationToken = cancellation;

            await _renderLocker.WaitAsync();

            try
            {
                if (cancellation.IsCancellationRequested)
                {
                    return;
                }

                // The zero-size check uses the canvas size, not w and h.
                if (Pages != null && _width * _height > 0)
                {
                    _centerPage = Pages.ElementAtOrDefault(_currentPage);
                    var leftPage = Pages.ElementAtOrDefault(_currentPage - 1);
                    var rightPage = Pages.ElementAtOrDefault(_currentPage + 1);

                    var tasks = new List<Task>();

                    ImageSource imgLeft = null;
                    ImageSource imgRight = null;
                    ImageSource imgCenter = null;

                    if (_centerPage != null)
                    {
                        var task = _centerPage.RenderAsync(width, height, _renderCancellationToken.Token);
                        tasks.Add(task.ContinueWith(r =>
                        {
                            if (!cancellation.IsCancellationRequested)
                            {
                                imgCenter = r.Result;
                            }
                        }));
                    }

                    await Task.WhenAll(tasks);

                    // A null result (cancelled or nothing to render) keeps the existing centre
                    // image instead of blanking it.
                    if (imgCenter != null)
                    {
                        ImgCenter = imgCenter;
                    }

                    if (!cancellation.IsCancellationRequested)
                    {

                        var tasks2 = new List<Task>();
                        // With onlyCenter (the zoom paths) the neighbours keep their previous
                        // images and are not re-rendered.
                        if (!onlyCenter)
                        {
                            if (leftPage != null)
                            {
                                var task2 = leftPage.RenderAsync(width, height, _renderCancellationToken.Token);
                                tasks2.Add(task2.ContinueWith(r =>
                                {
                                    if (!cancellation.IsCancellationRequested)
                                    {
                                        imgLeft = r.Result;
                                    }
                                }));
                            }

                            if (rightPage != null)
                            {
                                var task3 = rightPage.RenderAsync(width, height, _renderCancellationToken.Token);
                                tasks2.Add(task3.ContinueWith(r =>
                                {
                                    if (!cancellation.IsCancellationRequested)
                                    {
                                        imgRight = r.Result;
                                    }
                                }));
                            }

                            await Task.WhenAll(tasks2);

                            // Assigned even when null, so a missing neighbour (first or last page)
                            // shows no stale image.
                            ImgLeft = imgLeft;
                            ImgRight = imgRight;
                        }
                    }


                    // Every page other than the three current slots, compared by reference, gets
                    // ClearAsync; this runs even when this render was cancelled.
                    var tasks3 = new List<Task>();
                    foreach (var page in Pages)
                    {
                        if (page != leftPage && page != _centerPage && page != rightPage)
                        {
                            tasks3.Add(page.ClearAsync());
                        }
                    }

                    await Task.WhenAll(tasks3);
                }
            }
            finally
            {
                _renderLocker.Release();
            }
        }

        #endregion

        #region PageViewEvents

        private void PagesPanel_OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Outside edit mode, one-finger or mouse drags pan by the delta. With exactly two
        /// manipulators the pinch scale is also applied at once, clamped to [0.5, 2].
        /// </summary>
        private void PagesPanel_OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            var manipulators = e.Manipulators.ToList();
            if (!IsInEditMode)
            {
                TranslateTransform.X += e.DeltaManipulation.Translation.X;
                TranslateTransform.Y += e.DeltaManipulation.Translation.Y;

                if (manipulators.Count == 2)
                {
                    Zoom(e.DeltaManipulation.Scale.X, e.DeltaManipulation.Scale.Y);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// The immediate counterpart of AnimateZoom, with the same centre point and clamp; nothing
        /// is re-rendered here.
        /// </summary>
        private void Zoom(double deltaX, double deltaY)
        {
            var pagesWidth = PagesPanel.ActualWidth / 2;
            var pagesHeight = PagesPanel.ActualHeight / 2;
            ScaleTransform.CenterX = pagesWidth;
            ScaleTransform.CenterY = pagesHeight;

            var newScaleX = Math.Min(Math.Max(MinScale, ScaleTransform.ScaleX * deltaX), MaxScale);
            var newScaleY = Math.Min(Math.Max(MinScale, ScaleTransform.ScaleY * deltaY), MaxScale);

            ScaleTransform.ScaleX = newScaleX;
            ScaleTransform.ScaleY = newScaleY;
        }


        private void PagesPanel_OnManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (!IsInEditMode)
            {
                // Pages are re-rendered only if the gesture changed the scale by more than 1%,
                // e.g. a total of 1.005 is treated as a pure pan and keeps the current bitmaps.
                ArrangePagesTransform(Math.Abs(e.TotalManipulation.Scale.X - 1) > 0.01);
            }

            e.Handled = true;
        }


        private void PagesPanel_OnManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            if (!IsInEditMode)
            {
                // Using MainCanvas as the container keeps deltas in fixed canvas coordinates even
                // though PagesPanel moves under the finger.
                e.ManipulationContainer = MainCanvas;
            }
        }

        /// <summary>
        /// Works in two phases. If the scale is outside 1 to 2, it is animated back into range, and
        /// only the ScaleX completion handlers call this method again with checkScale false.
        /// Otherwise the centre slot's edges are checked against the canvas: gaps of more than 50
        /// units at either side turn the page, smaller gaps are animated shut.
        /// </summary>
        private async void ArrangePagesTransform(bool repaint, bool checkScale = true)
        {
            if (checkScale && (ScaleTransform.ScaleX < 1 || ScaleTransform.ScaleX < 1 || ScaleTransform.ScaleX > 2 ||
                        ScaleTransform.ScaleY > 2))
            {
                if (ScaleTransform.ScaleX < 1)
                {
                    var animX = GetAnimation(ScaleTransform.ScaleX, 1);
                    animX.Completed += (o, args) =>
                    {
                        ScaleTransform.ScaleX = ScaleTransform.ScaleX;
                        ScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                        ArrangePagesTransform(repaint, false);
                    };
                    ScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animX);
                }
                else if (ScaleTransform.ScaleX > 2)
                {
                    var animX = GetAnimation(ScaleTransform.ScaleX, 2.0);
                    animX.Completed += (o, args) =>
                    {
                        ScaleTransform.ScaleX = ScaleTransform.ScaleX;
                        ScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                        ArrangePagesTransform(repaint, false);
                    };
                    ScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animX);
                }

                if (ScaleTransform.ScaleY < 1)
                {
                    var animY = GetAnimation(ScaleTransform.ScaleY, 1);
                    animY.Completed += (o, args) =>
                    {
                        ScaleTransform.ScaleY = ScaleTransform.ScaleY;
                        ScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                    };
                    ScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animY);
                }
                else if (ScaleTransform.ScaleY > 2)
                {
                    var animY = GetAnimation(ScaleTransform.ScaleY, 2.0);
                    animY.Completed += (o, args) =>
                    {
                        ScaleTransform.ScaleY = ScaleTransform.ScaleY;
                        ScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                    };
                    ScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animY);
                }
            }
            else
            {
                GroupTransform.Transform(new Point(0, 0));
                // tt1 and tt2 are the centre slot's top-left and bottom-right in canvas
                // coordinates; _width is subtracted because the panel sits at -_width.
                var t1 = GroupTransform.Transform(new Point(_width, 0));
                var tt1 = new Point(t1.X - _width, t1.Y);

                var t2 = PagesPanel.RenderTransform.Transform(new Point(_width * 2, _height));
                var tt2 = new Point(t2.X - _width, t2.Y);

                // Example with _width 400 at scale 1: a pan of X = 80 gives tt1.X = 80 > 50, so
                // the previous page slides in. A pan of 30 instead animates the translation from
                // 30 back to 0.
                if (tt1.X > 0)
                {
                    if ((tt1.X > 50) && (_currentPage > 0))
                    {
                        SlidePage(_currentPage - 1);
                    }
                    else
                    {
                        var animX = GetAnimation(TranslateTransform.X, TranslateTransform.X - tt1.X);
                        animX.Completed += (o, args) =>
                        {
                            TranslateTransform.X = TranslateTransform.X;
                            TranslateTransform.BeginAnimation(TranslateTransform.XProperty, null);
                        };
                        TranslateTransform.BeginAnimation(TranslateTransform.XProperty, animX);
                    }
                }

                if (tt1.Y > 0)
                {
                    var animY = GetAnimation(TranslateTransform.Y, TranslateTransform.Y - tt1.Y);
                    animY.Completed += (o, args) =>
                    {
                        TranslateTransform.Y = TranslateTransform.Y;
                        TranslateTransform.BeginAnimation(TranslateTransform.YProperty, null);
                    };
                    TranslateTransform.BeginAnimation(TranslateTransform.YProperty, animY);
                }

                // The mirror case for the right edge: the page's right edge has moved more than 50
                // units inside the canvas and a next page exists.
                if (tt2.X < _width)
                {
                    if ((tt2.X < _width - 50) && _pages != null && (_currentPage < _pages.Count - 1))
                    {
                        SlidePage(_currentPage + 1);
                    }
                    else
                    {
                        var animX = GetAnimation(TranslateTransform.X, TranslateTransform.X + _width - tt2.X);
                        animX.Completed += (o, args) =>
                        {
                            TranslateTransform.X = TranslateTransform.X;
                            TranslateTransform.BeginAnimation(TranslateTransform.XProperty, null);
                        };
                        TranslateTransform.BeginAnimation(TranslateTransform.XProperty, animX);
                    }
                }

                if (tt2.Y < _height)
                {
                    var animY = GetAnimation(TranslateTransform.Y, TranslateTransform.Y + _height - tt2.Y);
                    animY.Completed += (o, args) =>
                    {
                        TranslateTransform.Y = TranslateTransform.Y;
                        TranslateTransform.BeginAnimation(TranslateTransform.YProperty, null);
                    };
                    TranslateTransform.BeginAnimation(TranslateTransform.YProperty, animY);
                }

                if (repaint)
                {
                    // The render size is the centre slot's on-screen size, worked out as in
                    // AnimateZoom.
                    await RenderPages((int)(t2.X - t1.X), (int)(t2.Y - t1.Y), true);
                }
            }
        }

        /// <summary>
        /// Animates the pan so the neighbour's slot fills the canvas (X goes to -_width for
        /// forward, +_width for backward), with Y going to 0 and the scale to 1. When X finishes,
        /// the neighbour image becomes the centre and CurrentPage is set, which leads to a
        /// RefreshLayout that resets the pan.
        /// </summary>
        private void SlidePage(int newPage)
        {
            var slideForward = newPage > _currentPage;

            var changePageAnimX = GetAnimation(TranslateTransform.X, slideForward ? -_width : _width);
            changePageAnimX.Completed += (o, args) =>
            {
                TranslateTransform.X = TranslateTransform.X;
                TranslateTransform.BeginAnimation(TranslateTransform.XProperty, null);

                ImgCenter = slideForward ? ImgRight : ImgLeft;
                CurrentPage = newPage;
            };

            var changePageAnimY = GetAnimation(TranslateTransform.Y, 0);
            changePageAnimY.Completed += (o, args) =>
            {
                TranslateTransform.Y = TranslateTransform.Y;
                TranslateTransform.BeginAnimation(TranslateTransform.YProperty, null);
            };

            TranslateTransform.BeginAnimation(TranslateTransform.XProperty, changePageAnimX);
            TranslateTransform.BeginAnimation(TranslateTransform.YProperty, changePageAnimY);

            var changeScaleAnimX = GetAnimation(ScaleTransform.ScaleX, 1);
            changeScaleAnimX.Completed += (o, args) =>
            {
                ScaleTransform.ScaleX = ScaleTransform.ScaleX;
                ScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            };


            var changeScaleAnimY = GetAnimation(ScaleTransform.ScaleY, 1);
            changeScaleAnimY.Completed += (o, args) =>
            {
                ScaleTransform.ScaleY = ScaleTransform.ScaleY;
                ScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            };

            ScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, changeScaleAnimX);
            ScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, changeScaleAnimY);
        }

        /// <summary>
        /// Every animation in this control is built here: a 200 ms exponential ease-out from the
        /// from value to the to value, starting with a keyframe at from.
        /// </summary>
        public DoubleAnimationUsingKeyFrames GetAnimation(double from, double to)
        {
            var t = new DoubleAnimationUsingKeyFrames();
            var k = new EasingDoubleKeyFrame(from)
            {
                EasingFunction = new ExponentialEase() { EasingMode = EasingMode.EaseOut },
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0))
            };

            var k2 = new EasingDoubleKeyFrame(to)
            {
                EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseOut },
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(200))
            };

            t.KeyFrames.Add(k);
            t.KeyFrames.Add(k2);

            return t;
        }

        #endregion

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Events

        /// <summary>
        /// Ctrl plus the wheel (other modifiers may also be held) zooms at once by 1.2 or 0.8 and
        /// re-renders the centre. There is no ArrangePagesTransform call, so a scale between 0.5
        /// and 1 stays. With no modifiers the wheel turns pages within bounds; any other modifier
        /// combination is ignored.
        /// </summary>
        private async void PageView_OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) > 0)
            {
                if (e.Delta > 0)
                {
                    Zoom(1.2, 1.2);
                }
                else
                {
                    Zoom(0.8, 0.8);
                }
                var gt = GroupTransform;
                var tt1 = gt.Transform(new Point(_width, 0));
                var tt2 = PagesPanel.RenderTransform.Transform(new Point(_width * 2, _height));
                await RenderPages((int)(tt2.X - tt1.X), (int)(tt2.Y - tt1.Y), true);
            }
            else if (Keyboard.Modifiers == ModifierKeys.None)
            {
                // A negative delta (wheel moved toward the user) goes forward one page.
                if (e.Delta < 0)
                {
                    if ((_pages != null) && (_currentPage < _pages.Count - 1))
                    {
                        CurrentPage = CurrentPage + 1;
                    }
                }
                else
                {
                    if ((_pages != null) && (_currentPage > 0))
                    {
                        CurrentPage = CurrentPage - 1;
                    }
                }

                // The scale is reset at once, even at the first or last page where the page does
                // not change; the pan is reset by the RefreshLayout that a page change schedules.
                ScaleTransform.ScaleX = 1;
                ScaleTransform.ScaleY = 1;
            }
        }

        private void PageView_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Clears the hand cursor that MouseEvent may have set, because the cursor override
            // applies everywhere.
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// The keys are watched on the owner window so PageUp/PageDown work wherever focus is
        /// inside that window.
        /// </summary>
        private void PageView_OnLoaded(object sender, RoutedEventArgs e)
        {
            _ownerWindow = Window.GetWindow(this);
            if (_ownerWindow != null)
            {
                _ownerWindow.PreviewKeyDown += WindowOnKeyDown;
            }
        }

        private void WindowOnKeyDown(object sender, KeyEventArgs e)
        {
            // Key.Next and Key.Prior are the PageDown and PageUp keys.
            if (e.Key == Key.Next || e.Key == Key.Prior)
            {
                if (e.Key == Key.Next)
                {
                    if ((_pages != null) && (_currentPage < _pages.Count - 1))
                    {
                        CurrentPage += 1;
                    }
                }
                else
                {
                    if ((_pages != null) && (_currentPage > 0))
                    {
                        CurrentPage -= 1;
                    }
                }

                ScaleTransform.ScaleX = 1;
                ScaleTransform.ScaleY = 1;
            }
        }

        private void PageView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_ownerWindow != null)
            {
                _ownerWindow.PreviewKeyDown -= WindowOnKeyDown;
            }

            _ownerWindow = null;
        }

        #endregion

        /// <summary>
        /// Debounces layout changes: each call starts its own 50 ms DispatcherTimer, and only the
        /// tick whose captured counter is still the latest runs RefreshLayout. For calls numbered
        /// 5, 6 and 7 in quick succession, the ticks for 5 and 6 see 7 and do nothing; only the
        /// direction of the last call is used.
        /// </summary>
        private void RefreshLayoutLater(ShiftDirection d)
        {
            _pageChangeRequestCounter++;
            var lv = _pageChangeRequestCounter;
            var t = new DispatcherTimer();
            t.Tick += (sender, args) =>
            {
                ((DispatcherTimer)sender).Stop();
                if (_pageChangeRequestCounter == lv)
                {
                    RefreshLayout(d);
                }
            };
            t.Interval = TimeSpan.FromMilliseconds(50);
            t.Start();
        }

        /// <summary>
        /// Saves the cursor position for the Remove Note item and suppresses the menu when there is
        /// no current page. The page sets whether removing a note is allowed at that point, and the
        /// menu opens only if at least one of its items ends up visible.
        /// </summary>
        private void FrameworkElement_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            _contextMenuPopupLastPosition = new Point(e.CursorLeft, e.CursorTop);
            var selectedPage = _pages?.ElementAtOrDefault(_currentPage);
            if (selectedPage == null)
            {
                e.Handled = true;
                return;
            }
            var pageViewItemContextMenuOpenSettings = new PageViewItemContextMenuOpenSettings(false);
            selectedPage.ContextMenuOpening(e.CursorLeft, e.CursorTop, pageViewItemContextMenuOpenSettings);
            RemoveNoteMenuItem.Visibility = pageViewItemContextMenuOpenSettings.RemoveNoteEnabled ? Visibility.Visible : Visibility.Collapsed;


            var anyVisible = ContextMenu.Items.Cast<MenuItem>().Any(i => i.Visibility == Visibility.Visible);
            e.Handled = !anyVisible;
        }

        private void RemoveNoteMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            // Acts on the page at _currentPage at the moment of the click, with the position saved
            // when the menu opened.
            _pages[_currentPage].RemoveNote(_contextMenuPopupLastPosition.X, _contextMenuPopupLastPosition.Y);
        }
    }
}
