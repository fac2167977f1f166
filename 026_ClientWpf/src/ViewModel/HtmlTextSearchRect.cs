namespace Client.Wpf.ViewModel {
    /// <summary>
    /// Класс для описания вхождения в страницу
    /// поискового запроса.
    /// </summary>
    public class HtmlTextSearchRect
    {
        /// <summary>
        /// <see cref="HtmlTextSearchRect.PageNum"/>
        /// </summary>
        private int _pageNum;

        /// <summary>
        /// <see cref="HtmlTextSearchRect.ElementIndex"/>
        /// </summary>
        private int _index;

        /// <summary>
        /// <see cref="HtmlTextSearchRect.Title"/>
        /// </summary>
        private string _title;

        /// <summary>
        /// <see cref="HtmlTextSearchRect.PageUri"/>
        /// </summary>
        private string _pageUri;

        /// <summary>
        /// <see cref="HtmlTextSearchRect.LeftPart"/>
        /// </summary>
        private string _leftPart;

        /// <summary>
        /// <see cref="HtmlTextSearchRect.Selected"/>
        /// </summary>
        private string _selected;

        /// <summary>
        /// <see cref="HtmlTextSearchRect.RightPart"/>
        /// </summary>
        private string _rightPart;
        /// <summary>
        /// <see cref="HtmlTextSearchRect.SearchText"/>
        /// </summary>
        private string _searchText;

        /// <summary>
        /// Номер страницы
        /// </summary>
        public int PageNum
        {
            // Page number of the match.
            get { return _pageNum; }
            set { _pageNum = value; }
        }
        /// <summary>
        /// Строка поискового запроса
        /// </summary>
        public string SearchText
        {
            // The query as typed, kept alongside Selected, which holds the matched text itself.
            get { return _searchText; }
            set { _searchText = value; }
        }
        /// <summary>
        /// Порядковый номер на странице
        /// </summary>
        public int ElementIndex
        {
            // Order of this match among the matches on the same page, so two matches on one page
            // stay apart.
            get { return _index; }
            set { _index = value; }
        }
        /// <summary>
        /// Заголовок страницы
        /// </summary>
        public string Title
        {
            // Page title shown with the match in the result list.
            get { return _title; }
            set { _title = value; }
        }
        /// <summary>
        /// Адрес страницы
        /// </summary>
        public string PageUri
        {
            // Address used to open the page of the match.
            get { return _pageUri; }
            set { _pageUri = value; }
        }
        /// <summary>
        /// Нетронутая часть найденной фразы,
        /// стоящая перед поисковым запросом
        /// </summary>
        public string LeftPart
        {
            // LeftPart, Selected and RightPart in order rebuild the found phrase with the match in
            // the middle.
            get { return _leftPart; }
            set { _leftPart = value; }
        }
        /// <summary>
        /// Текст поискового запроса
        /// </summary>
        public string Selected
        {
            // Matched text shown highlighted between LeftPart and RightPart.
            get { return _selected; }
            set { _selected = value; }
        }
        /// <summary>
        /// Нетронутая часть найденной фразы,
        /// стоящая после поискового запроса
        /// </summary>
        public string RightPart
        {
            // Text after the match; may be empty when the match ends the phrase.
            get { return _rightPart; }
            set { _rightPart = value; }
        } 
    }
}
