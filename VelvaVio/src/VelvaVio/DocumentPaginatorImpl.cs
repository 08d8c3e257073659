/*
 * Serves an already-built list of UI elements to WPF printing as a fixed set of pages, one element
 * per page.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;

namespace VelvaVio
{
    class DocumentPaginatorImpl : DocumentPaginator
    {
        private List<UIElement> Pages
        {
            get;
            set;
        }

        public DocumentPaginatorImpl(List<UIElement> pages)
        {
            Pages = pages;
        }

        /// <summary>
        /// pageNumber is a zero-based index into the list.
        /// </summary>
        public override DocumentPage GetPage(int pageNumber)
        {
            return new DocumentPage(Pages[pageNumber]);
        }

        /// <summary>
        /// True because the full page count is known from the list up front.
        /// </summary>
        public override bool IsPageCountValid
        {
            get { return true; }
        }

        public override int PageCount
        {
            get
            {
                return Pages.Count;
            }
        }

        /// <summary>
        /// The size comes from the first page only, and only if it is a Canvas; otherwise, or with
        /// no pages, it is Size.Empty. The setter ignores assignments.
        /// </summary>
        public override Size PageSize
        {
            get
            {
                if (Pages.Count > 0)
                {
                    UIElement page = Pages[0];
                    if (page is Canvas)
                    {
                        return new Size(((Canvas)page).Width, ((Canvas)page).Height);
                    }
                }

                return Size.Empty;
            }
            set { }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return null; }
        }
    }
}
