using System.Collections.Generic;
using System.Linq;
namespace DraveZa_Library
{
    /// <summary>
    /// A delegate function to indicate progress.
    /// </summary>
    /// <param name="SoFar">Number of elements processed so far.</param>
    /// <param name="Total">Total number of elements to process.</param>
    public delegate void ProgressReportCallback(int SoFar, int Total);

    /// <summary>
    /// A source of <c>DingoItem</c>s
    /// </summary>
    public interface DingoItemSource
    {
        /// <summary>
        /// The <c>DingoItemDef</c> defining columns and indices for this <c>DingoItemSource</c>
        /// </summary>
        DingoItemDef ItemDef { get; }

        /// <summary>
        /// If <c>true</c>, this <c>DingoItemSource</c> lives on the local computer
        /// as a text, XML, or database file
        /// </summary>
        bool Local { get; }

        /// <summary>
        /// If <c>true</c>, there are items in this <c>DingoItemSource</c>
        /// </summary>
        bool Dirty { get; set; }

        /// <summary>
        /// Put a <c>DingoItem</c> into this <c>DingoItemSource</c>
        /// </summary>
        /// <param name="item">The <c>DingoItem</c> to put</param>
        void PutItem(DingoItem item);

        /// <summary>
        /// Put a bunch of <c>DingoItem</c>S into this <c>DingoItemSource</c>
        /// </summary>
        /// <param name="items">A set of <c>DingoItem</c>s to put</param>
        void PutItems(IEnumerable<DingoItem> items, ProgressReportCallback callback);

        /// <summary>
        /// Retrieve a <c>DingoITem</c> from this <c>DingoItemSource</c>
        /// </summary>
        /// <param name="name">The name of the <c>DingoItem</c> to retrieve</param>
        /// <returns>A <c>DingoItem</c></returns>
        DingoItem GetItem(string name);

        /// <summary>
        /// Retrieve multiple  <c>DingoItem</c>s from this <c>DingoItemSource</c>
        /// </summary>
        /// <param name="names">A sequence of names to retrieve</param>
        /// <returns>A set of <c>DingoItem</c>s</returns>
        IEnumerable<DingoItem> GetItems(IEnumerable<string> names, ProgressReportCallback callback);

        /// <summary>
        /// Retrieve the names of all <c>DingoItem</c>s from this set.
        /// </summary>
        IEnumerable<string> GetItemNames();
    }
}
