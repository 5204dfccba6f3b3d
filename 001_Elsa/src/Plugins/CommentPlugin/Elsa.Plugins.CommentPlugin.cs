/*
 * Holds one annotation found inside a law paragraph: its text, the paragraph index and the
 * zero-based span it covers, all fixed at construction through private setters.
 */
#define LAWEP_PLATFORM_win

using System;

namespace Elsa.Plugins.CommentPlugin
{
    /// <summary>
    /// 法令の段落内に含まれる注記を一つ表す。
    /// </summary>
    public class InlineComment
    {
        public InlineComment(int index, string comment, int start, int end)
        {
            // Values are stored exactly as passed; nothing checks that start precedes end or that
            // the index is in range.
            ParagraphIndex = index;
            Comment = comment;
            Start = start;
            End = end;
        }

        /// <summary>
        /// 注記内容を取得または設定する。
        /// </summary>
        public String Comment { get; private set; }

        /// <summary>
        /// 段落内のインデックスを取得または設定する。
        /// </summary>
        public int ParagraphIndex { get; private set; }

        /// <summary>
        /// 段落内で、注記の開始位置を取得する。０基点。
        /// </summary>
        public int Start { get; private set; }

        /// <summary>
        /// 段落内で、注記の終了位置を取得する。０基点。
        /// </summary>
        public int End { get; private set; }
    }
}
