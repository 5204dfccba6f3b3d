/*
 * Extracts an article caption when the whole trimmed line is one bracketed run. Five opening
 * brackets are accepted, and each needs its own matching closing bracket. For example, "（目的）"
 * gives "目的". The line "（目的）本文" gives null because it does not end with the bracket. Mixed pairs
 * such as "（目的)" are rejected.
 */
using System.Collections.Generic;

namespace Elsa.Models
{
    public static class ArticleCaption
    {
        /// <summary>
        /// 条文番号を除いた文字列から
        /// 先頭に（条見出し）が存在するか判定し、取り出す。
        /// </summary>
        /// <param name="line">条文番号を除いた文字列</param>
        /// <returns>取り出した条見出しもしくはnull</returns>
        public static string? DetectCaptionFromLineStart(string line)
        {
            // Null or empty input has no caption.
            if (string.IsNullOrEmpty(line))
                return null;

            // ① 文字列の正規化
            // ・前後の空白を除去
            // ・全角スペースを半角スペースに変換
            string normalized = line.Trim().Replace('　', ' ');


            // 見出しとして扱う開き括弧と閉じ括弧の対応
            var openToClose = new Dictionary<char, char>
            {
                { '(', ')' },//0x28
                { '（', '）' },//0xFF08
                { '❲', '❳' },//0x276C
                { '〔', '〕' },//0x3014
                { '［', '］' }//0xFF3B
            };


            // 最低でも開きと閉じ括弧が必要
            if (normalized.Length < 2)
                return null;

            // Only the outermost characters are checked, so the inner text is returned untrimmed:
            // "( 目的 )" yields " 目的 ".
            char first = normalized[0];
            char last = normalized[normalized.Length - 1];

            // 対応する開きによる閉じを取得
            if (!openToClose.TryGetValue(first, out char expectedClose) ||
                last != expectedClose)
            {
                return null;
            }

            // 括弧内の文字列
            string inner = normalized.Substring(1, normalized.Length - 2);


            // 内部が空なら拾わない
            if (string.IsNullOrEmpty(inner))
                return null;

            // ② 先頭・末尾が空白でないことを確認
            if (normalized.Length > 2 &&
                !char.IsWhiteSpace(first) &&
                !char.IsWhiteSpace(last))
            {
                // ③ 括弧内を返す
                return inner;
            }

            // Not reached once the bracket and non-empty checks have passed.
            return null;
        }

    }
}
