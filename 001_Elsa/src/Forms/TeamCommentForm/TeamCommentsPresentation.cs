namespace Elsa.Forms.TeamCommentForm
{
    /// <summary>
    /// Team コメントの画面に出す文言（タスクペイン名、入力ダイアログ）。
    /// </summary>
    public static class TeamCommentsPresentation
    {
        /// <summary>
        /// Brand names the comment task pane itself. The list pane uses BrandList.
        /// </summary>
        public const string Brand = "Team コメント";

        /// <summary>一覧タスクペインの名前。</summary>
        public const string BrandList = "Team コメント一覧";

        public const string InputDialogTitle = "コメントを入力";

        /// <summary>入力ダイアログでコメント対象の文言の前に付ける。</summary>
        public const string InputDialogAnchorPrefix = "対象: ";

        public const string InputDialogHint = "チームで共有するコメントを入力してください。";

        public const string InputDialogAction = "保存";

        public const string InputDialogCancel = "キャンセル";
    }
}
