namespace Elsa.Services.ZenlalioMacroService
{
    /// <summary>
    /// Every text field here is a nullable string that this class never parses or checks. Null (not
    /// entered) and empty text both pass through exactly as given. Floors are fixed slots: 1–6 for
    /// the main building and the unit, 1–2 for the accessory and the attached building. A seventh
    /// floor would need a new label/area property pair. All three header flags start false.
    /// </summary>
    public sealed class PropertyInfoRequest
    {
        #region ヘッダ設定
        /// <summary>
        /// 目録の表題を含めるかどうか
        /// </summary>
        public bool IncludeCatalogTitle { get; set; } = false;
        /// <summary>
        /// サイト権情報のみを使用するかどうか
        /// </summary>
        public bool OnlySiteRights { get; set; } = false;
        /// <summary>
        /// 付属建物のみを使用するかどうか
        /// </summary>
        public bool AccessoryBuildingOnly { get; set; } = false;
        #endregion
        #region 土地情報の各プロパティ
        /// <summary>
        /// 生成されるセクションのタイトル（例：添付図書第一号（土地））
        /// </summary>
        public string? LandSectionTitle { get; set; }
        /// <summary>
        /// 土地の所在地
        /// </summary>
        public string? LandLocation { get; set; }
        /// <summary>
        /// 土地の地番
        /// </summary>
        public string? LandLotNumber { get; set; }
        /// <summary>
        /// 土地の地目
        /// </summary>
        public string? LandCategory { get; set; }
        /// <summary>
        /// 土地の面積
        /// </summary>
        public string? LandArea { get; set; }
        /// <summary>
        /// 土地の持分
        /// </summary>
        public string? LandShare { get; set; }
        #endregion
        #region 建物情報の各プロパティ
        /// <summary>
        /// 生成されるセクションのタイトル（例：添付図書第二号（建物））
        /// </summary>
        public string? BuildingSectionTitle { get; set; }
        /// <summary>
        /// 建物の所在地
        /// </summary>
        public string? BuildingLocation { get; set; }
        /// <summary>
        /// 家屋番号
        /// </summary>
        public string? BuildingHouseNumber { get; set; }
        /// <summary>
        /// 種類
        /// </summary>
        public string? BuildingType { get; set; }
        /// <summary>
        /// 構造
        /// </summary>
        public string? BuildingStructure { get; set; }
        /// <summary>
        /// 1階ラベル
        /// </summary>
        public string? BuildingFloorLabel1 { get; set; }
        /// <summary>
        /// 1階床面積
        /// </summary>
        public string? BuildingFloorArea1 { get; set; }
        /// <summary>
        /// 2階ラベル
        /// </summary>
        public string? BuildingFloorLabel2 { get; set; }
        /// <summary>
        /// 2階床面積
        /// </summary>
        public string? BuildingFloorArea2 { get; set; }
        /// <summary>
        /// 3階ラベル
        /// </summary>
        public string? BuildingFloorLabel3 { get; set; }
        /// <summary>
        /// 3階床面積
        /// </summary>
        public string? BuildingFloorArea3 { get; set; }
        /// <summary>
        /// 4階ラベル
        /// </summary>
        public string? BuildingFloorLabel4 { get; set; }
        /// <summary>
        /// 4階床面積
        /// </summary>
        public string? BuildingFloorArea4 { get; set; }
        /// <summary>
        /// 5階ラベル
        /// </summary>
        public string? BuildingFloorLabel5 { get; set; }
        /// <summary>
        /// 5階床面積
        /// </summary>
        public string? BuildingFloorArea5 { get; set; }
        /// <summary>
        /// 6階ラベル
        /// </summary>
        public string? BuildingFloorLabel6 { get; set; }
        /// <summary>
        /// 6階床面積
        /// </summary>
        public string? BuildingFloorArea6 { get; set; }
        /// <summary>
        /// 建物の持分
        /// </summary>
        public string? BuildingShare { get; set; }
        /// <summary>
        /// 専有部分の持分
        /// </summary>
        public string? ExclusiveBuildingShare { get; set; }
        #endregion
        #region 建物付属物件の各プロパティ
        /// <summary>
        /// 建物付属物件のセクション記号
        /// </summary>
        public string? AccessorySymbol { get; set; }
        /// <summary>
        /// 付属建物の種類
        /// </summary>
        public string? AccessoryType { get; set; }
        /// <summary>
        /// 付属建物の構造
        /// </summary>
        public string? AccessoryStructure { get; set; }
        /// <summary>
        /// 付属建物の1階床面積
        /// </summary>
        public string? AccessoryFloorArea1 { get; set; }
        /// <summary>
        /// 付属建物の2階床面積
        /// </summary>
        public string? AccessoryFloorArea2 { get; set; }
        #endregion
        #region 区分建物情報の各プロパティ
        /// <summary>
        /// 生成されるセクションのタイトル（例：添付図書第三号（区分建物））
        /// </summary>
        public string? UnitSectionTitle { get; set; }
        /// <summary>
        /// 区分建物の所在地
        /// </summary>
        public string? UnitLocation { get; set; }
        /// <summary>
        /// 区分建物の名称
        /// </summary>
        public string? UnitName { get; set; }
        /// <summary>
        /// 構造
        /// </summary>
        public string? UnitStructure { get; set; }
        /// <summary>
        /// 1階ラベル
        /// </summary>
        public string? UnitFloorLabel1 { get; set; }
        /// <summary>
        /// 1階床面積
        /// </summary>
        public string? UnitFloorArea1 { get; set; }
        /// <summary>
        /// 2階ラベル
        /// </summary>
        public string? UnitFloorLabel2 { get; set; }
        /// <summary>
        /// 2階床面積
        /// </summary>
        public string? UnitFloorArea2 { get; set; }
        /// <summary>
        /// 3階ラベル
        /// </summary>
        public string? UnitFloorLabel3 { get; set; }
        /// <summary>
        /// 3階床面積
        /// </summary>
        public string? UnitFloorArea3 { get; set; }
        /// <summary>
        /// 4階ラベル
        /// </summary>
        public string? UnitFloorLabel4 { get; set; }
        /// <summary>
        /// 4階床面積
        /// </summary>
        public string? UnitFloorArea4 { get; set; }
        /// <summary>
        /// 5階ラベル
        /// </summary>
        public string? UnitFloorLabel5 { get; set; }
        /// <summary>
        /// 5階床面積
        /// </summary>
        public string? UnitFloorArea5 { get; set; }
        /// <summary>
        /// 6階ラベル
        /// </summary>
        public string? UnitFloorLabel6 { get; set; }
        /// <summary>
        /// 6階床面積
        /// </summary>
        public string? UnitFloorArea6 { get; set; }
        #endregion
        #region 区分建物付属物件の各プロパティ
        /// <summary>
        /// 区分建物に付随する建物情報の物件番号
        /// </summary>
        public string? ExclusiveBuildingNumber { get; set; }
        /// <summary>
        /// 区分建物に付随する建物の名称
        /// </summary>
        public string? ExclusiveBuildingName { get; set; }
        /// <summary>
        /// 区分建物に付随する建物の種類
        /// </summary>
        public string? ExclusiveBuildingType { get; set; }
        /// <summary>
        /// 区分建物に付随する建物の構造
        /// </summary>
        public string? ExclusiveBuildingStructure { get; set; }
        /// <summary>
        /// 区分建物に付随する建物の1階ラベル
        /// </summary>
        public string? ExclusiveBuildingFloorLabel1 { get; set; }
        /// <summary>
        /// 区分建物に付随する建物の1階床面積
        /// </summary>
        public string? ExclusiveBuildingFloorArea1 { get; set; }
        /// <summary>
        /// 区分建物に付随する建物の2階ラベル
        /// </summary>
        public string? ExclusiveBuildingFloorLabel2 { get; set; }
        /// <summary>
        /// 区分建物に付随する建物の2階床面積
        /// </summary>
        public string? ExclusiveBuildingFloorArea2 { get; set; }
        #endregion
        #region サイト権情報の各プロパティ
        /// <summary>
        /// サイト権の記号
        /// </summary>
        public string? SiteRightSymbol { get; set; }
        /// <summary>
        /// サイト権の目的である土地の所在
        /// </summary>
        public string? SiteRightLocation { get; set; }
        /// <summary>
        /// サイト権の目的である土地の地目
        /// </summary>
        public string? SiteRightCategory { get; set; }
        /// <summary>
        /// サイト権の目的である土地の面積
        /// </summary>
        public string? SiteRightArea { get; set; }
        /// <summary>
        /// サイト権の区分
        /// </summary>
        public string? SiteRightType { get; set; }
        /// <summary>
        /// サイト権の持分
        /// </summary>
        public string? SiteRightShareRatio { get; set; }
        /// <summary>
        /// 生成されるセクションのタイトル（例：添付図書第一号（サイト権））
        /// </summary>
        public string? SiteRightSectionTitle { get; set; }
        #endregion
    }
    /// <summary>
    /// Dates, principal and rate are kept as raw entered text rather than DateTime or decimal.
    /// Nothing here parses or range-checks them, so any format, or null, reaches the consumer
    /// unchanged. Of the option flags only UseWideOutput starts true, so a new instance produces
    /// wide output unless it is switched off.
    /// </summary>
    public sealed class InterestCalculationRequest
    {
        #region 概要
        /// <summary>
        /// 支払期日の翌日
        /// </summary>
        public string? StartDate { get; set; }
        /// <summary>
        /// 利息の計算の終期（弁済日又は請求日）
        /// </summary>
        public string? EndDate { get; set; }
        /// <summary>
        /// 元本
        /// </summary>
        public string? Principal { get; set; }
        /// <summary>
        /// 利率
        /// </summary>
        public string? InterestRate { get; set; }
        #endregion
        /// <summary>
        /// 端数を四捨五入するかどうか
        /// </summary>
        public bool UseRounding { get; set; } = false;
        /// <summary>
        /// 日割金利だけを表示するかどうか
        /// </summary>
        public bool DailyRateOnly { get; set; } = false;
        /// <summary>
        /// 365日計算を強制するかどうか
        /// </summary>
        public bool AlwaysUse365Days { get; set; } = false;
        /// <summary>
        /// 初日を算入するかどうか
        /// </summary>
        public bool IncludeFirstDay { get; set; } = false;
        /// <summary>
        /// 横幅の広い形式で出力するかどうか
        /// </summary>
        public bool UseWideOutput { get; set; } = true;
        /// <summary>
        /// 日付情報に曜日を含めるかどうか
        /// </summary>
        public bool IncludeDayOfWeek { get; set; } = false;
    }
    /// <summary>
    /// Numbers are pinned explicitly, and Mincho is zero to match the FontKind initializer, so an
    /// unset value and a new request agree.
    /// </summary>
    public enum ZenlalioFontKind
    {
        Mincho = 0,
        Gothic = 1,
    }
    /// <summary>
    /// NormalizeNormalStyle is the only flag that starts true. A default request changes the Normal
    /// style and nothing else.
    /// </summary>
    public sealed class PostNumberingSettingsRequest
    {
        /// <summary>
        /// true は選択範囲のみが対象、false は文書全体が対象
        /// </summary>
        public bool UseSelectionRange { get; set; } = false;

        /// <summary>
        /// true は本文スタイル（たとえば「本文_明朝」や「本文_ゴシック」など）に変換、false は変換しない
        /// </summary>
        public bool ConvertToBodyStyles { get; set; } = false;

        /// <summary>
        /// true は行番号を設定、false は設定しない
        /// </summary>
        public bool EnableLineNumbers { get; set; } = false;

        /// <summary>
        /// true はフッターにページ番号を追加、false は追加しない
        /// </summary>
        public bool AddPageNumberToFooter { get; set; } = false;

        /// <summary>
        /// true は Normal スタイルを整える、false は整えない
        /// </summary>
        public bool NormalizeNormalStyle { get; set; } = true;
        /// <summary>
        /// 本文スタイルのフォントの種類
        /// </summary>
        public ZenlalioFontKind FontKind { get; set; } = ZenlalioFontKind.Mincho;
    }
    /// <summary>
    /// Numbers are pinned explicitly. If these kinds are ever held as integers, inserting a member
    /// mid-list would otherwise shift every later value, so new members go at the end with fresh
    /// numbers.
    /// </summary>
    public enum ZenlalioContractJapaneseFontKind
    {
        Minchou = 0,
        PMincho = 1,
        Gothic = 2,
        /// <summary>
        /// None and Custom are ordinary members numbered 3 and 4, not bit flags, and cannot be
        /// combined.
        /// </summary>
        None = 3,
        Custom = 4
    }
    /// <summary>
    /// Numbers are pinned explicitly. Add new members after Century rather than between existing
    /// ones.
    /// </summary>
    public enum ZenlalioContractWesternFontKind
    {
        /// <summary>
        /// Zero value, matching the WesternFontKind initializer.
        /// </summary>
        Default = 0,
        Century = 1,
    }
    /// <summary>
    /// FontSize is free text like the other request values. Nothing here requires it to be numeric
    /// or bounds its size. Full-width reference numbers are on by default.
    /// </summary>
    public sealed class ContractIndentSettingsRequest
    {
        /// <summary>
        /// 文字サイズ
        /// </summary>
        public string? FontSize { get; set; }
        /// <summary>
        /// 参照番号を全角数字にする場合は true 、そうでない場合は false
        /// </summary>
        public bool UseFullWidthReferenceNumbers { get; set; } = true;
        /// <summary>
        /// Minchou is the enum's zero value, so this initializer and
        /// default(ZenlalioContractJapaneseFontKind) agree. A new object and a zeroed value both
        /// mean Minchou.
        /// </summary>
        public ZenlalioContractJapaneseFontKind JapaneseFontKind { get; set; } = ZenlalioContractJapaneseFontKind.Minchou;
        /// <summary>
        /// Nothing in this class ties this name to the Custom kind. It can be set while another
        /// kind is chosen, and Custom can be chosen while this is still null.
        /// </summary>
        public string? CustomJapaneseFontName { get; set; }
        public ZenlalioContractWesternFontKind WesternFontKind { get; set; } = ZenlalioContractWesternFontKind.Default;
    }
}
