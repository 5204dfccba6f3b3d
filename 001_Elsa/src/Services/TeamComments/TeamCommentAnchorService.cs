/*
 * Ties comments to document text through Word bookmarks. New anchors get a unique prefixed name,
 * TryAddBookmark places it on a range, and TryGetBookmarkRange or TrySelectBookmark find it again
 * by name. ListMasterCommentBookmarks separately gathers bookmarks with the CommentInfo prefix.
 * Each method releases the COM objects it fetches except ranges it hands back, and turns
 * COMException into false, null or a partial list instead of throwing.
 */
using System;
using System.Runtime.InteropServices;

namespace Elsa.Services.TeamComments
{
    using Word = Microsoft.Office.Interop.Word;

    /// <summary>
    /// コメントの対象範囲を示す本文のブックマークの付与・取得・選択。
    /// </summary>
    public static class TeamCommentAnchorService
    {
        public const string BookmarkPrefix = "ElsaTC_";

        /// <summary>
        /// The prefix of the comment anchor bookmarks, under the name the team-comment plugin reads.
        /// </summary>
        public const string BookmarkNamePrefix = BookmarkPrefix;

        public static string NewBookmarkName()
        {
            // The "N" format gives 32 hex digits with no hyphens, so every name is 39 characters:
            // "ElsaTC_" plus 32 digits.
            return BookmarkPrefix + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// 文書内のマスターコメント（CommentsStart_ で始まるブックマーク）を列挙する。
        /// </summary>
        public static System.Collections.Generic.List<(string name, Word.Range range)> ListMasterCommentBookmarks(Word.Document document)
        {
            var result = new System.Collections.Generic.List<(string, Word.Range)>();
            Word.Bookmarks bookmarks = null;
            try
            {
                bookmarks = document.Bookmarks;
                int count = bookmarks.Count;
                // Word collections are 1-based, so the loop runs from 1 through Count inclusive.
                for (int i = 1; i <= count; i++)
                {
                    Word.Bookmark bookmark = null;
                    try
                    {
                        bookmark = bookmarks[i];
                        string name = bookmark.Name;
                        if (name.StartsWith(Elsa.CommentInfo.CommentsStartBookmarkPrefix))
                        {
                            // The Range stored here is not released in this method.
                            result.Add((name, bookmark.Range));
                        }
                    }
                    finally
                    {
                        if (bookmark != null) Marshal.ReleaseComObject(bookmark);
                    }
                }
            }
            catch (COMException)
            {
            }
            finally
            {
                if (bookmarks != null) Marshal.ReleaseComObject(bookmarks);
            }
            return result;
        }

        /// <summary>
        /// 指定範囲にブックマークを付ける。Add の戻り値はすぐに解放する。
        /// </summary>
        public static bool TryAddBookmark(Word.Document document, Word.Range range, string name)
        {
            Word.Bookmarks bookmarks = null;
            try
            {
                bookmarks = document.Bookmarks;
                // Add takes the range by ref as an object, hence the boxed local.
                object rangeRef = range;
                // The Bookmark returned by Add is released at once; it is found again later by
                // name alone.
                Marshal.ReleaseComObject(bookmarks.Add(name, ref rangeRef));
                return true;
            }
            catch (COMException)
            {
                return false;
            }
            finally
            {
                if (bookmarks != null) Marshal.ReleaseComObject(bookmarks);
            }
        }

        /// <summary>
        /// 指定のブックマークの範囲を選択する。ブックマークが無ければ false。
        /// </summary>
        public static bool TrySelectBookmark(Word.Document document, string name)
        {
            Word.Range range = TryGetBookmarkRange(document, name);
            if (range == null)
            {
                return false;
            }
            try
            {
                range.Select();
                return true;
            }
            catch (COMException)
            {
                return false;
            }
            finally
            {
                // Released on success and failure alike, because TryGetBookmarkRange leaves
                // releasing its result to the caller.
                Marshal.ReleaseComObject(range);
            }
        }

        /// <summary>
        /// ブックマークの範囲を文書に書き込まず Range オブジェクトだけで複製して返す。
        /// 呼び出し側が解放する。
        /// </summary>
        public static Word.Range TryGetBookmarkRange(Word.Document document, string name)
        {
            Word.Bookmarks bookmarks = null;
            Word.Bookmark bookmark = null;
            Word.Range source = null;
            Word.Range copy = null;
            try
            {
                bookmarks = document.Bookmarks;
                // A missing name returns null here instead of depending on Item to fail.
                if (!bookmarks.Exists(name))
                {
                    return null;
                }
                bookmark = bookmarks.Item(name);
                source = bookmark.Range;
                // A whole-document range narrowed to the bookmark's start and end gives a Range
                // that does not depend on the bookmark's own Range, which is released in finally.
                copy = document.Range();
                copy.SetRange(source.Start, source.End);
                return copy;
            }
            catch (COMException)
            {
                // Only on failure is the copy released here; on success it goes to the caller
                // unreleased.
                if (copy != null) Marshal.ReleaseComObject(copy);
                return null;
            }
            finally
            {
                if (source != null) Marshal.ReleaseComObject(source);
                if (bookmark != null) Marshal.ReleaseComObject(bookmark);
                if (bookmarks != null) Marshal.ReleaseComObject(bookmarks);
            }
        }
    }
}
