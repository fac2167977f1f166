/*
 * Code-behind for an e-book page view that turns fast stylus swipes into page changes and the
 * Return key in its search box into a search. A stylus down records the start point and time, a
 * stylus up measures the swipe speed, and a fast enough swipe runs the next- or previous-page
 * command found by name on the data context. It also exposes a fixed list of bookmark
 * descriptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Client.Wpf.ViewModel;
using MahApps.Metro.Controls;
using System.Reflection;

namespace Client.Wpf.View
{
    public partial class EpubPageView : UserControl
    {
        /// <summary>
        /// Holds one fixed entry whose date is taken when the view instance is created.
        /// </summary>
        public BookmarkDescription[] BookmarksList { get; } = {
            new BookmarkDescription("asdasdasd", 1, DateTime.Now)
        };

        private int _startPointTimestamp;
        /// <summary>
        /// Start of the current single-tap stylus press; null after a press that was not a single
        /// tap.
        /// </summary>
        private Point? _startPoint;

        /// <summary>
        /// Initializes a new instance of the EpubPageView class.
        /// </summary>
        public EpubPageView()
            : base()
        {
            InitializeComponent();
        }

        private void GridControl_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            var control = sender as UIElement;
            _startPoint = null;
            // Only a first tap can start a swipe; a repeated tap clears the start, so the
            // following stylus up is ignored.
            if (e.TapCount == 1)
            {
                _startPoint = e.GetPosition(control);
                _startPointTimestamp = e.Timestamp;
            }
        }

        private void GridControl_OnStylusUp(object sender, StylusEventArgs e)
        {
            var control = sender as UIElement;
            if (_startPoint != null)
            {
                var timestamp = e.Timestamp;
                var path = e.GetPosition(control) - _startPoint;
                if (path != null)
                {
                    var pressTime = timestamp - _startPointTimestamp;
                    // Pixels moved divided by milliseconds pressed: 300 px in 100 ms gives 3,
                    // above 2.5, and swaps the page; 100 px in 100 ms gives 1 and is ignored. A
                    // zero press time gives infinity and passes unless the distance is also zero.
                    var speed = path.Value.Length/pressTime;
                    if (speed > 2.5)
                    {
                        // A right-to-left swipe (negative X) goes forward; any other direction,
                        // including a purely vertical one with X of zero, goes back.
                        var nextPage = path.Value.X < 0;

                        SwapPage(nextPage);
                    }
                }
            }
        }

        /// <summary>
        /// swap page
        /// </summary>
        /// <param name="nextPage"></param>
        /// <returns>true if a data context is set, otherwise false</returns>
        private bool SwapPage(bool nextPage)
        {
            var dc = this.DataContext;
            if (dc != null)
            {
                // Looked up by property name through reflection, so any data context exposing
                // these command properties works; a missing property, a null command or one that
                // cannot execute is skipped without error.
                var property = dc.GetType().GetProperty(nextPage ? "GoToNextPageCommand" : "GoToPreviousPageCommand");
                if (property != null)
                {
                    var command = (ICommand)property.GetValue(dc);
                    if (command != null)
                    {
                        if (command.CanExecute(null))
                        {
                            command.Execute(null);
                        }
                    }
                }
                return true;
            }
            return false;
        }

        private void SearchTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Return runs SearchCommand with the text box as parameter; nothing happens if the
            // sender is not a text box or its data context is not an EpubPageViewModel.
            if (e.Key == Key.Return)
            {
                ((sender as TextBox)?.DataContext as EpubPageViewModel)?.SearchCommand.Execute(sender);
            }
        }

        /// <summary>
        /// Immutable description of a bookmark: chapter title, page number and creation time.
        /// </summary>
        public class BookmarkDescription
        {
            public BookmarkDescription(string chapterTitle, int pageNumber, DateTime creationDate)
            {
                ChapterTitle = chapterTitle;
                PageNumber = pageNumber;
                CreationDate = creationDate;
            }

            public string ChapterTitle { get; }

            public int PageNumber { get; }

            public DateTime CreationDate { get; }
        }
    }
}
