using System;
using Microsoft.Office.Interop.Word;

namespace Elsa.Services.ZenlalioMacroService;

/// <summary>
/// The macros that write text at the selection: the date, a date's new form, one full-width
/// character, a party, an agent and a property list.
/// </summary>
public sealed partial class ZenlalioMacroService
{
    /// <summary>
    /// Puts the requested date, written as BuildDateText writes it, in place of the selection.
    /// <paramref name="now"/> is the day a blank date means.
    /// </summary>
    public void InsertDate(Application application, DateInsertRequest request, DateTime now)
    {
        var date = ParseFlexibleDate(request.Date, now.Date);
        var text = BuildDateText(date, request.FormatKind, request.UseWideDigits, request.IncludeWeekday, request.IncludeHoliday);
        Edit(application, "印付_日付", _ => ReplaceSelection(application, text));
    }

    /// <summary>
    /// Rewrites the selected date (any form ParseFlexibleDate reads; surrounding blanks and a
    /// selected paragraph mark stay) in the requested form.
    /// </summary>
    public void ApplyFormatChange(Application application, FormatChangeRequest request)
    {
        var selection = application.Selection.Range;
        var selected = selection.Text ?? string.Empty;
        var body = selected.Trim();
        if (body.Length == 0)
        {
            throw new InvalidOperationException("書式を変える日付を選択してください。");
        }

        var date = ParseFlexibleDate(body, DateTime.Today);
        var text = BuildDateText(date, request.FormatKind, request.UseWideDigits, request.IncludeWeekday, request.IncludeHoliday);
        var start = selection.Start + selected.IndexOf(body, StringComparison.Ordinal);
        Edit(application, "フォーマット", document => document.Range(start, start + body.Length).Text = text);
    }

    /// <summary>
    /// Puts the typed character, made full-width by NormalizeSingleCharacterInput, in place of the
    /// selection. Nothing typed throws.
    /// </summary>
    public void InsertFullWidthSingleCharacter(Application application, FullWidthSingleCharacterRequest request)
    {
        var character = NormalizeSingleCharacterInput(request.Character);
        if (character.Length == 0)
        {
            throw new ArgumentException("全角にする文字を入力してください。");
        }

        Edit(application, "印付_1文字全角変更", _ => ReplaceSelection(application, character));
    }

    /// <summary>
    /// Inserts an individual party: "甲　住　所　…" and "　　氏　名　…" (the label's width kept
    /// blank on the later lines). The name is required.
    /// </summary>
    public void InsertNaturalPersonParty(Application application, NaturalPersonPartyRequest request)
    {
        Require(request.Name, "氏名を入力してください。");
        var text = PartyBlock(request.PartyLabel, ("住　所", request.Address), ("氏　名", request.Name));
        Edit(application, "個人挿入", _ => ReplaceSelection(application, text));
    }

    /// <summary>
    /// Inserts a corporate party: its address, trade name and representative, laid out as an
    /// individual party is. The trade name is required.
    /// </summary>
    public void InsertCorporateParty(Application application, CorporatePartyRequest request)
    {
        Require(request.CompanyName, "商号を入力してください。");
        var representative = $"{request.RepresentativeTitle?.Trim()}　{request.RepresentativeName?.Trim()}".Trim('　');
        var text = PartyBlock(request.PartyLabel, ("住　所", request.Address), ("商　号", request.CompanyName), ("代表者", representative));
        Edit(application, "法人挿入", _ => ReplaceSelection(application, text));
    }

    /// <summary>
    /// Inserts an agent's details: address, office, telephone, fax, then title and name on one
    /// line. The name is required.
    /// </summary>
    public void InsertAgentInfo(Application application, AgentInfoRequest request)
    {
        Require(request.Name, "氏名を入力してください。");
        var text = JoinLines(new[]
        {
            request.Address,
            request.OfficeName,
            string.IsNullOrWhiteSpace(request.Phone) ? null : "電話　" + request.Phone!.Trim(),
            string.IsNullOrWhiteSpace(request.Fax) ? null : "ＦＡＸ　" + request.Fax!.Trim(),
            $"{request.Title?.Trim()}　{request.Name!.Trim()}".Trim('　'),
        });
        Edit(application, "代理人挿入", _ => ReplaceSelection(application, text));
    }

    /// <summary>
    /// Inserts the property list (物件目録): the land, building, accessory building, unit,
    /// exclusive part and site-right sections, each with its title and the lines entered. A
    /// section with nothing entered is left out, and so is an entry left empty. OnlySiteRights and
    /// AccessoryBuildingOnly keep only the sections they name. Nothing to insert throws.
    /// </summary>
    public void InsertPropertyInfo(Application application, PropertyInfoRequest request)
    {
        var r = request;
        var sections = new List<(string Kind, string?[] Lines)>
        {
            ("land", Section(r.LandSectionTitle, null,
                ("所　　在", r.LandLocation), ("地　　番", r.LandLotNumber), ("地　　目", r.LandCategory),
                ("地　　積", r.LandArea), ("持　　分", r.LandShare))),
            ("building", Section(r.BuildingSectionTitle, null, Concat(
                new[] { ("所　　在", r.BuildingLocation), ("家屋番号", r.BuildingHouseNumber), ("種　　類", r.BuildingType), ("構　　造", r.BuildingStructure) },
                Floors((r.BuildingFloorLabel1, r.BuildingFloorArea1), (r.BuildingFloorLabel2, r.BuildingFloorArea2), (r.BuildingFloorLabel3, r.BuildingFloorArea3),
                    (r.BuildingFloorLabel4, r.BuildingFloorArea4), (r.BuildingFloorLabel5, r.BuildingFloorArea5), (r.BuildingFloorLabel6, r.BuildingFloorArea6)),
                new[] { ("持　　分", r.BuildingShare) }))),
            ("accessory", Section(null, "（附属建物の表示）", Concat(
                new[] { ("符　　号", r.AccessorySymbol), ("種　　類", r.AccessoryType), ("構　　造", r.AccessoryStructure) },
                Floors(("1階", r.AccessoryFloorArea1), ("2階", r.AccessoryFloorArea2))))),
            ("unit", Section(r.UnitSectionTitle, "（一棟の建物の表示）", Concat(
                new[] { ("所　　在", r.UnitLocation), ("建物の名称", r.UnitName), ("構　　造", r.UnitStructure) },
                Floors((r.UnitFloorLabel1, r.UnitFloorArea1), (r.UnitFloorLabel2, r.UnitFloorArea2), (r.UnitFloorLabel3, r.UnitFloorArea3),
                    (r.UnitFloorLabel4, r.UnitFloorArea4), (r.UnitFloorLabel5, r.UnitFloorArea5), (r.UnitFloorLabel6, r.UnitFloorArea6))))),
            ("exclusive", Section(null, "（専有部分の建物の表示）", Concat(
                new[] { ("家屋番号", r.ExclusiveBuildingNumber), ("建物の名称", r.ExclusiveBuildingName), ("種　　類", r.ExclusiveBuildingType), ("構　　造", r.ExclusiveBuildingStructure) },
                Floors((r.ExclusiveBuildingFloorLabel1, r.ExclusiveBuildingFloorArea1), (r.ExclusiveBuildingFloorLabel2, r.ExclusiveBuildingFloorArea2)),
                new[] { ("持　　分", r.ExclusiveBuildingShare) }))),
            ("siteRight", Section(r.SiteRightSectionTitle, "（敷地権の表示）",
                ("符　　号", r.SiteRightSymbol), ("所在及び地番", r.SiteRightLocation), ("地　　目", r.SiteRightCategory),
                ("地　　積", r.SiteRightArea), ("敷地権の種類", r.SiteRightType), ("敷地権の割合", r.SiteRightShareRatio))),
        };

        var only = new HashSet<string>();
        if (r.OnlySiteRights) only.Add("siteRight");
        if (r.AccessoryBuildingOnly) only.Add("accessory");
        var lines = sections.Where(s => s.Lines.Length > 0 && (only.Count == 0 || only.Contains(s.Kind))).SelectMany(s => s.Lines).ToList();
        if (lines.Count == 0)
        {
            throw new InvalidOperationException("挿入する物件情報がありません。");
        }

        if (r.IncludeCatalogTitle)
        {
            lines.Insert(0, "物件目録");
        }

        var text = JoinLines(lines);
        Edit(application, "物件挿入", _ => ReplaceSelection(application, text));
    }

    private static void Require(string? value, string message)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException(message);
        }
    }

    /// <summary>
    /// "label　caption　value" on the first line, the label's width in blanks on the later ones.
    /// </summary>
    private static string PartyBlock(string? label, params (string Caption, string? Value)[] entries)
    {
        var head = string.IsNullOrWhiteSpace(label) ? string.Empty : label!.Trim() + "　";
        var pad = new string('　', head.Length);
        var lines = entries.Where(e => !string.IsNullOrWhiteSpace(e.Value)).Select((e, i) => (i == 0 ? head : pad) + e.Caption + "　" + e.Value!.Trim());
        return JoinLines(lines);
    }

    /// <summary>
    /// A section's lines: its title and heading, then "caption　value" for each value entered; no
    /// lines when no value is entered.
    /// </summary>
    private static string?[] Section(string? title, string? heading, params (string Caption, string? Value)[] entries)
    {
        var filled = entries.Where(e => !string.IsNullOrWhiteSpace(e.Value)).Select(e => (e.Caption.Length > 0 ? e.Caption + "　" : string.Empty) + e.Value!.Trim()).ToList();
        if (filled.Count == 0)
        {
            return Array.Empty<string?>();
        }

        return new[] { title?.Trim(), heading }.Concat(filled).ToArray();
    }

    private static (string, string?)[] Concat(params (string, string?)[][] parts) => parts.SelectMany(p => p).ToArray();

    /// <summary>
    /// Floor-area lines: "床 面 積" before the first floor entered, blanks of its width before the
    /// others; each line is the floor's label and area.
    /// </summary>
    private static (string, string?)[] Floors(params (string? Label, string? Area)[] floors)
    {
        var entered = floors.Where(f => !string.IsNullOrWhiteSpace(f.Area)).ToList();
        return entered.Select((f, i) => (i == 0 ? "床 面 積" : "　　　　", (string?)$"{f.Label?.Trim()}　{f.Area!.Trim()}".Trim('　'))).ToArray();
    }
}
