/*
 * Presents a list of UI elements as the pages of a WPF DocumentPaginator. Each page index returns
 * its element as the page visual, and the page size comes from the first element when that element
 * is a Canvas.
 */
using DraveZa.ViewModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DraveZa
{
    internal class DocumentPaginatorImpl : DocumentPaginator
    {
        public DocumentPaginatorImpl(List<UIElement> pages)
        {
            Pages = pages;
        }

        private List<UIElement> Pages { get; set; }

        /// <summary>
        /// pageNumber must run from 0 to PageCount - 1; outside that range the list indexer throws.
        /// </summary>
        public override DocumentPage GetPage(int pageNumber)
        {
            return new DocumentPage(Pages[pageNumber] as Visual);
        }

        public override bool IsPageCountValid => true;

        public override int PageCount => Pages.Count;

        /// <summary>
        /// Size.Empty when there are no pages or the first page is not a Canvas; setting a size
        /// does nothing.
        /// </summary>
        public override Size PageSize
        {
            get
            {
                if (Pages.Count > 0)
                {
                    UIElement element = Pages[0];
                    if (element is System.Windows.Controls.Canvas)
                    {
                        System.Windows.Controls.Canvas canvas = element as System.Windows.Controls.Canvas;
                        return new Size(canvas.Width, canvas.Height);
                    }
                }
                return Size.Empty;
            }
            set { }
        }

        public override IDocumentPaginatorSource Source => null;
    }
}
