using System.Collections.Generic;
using Elsa.Models;
using Elsa.Plugins.LintPlugin;

namespace Elsa.Plugins.NotationUnifyPlugin
{
    /// <summary>
    /// 対象表記のマッチ位置を表すクラス
    /// </summary>
    public class NotationUnifyMatchLocation
    {
        /// <summary>
        /// NotationUnifyMatchLocationクラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="paragraphIndex">段落のインデックスを表す整数</param>
        /// <param name="paragraphStart">段落の開始位置を表す整数</param>
        /// <param name="start">マッチしたテキストの開始位置を表す整数</param>
        /// <param name="end">マッチしたテキストの終了位置を表す整数</param>
        public NotationUnifyMatchLocation(int paragraphIndex, int paragraphStart, int start, int end)
        {
            // Values are stored as given with no check, so nothing here guarantees that End is at
            // least Start or that any position is non-negative.
            ParagraphIndex = paragraphIndex;
            ParagraphStart = paragraphStart;
            Start = start;
            End = end;
        }

        /// <summary>
        /// 段落のインデックスを取得または設定します。
        /// </summary>
        public int ParagraphIndex { get; set; }

        /// <summary>
        /// 段落の開始位置を取得または設定します。
        /// </summary>
        public int ParagraphStart { get; set; }

        /// <summary>
        /// 対象表記のマッチ部分の開始位置を取得または設定します。
        /// </summary>
        public int Start { get; set; }

        /// <summary>
        /// 対象表記のマッチ部分の終了位置を取得または設定します。
        /// </summary>
        public int End { get; set; }
    }
    /// <summary>
    /// 対象表記の検証結果クラス
    /// </summary>
    public class NotationUnifyResult : ILintResult
    {
        /// <summary>
        /// NotationUnifyResultクラスの新しいインスタンスを初期化します。
        /// </summary>
        public NotationUnifyResult()
        {
            // Range starts with an empty list of offset ranges, so a result that is never filled
            // still has a non-null range.
            Range = new SplittedOffsetRange(new List<OffsetRange>());
            // Locations starts empty so matches can be appended without a null check. An empty
            // list means no occurrence has been recorded.
            Locations = new List<NotationUnifyMatchLocation>();
            // The text fields start empty rather than null, so they can be compared or
            // concatenated without null checks.
            Word = string.Empty;
            EntryId = string.Empty;
            From = string.Empty;
            To = string.Empty;
            Message = string.Empty;

        }

        /// <summary>
        ///  結果ID
        /// </summary>
        public string EntryId { get; set; }

        /// <summary>
        ///  誤表記
        /// </summary>
        public string From { get; set; }

        /// <summary>
        ///  正表記
        /// </summary>
        public string To { get; set; }

        /// <summary>
        ///  メッセージ
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        ///  対象表記が登場した段落と開始・終了位置
        /// </summary>
        public List<NotationUnifyMatchLocation> Locations { get; set; }

        /// <summary>
        ///  対象表記
        /// </summary>
        public string Word { get; set; }

        /// <summary>
        /// 検証が(対象範囲の分割によって)複数箇所ある場合の範囲
        /// </summary>
        public SplittedOffsetRange Range { get; set; }
    }
}
