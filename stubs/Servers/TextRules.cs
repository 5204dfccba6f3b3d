// Stands in for the text analyses of the local Elsa server: Hlink parse (/api/hlink/parse, client
// Services/Hlink/HlinkHttpService), numbering match (/numbering/*, client
// Services/NumberingMatcherService) and lint (/api/lint/*, client Services/LintService's
// NorsadexLintService: its answers have the shapes of the linter wire
// messages in Protos/NorsadexLinter and of PassiveVoiceLint / LawNameLintSuggestion). Each answer
// is computed from the request by a plain rule, not by the maker's analysers: statute name + 第N条
// found by a regular expression, article / paragraph / item numbers read from the text and matched
// by equality, and word lists. Notation-unify rules live in this process's one session: a new
// process answers with a new session id and no rules.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Elsa.Servers;

internal sealed class TextRules
{
    private const string Number = "[0-9]+|[０-９]+|[〇一二三四五六七八九十百千]+";

    /// <summary>
    /// A statute name (a run of kanji, kana or 「・」 ending in 法律, 法, 政令, 省令, 令 or 規則)
    /// followed by 第N条 and an optional branch の M.
    /// </summary>
    private static readonly Regex StatuteArticle = new(
        "(?<name>[\\p{IsCJKUnifiedIdeographs}\\p{IsKatakana}・]+?(?:法律|法|政令|省令|令|規則))第(?<jou>" + Number + ")条(?:の(?<branch>" + Number + "))?",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// A reference to an article (with paragraph and item), or to a paragraph (with item) of the
    /// article the text stands under.
    /// </summary>
    private static readonly Regex Reference = new(
        "第(?<jou>" + Number + ")条(?:の(?<jb>" + Number + "))?(?:第(?<kou>" + Number + ")項)?(?:第(?<gou>" + Number + ")号)?"
        + "|第(?<kou>" + Number + ")項(?:第(?<gou>" + Number + ")号)?",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// A paragraph's own label at its start: 第N条(のM), a paragraph number or an item number.
    /// </summary>
    private static readonly Regex OwnLabel = new(
        "^\\s*(?:第(?<jou>" + Number + ")条(?:の(?<jb>" + Number + "))?|(?<kou>[0-9]+|[０-９]+)(?=[\\s　])|(?<gou>[〇一二三四五六七八九十]+)(?=[\\s　]))",
        RegexOptions.CultureInvariant);

    public void Register(StandInServer server)
    {
        server.Map("POST", "/api/hlink/parse", HlinkParse);
        server.Map("POST", "/numbering/match", NumberingMatch);
        server.Map("POST", "/numbering/resolve-references", ResolveReferences);
        server.Map("POST", "/numbering/plan-renumber", PlanRenumber);
        server.Map("POST", "/api/lint/check", LintCheck);
        server.Map("POST", "/api/lint/check-passive-voice", CheckPassiveVoice);
        server.Map("POST", "/api/lint/check-law-name", CheckLawName);
        server.Map("POST", "/api/lint/check-youjiyougo", CheckYoujiyougo);
        server.Map("POST", "/api/lint/notation-unify/rules", RegisterNotationRules);
        server.Map("POST", "/api/lint/notation-unify/check", CheckNotation);
    }

    /// <summary>
    /// parseText holds the document's paragraphs, each ended by "\n". Each paragraph that is not
    /// empty becomes a Text paragraph with a link for each statute name + 第N条 in it; offsets and
    /// lengths count Unicode scalar values, link offsets from the paragraph's start.
    /// </summary>
    private Reply HlinkParse(Call call)
    {
        var text = call.Json.Value<string>("parseText");
        if (text == null)
            return Reply.Json(new JObject { ["status"] = "99", ["message"] = "parseText is required" }, 400);

        var paragraphs = new JArray();
        var paragraphOffset = 0;
        foreach (var line in text.Split('\n'))
        {
            if (line.Length > 0)
            {
                var links = new JArray();
                var index = 0;
                foreach (Match match in StatuteArticle.Matches(line))
                {
                    var name = match.Groups["name"].Value;
                    var jou = ToNumber(match.Groups["jou"].Value);
                    var branch = match.Groups["branch"].Success ? ToNumber(match.Groups["branch"].Value) : 0;
                    var houCd = "H" + Hash(name);
                    var poskey = "K00-1-1:h:::2:" + jou + (branch > 0 ? "." + branch : string.Empty) + ":0:";
                    links.Add(new JObject
                    {
                        ["link_type"] = "Stkd",
                        ["offset"] = ScalarCount(line, match.Index),
                        ["length"] = ScalarCount(match.Value, match.Value.Length),
                        ["jtt_cd"] = houCd + "-" + jou + (branch > 0 ? "-" + branch : string.Empty),
                        ["hou_cd"] = houCd,
                        ["hou_sbt_name"] = name.EndsWith("規則", StringComparison.Ordinal) ? "規則" : name.EndsWith("令", StringComparison.Ordinal) ? "政令" : "法律",
                        ["hou_name"] = name,
                        ["poskey_from"] = poskey,
                        ["poskey_to"] = string.Empty,
                        ["delete_flg"] = false,
                        ["futekikaku"] = "No",
                        ["hyo_keisyo"] = false,
                        ["index"] = index++,
                        ["inyou_sys_kbn"] = string.Empty,
                    });
                }

                paragraphs.Add(new JObject
                {
                    ["Text"] = new JObject
                    {
                        ["poskey"] = string.Empty,
                        ["text"] = line,
                        ["offset"] = paragraphOffset,
                        ["link_info_list"] = links,
                    },
                });
            }
            paragraphOffset += ScalarCount(line, line.Length) + 1;
        }

        return Reply.Json(new JObject
        {
            ["status"] = "01",
            ["result"] = new JArray(new JObject { ["paragraphs"] = paragraphs }),
        });
    }

    /// <summary>
    /// For each paragraph, the references to articles / paragraphs / items in its text (a bare
    /// 第N項 takes its article from the paragraph's context), with their UTF-16 ranges, and, when
    /// parseBranch is set, the paragraph's own label (from its text, else from its list label).
    /// </summary>
    private Reply NumberingMatch(Call call)
    {
        if (call.Json["lastParagraphs"] is not JArray paragraphs)
            return Reply.Json(new JObject { ["status"] = "error", ["error"] = "lastParagraphs is required" }, 400);

        var results = new JArray();
        foreach (var paragraph in paragraphs.OfType<JObject>())
        {
            var text = paragraph.Value<string>("text") ?? string.Empty;
            var context = paragraph["context"] as JObject;
            var matches = new JArray();
            foreach (Match match in Reference.Matches(text))
            {
                var numbering = new JObject();
                var information = new JObject();
                if (match.Groups["jou"].Success)
                {
                    numbering["jou"] = Stage(match.Groups["jou"].Value, match.Groups["jb"].Success ? match.Groups["jb"].Value : null, isJou: true);
                    information["jou"] = Label(match.Groups["jou"].Value, match.Groups["jb"].Success ? match.Groups["jb"].Value : null);
                }
                else if (context?["jou"] is JObject contextJou)
                {
                    numbering["jou"] = contextJou.DeepClone();
                }
                if (match.Groups["kou"].Success)
                {
                    numbering["kou"] = Stage(match.Groups["kou"].Value, null, isJou: false);
                    information["kou"] = Label(match.Groups["kou"].Value, null);
                }
                if (match.Groups["gou"].Success)
                {
                    numbering["gou"] = Stage(match.Groups["gou"].Value, null, isJou: false);
                    information["gou"] = Label(match.Groups["gou"].Value, null);
                }
                matches.Add(new JObject
                {
                    ["numbering"] = numbering,
                    ["information"] = information,
                    ["range"] = new JObject { ["start"] = match.Index, ["end"] = match.Index + match.Length },
                });
            }

            var result = new JObject { ["id"] = paragraph.Value<string>("id"), ["matches"] = matches };
            if (paragraph.Value<bool?>("parseBranch") == true && OwnBranch(text, paragraph) is { } own)
                result["branch"] = own;
            results.Add(result);
        }

        return Reply.Json(new JObject { ["status"] = "ok", ["body"] = new JObject { ["lastParagraphs"] = results } });
    }

    /// <summary>
    /// Each anchor goes to the paragraph whose numbering equals the anchor's; the answer says which
    /// paragraph that is and where it starts now and started before (the anchor's old target).
    /// </summary>
    private Reply ResolveReferences(Call call)
    {
        var paragraphs = (call.Json["lastParagraphs"] as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
        var results = new JArray();
        foreach (var anchor in (call.Json["resolveReferences"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
        {
            var result = new JObject { ["id"] = anchor.Value<string>("id") };
            var target = paragraphs.FirstOrDefault(p => p["numbering"] is JObject n && SameNumbering(n, anchor["numbering"] as JObject));
            if (target != null)
            {
                var previous = paragraphs.FirstOrDefault(p => p.Value<string>("id") == anchor.Value<string>("targetParagraph"));
                result["targetParagraph"] = target.Value<string>("id");
                result["oldStart"] = previous?.Value<int?>("start");
                result["newStart"] = target.Value<int?>("start");
                result["newLength"] = target.Value<int>("end") - target.Value<int>("start");
            }
            results.Add(result);
        }
        return Reply.Json(new JObject { ["status"] = "ok", ["body"] = new JObject { ["resolveReferences"] = results } });
    }

    /// <summary>
    /// For each anchor whose target paragraph has a numbering: the reference text written anew
    /// from that numbering (第N条第M項第K号), each number in the anchor's own label style.
    /// </summary>
    private Reply PlanRenumber(Call call)
    {
        var paragraphs = (call.Json["lastParagraphs"] as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
        var results = new JArray();
        foreach (var anchor in (call.Json["resolveReferences"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
        {
            var targetId = anchor.Value<string>("targetParagraph");
            var target = paragraphs.FirstOrDefault(p => p.Value<string>("id") == targetId);
            if (target?["numbering"] is not JObject numbering)
                continue;
            results.Add(new JObject
            {
                ["id"] = anchor.Value<string>("id"),
                ["sentence"] = ReferenceText(numbering, anchor["information"] as JObject),
                ["targetParagraph"] = targetId,
                ["continuation"] = numbering.DeepClone(),
            });
        }
        return Reply.Json(new JObject { ["status"] = "ok", ["body"] = new JObject { ["renumberReferences"] = results } });
    }

    /// <summary>
    /// Words a document should not use, with why.
    /// </summary>
    private static readonly (string Word, string Message)[] NgWords =
    {
        ("すいません", "話し言葉です。「すみません」とします。"),
        ("ちゃんと", "話し言葉です。「適切に」などとします。"),
        ("やっぱり", "話し言葉です。「やはり」とします。"),
        ("とか", "話し言葉です。「や」「など」とします。"),
        ("全然", "話し言葉です。"),
    };

    /// <summary>
    /// Spellings of one word; a document using more than one of them is inconsistent.
    /// </summary>
    private static readonly string[][] Variants =
    {
        new[] { "子供", "子ども" },
        new[] { "出来る", "できる" },
        new[] { "下さい", "ください" },
        new[] { "及び", "および" },
        new[] { "又は", "または" },
        new[] { "並びに", "ならびに" },
        new[] { "全て", "すべて" },
    };

    /// <summary>
    /// Statute names no longer in force and what replaced them.
    /// </summary>
    private static readonly (string Old, string New)[] RenamedStatutes =
    {
        ("有限会社法", "会社法"),
        ("証券取引法", "金融商品取引法"),
        ("老人保健法", "高齢者の医療の確保に関する法律"),
        ("商法特例法", "会社法"),
    };

    /// <summary>
    /// Words official writing spells in kana, with that spelling.
    /// </summary>
    private static readonly (string Word, string Kana)[] KanaWords =
    {
        ("出来る", "できる"),
        ("下さい", "ください"),
        ("但し", "ただし"),
        ("予め", "あらかじめ"),
        ("殆ど", "ほとんど"),
    };

    private readonly string _notationSessionId = Guid.NewGuid().ToString("N");

    private List<JObject> _notationRules = new();

    /// <summary>
    /// Party names that must be defined before use (……（以下「甲」という。）).
    /// </summary>
    private static readonly string[] PartyNames = { "甲", "乙", "丙", "丁" };

    private static readonly Regex Definition = new("(?<referee>[^\\s、。「」（）()と]+?)[（(]以下「(?<referrer>[^」]+)」という。?[）)]", RegexOptions.CultureInvariant);

    private static readonly Regex Passive = new("[\\p{IsCJKUnifiedIdeographs}]+[\\p{IsHiragana}]?(?:さ|ら)れ(?:る|た|て|ます|ない)", RegexOptions.CultureInvariant);

    /// <summary>
    /// NG words (ngWord), spellings of one word used side by side (unamiously), and the
    /// definitions 「以下「X」という。」 with where the defined name and what it stands for occur,
    /// plus party names used without a definition (referenceResolver). Spans: paragraph index and
    /// offsets in Unicode scalar values.
    /// </summary>
    private Reply LintCheck(Call call)
    {
        var paragraphs = Paragraphs(call);
        if (paragraphs == null)
            return Reply.Error(400, "paragraphs is required");

        var ngWords = new JArray();
        foreach (var (word, message) in NgWords)
            foreach (var span in Occurrences(paragraphs, word))
                ngWords.Add(new JObject { ["name"] = "ng-word", ["span"] = span, ["level"] = "Warning", ["message"] = "「" + word + "」: " + message });

        var inconsistencies = new JArray();
        foreach (var spellings in Variants)
        {
            var items = spellings.Select(text => new JObject { ["text"] = text, ["spans"] = new JArray(Occurrences(paragraphs, text)) })
                .Where(item => ((JArray)item["spans"]!).Count > 0).ToList();
            if (items.Count > 1)
                inconsistencies.Add(new JObject { ["items"] = new JArray(items), ["key"] = spellings[0] });
        }

        var definitions = new JArray();
        var defined = new HashSet<string>(StringComparer.Ordinal);
        for (var block = 0; block < paragraphs.Count; block++)
        {
            foreach (Match match in Definition.Matches(paragraphs[block]))
            {
                var referrer = match.Groups["referrer"];
                var referee = match.Groups["referee"];
                defined.Add(referrer.Value);
                definitions.Add(new JObject
                {
                    ["referrer"] = new JObject { ["text"] = referrer.Value, ["span"] = Span(paragraphs[block], block, referrer.Index, referrer.Length) },
                    ["referee"] = new JObject { ["text"] = referee.Value, ["span"] = Span(paragraphs[block], block, referee.Index, referee.Length) },
                    ["referrerOccurrence"] = new JArray(Occurrences(paragraphs, referrer.Value).Where(s => !Same(s, block, paragraphs[block], referrer))),
                    ["refereeOccurrence"] = new JArray(Occurrences(paragraphs, referee.Value).Where(s => !Same(s, block, paragraphs[block], referee))),
                });
            }
        }

        var undefined = new JArray(PartyNames.Where(name => !defined.Contains(name))
            .SelectMany(name => Occurrences(paragraphs, name).Select(span => new JObject { ["text"] = name, ["span"] = span })));

        return Reply.Json(new JObject
        {
            ["ngWord"] = new JObject { ["lints"] = ngWords },
            ["unamiously"] = new JObject { ["inconsistencies"] = inconsistencies },
            ["oversight"] = new JObject { ["inconsistencies"] = new JArray() },
            ["referenceResolver"] = new JObject { ["definitions"] = definitions, ["undefinedReferrers"] = undefined },
        });
    }

    /// <summary>
    /// Each passive form (……される, ……られた, ……されて, ……されます, ……されない).
    /// </summary>
    private Reply CheckPassiveVoice(Call call)
    {
        var paragraphs = Paragraphs(call);
        if (paragraphs == null)
            return Reply.Error(400, "paragraphs is required");
        var lints = new JArray();
        for (var block = 0; block < paragraphs.Count; block++)
            foreach (Match match in Passive.Matches(paragraphs[block]))
                lints.Add(new JObject
                {
                    ["word"] = match.Value,
                    ["message"] = "受動態です。能動態で書けるか確かめてください。",
                    ["span"] = Span(paragraphs[block], block, match.Index, match.Length),
                });
        return Reply.Json(new JObject { ["lints"] = lints });
    }

    /// <summary>
    /// Each statute name no longer in force, with the name that replaced it.
    /// </summary>
    private Reply CheckLawName(Call call)
    {
        var paragraphs = Paragraphs(call);
        if (paragraphs == null)
            return Reply.Error(400, "paragraphs is required");
        var suggestions = new JArray();
        foreach (var (old, current) in RenamedStatutes)
            foreach (var span in Occurrences(paragraphs, old))
                suggestions.Add(new JObject
                {
                    ["original"] = old,
                    ["suggestion"] = current,
                    ["message"] = "「" + old + "」は現在「" + current + "」です。",
                    ["span"] = span,
                });
        return Reply.Json(new JObject { ["suggestions"] = suggestions });
    }

    /// <summary>
    /// Each word that official writing spells in kana, with the spelling to use.
    /// </summary>
    private Reply CheckYoujiyougo(Call call)
    {
        var paragraphs = Paragraphs(call);
        if (paragraphs == null)
            return Reply.Error(400, "paragraphs is required");
        var lints = new JArray();
        foreach (var (word, kana) in KanaWords)
            foreach (var span in Occurrences(paragraphs, word))
                lints.Add(new JObject
                {
                    ["name"] = "youjiyougo",
                    ["span"] = span,
                    ["level"] = new JObject { ["type"] = "Warning" },
                    ["message"] = "「" + word + "」は「" + kana + "」と書きます。",
                    ["word"] = word,
                });
        return Reply.Json(new JObject { ["youjiyougo"] = new JObject { ["lints"] = lints } });
    }

    /// <summary>
    /// Replaces the session's rules by those with an id and a "from".
    /// </summary>
    private Reply RegisterNotationRules(Call call)
    {
        if (call.Json["rules"] is not JArray rules)
            return Reply.Json(new JObject { ["status"] = "error", ["message"] = "rules is required" }, 400);
        var taken = rules.OfType<JObject>()
            .Where(rule => !string.IsNullOrEmpty(rule.Value<string>("id")) && !string.IsNullOrEmpty(rule.Value<string>("from")))
            .ToList();
        lock (_notationSessionId)
            _notationRules = taken;
        return Reply.Json(new JObject
        {
            ["status"] = "ok",
            ["serverSessionId"] = _notationSessionId,
            ["registeredRuleIds"] = new JArray(taken.Select(rule => rule.Value<string>("id"))),
        });
    }

    /// <summary>
    /// Each occurrence of a registered rule's "from" in the texts (spans: text index and Unicode
    /// scalar values).
    /// </summary>
    private Reply CheckNotation(Call call)
    {
        var texts = (call.Json["texts"] as JArray)?.Select(p => p.Type == JTokenType.String ? (string)p! : string.Empty).ToList();
        if (texts == null)
            return Reply.Error(400, "texts is required");
        List<JObject> rules;
        lock (_notationSessionId)
            rules = _notationRules;
        var matches = new JArray();
        foreach (var rule in rules)
            foreach (var span in Occurrences(texts, rule.Value<string>("from")!))
                matches.Add(new JObject
                {
                    ["id"] = rule["id"],
                    ["span"] = span,
                    ["from"] = rule["from"],
                    ["to"] = rule["to"],
                    ["message"] = rule["message"],
                });
        return Reply.Json(new JObject { ["serverSessionId"] = _notationSessionId, ["matches"] = matches });
    }

    private static List<string>? Paragraphs(Call call)
        => (call.Json["paragraphs"] as JArray)?.Select(p => p.Type == JTokenType.String ? (string)p! : string.Empty).ToList();

    private static IEnumerable<JObject> Occurrences(IReadOnlyList<string> paragraphs, string word)
    {
        for (var block = 0; block < paragraphs.Count; block++)
            for (var at = paragraphs[block].IndexOf(word, StringComparison.Ordinal); at >= 0; at = paragraphs[block].IndexOf(word, at + word.Length, StringComparison.Ordinal))
                yield return Span(paragraphs[block], block, at, word.Length);
    }

    private static bool Same(JObject span, int block, string paragraph, Group group)
        => span.Value<int>("block") == block && span.Value<int>("start") == ScalarCount(paragraph, group.Index);

    private static JObject Span(string paragraph, int block, int index, int length) => new()
    {
        ["block"] = block,
        ["start"] = ScalarCount(paragraph, index),
        ["end"] = ScalarCount(paragraph, index + length),
    };

    private static JObject? OwnBranch(string text, JObject paragraph)
    {
        var match = OwnLabel.Match(text);
        if (match.Success)
        {
            if (match.Groups["jou"].Success)
                return Stage(match.Groups["jou"].Value, match.Groups["jb"].Success ? match.Groups["jb"].Value : null, isJou: true);
            return Stage(match.Groups["kou"].Success ? match.Groups["kou"].Value : match.Groups["gou"].Value, null, isJou: false);
        }

        var listValue = paragraph.Value<int?>("listValue");
        return listValue == null
            ? null
            : new JObject
            {
                ["number"] = new JObject { ["text"] = paragraph.Value<string>("listLabel") ?? listValue.Value.ToString(CultureInfo.InvariantCulture), ["num"] = listValue.Value },
                ["isJou"] = false,
            };
    }

    private static JObject Stage(string number, string? branch, bool isJou)
    {
        var stage = new JObject
        {
            ["number"] = new JObject { ["text"] = number, ["num"] = ToNumber(number) },
            ["isJou"] = isJou,
        };
        if (branch != null)
            stage["branch"] = new JObject { ["text"] = branch, ["num"] = ToNumber(branch) };
        return stage;
    }

    private static JObject Label(string number, string? branch) => new()
    {
        ["prefix"] = "第",
        ["numType"] = TypeOf(number),
        ["branchType"] = branch == null ? TypeOf(number) : TypeOf(branch),
    };

    private static string TypeOf(string number)
        => number[0] is >= '0' and <= '9' ? "hankaku" : number[0] is >= '０' and <= '９' ? "zenkaku" : "kanji";

    /// <summary>
    /// Two numberings are the same when each stage has the same number and branch values.
    /// </summary>
    private static bool SameNumbering(JObject a, JObject? b)
    {
        if (b == null)
            return false;
        foreach (var stage in new[] { "jou", "kou", "gou" })
        {
            var left = a[stage] as JObject;
            var right = b[stage] as JObject;
            if (left == null != (right == null))
                return false;
            if (left == null)
                continue;
            if (left["number"]?.Value<int?>("num") != right!["number"]?.Value<int?>("num")
                || left["branch"]?.Value<int?>("num") != right["branch"]?.Value<int?>("num"))
                return false;
        }
        return true;
    }

    private static string ReferenceText(JObject numbering, JObject? information)
    {
        var text = new StringBuilder();
        foreach (var (stage, unit) in new[] { ("jou", "条"), ("kou", "項"), ("gou", "号") })
        {
            if (numbering[stage] is not JObject value)
                continue;
            var label = information?[stage] as JObject;
            text.Append(label?.Value<string>("prefix") ?? "第")
                .Append(Write(value["number"]?.Value<int?>("num") ?? 0, label?.Value<string>("numType")))
                .Append(unit);
            if (value["branch"] is JObject branch)
                text.Append('の').Append(Write(branch.Value<int?>("num") ?? 0, label?.Value<string>("branchType")));
        }
        return text.ToString();
    }

    /// <summary>
    /// A number in a label style: hankaku 12, zenkaku １２, kanji 十二.
    /// </summary>
    private static string Write(int value, string? type)
    {
        var digits = value.ToString(CultureInfo.InvariantCulture);
        switch (type)
        {
            case "zenkaku":
                return new string(digits.Select(c => (char)(c - '0' + '０')).ToArray());
            case "kanji" when value < 10000:
                if (value == 0) return "〇";
                var text = new StringBuilder();
                foreach (var (unit, name) in new[] { (1000, "千"), (100, "百"), (10, "十") })
                {
                    var count = value / unit;
                    value %= unit;
                    if (count > 0) text.Append(count > 1 ? "一二三四五六七八九"[count - 1].ToString() : string.Empty).Append(name);
                }
                if (value > 0) text.Append("一二三四五六七八九"[value - 1]);
                return text.ToString();
            default:
                return digits;
        }
    }

    /// <summary>
    /// The value of a number written in ASCII or full-width digits or in kanji (三, 十二, 百五).
    /// </summary>
    internal static int ToNumber(string text)
    {
        var digits = new string(text.Select(c => c is >= '０' and <= '９' ? (char)(c - '０' + '0') : c).ToArray());
        if (int.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out var value))
            return value;

        const string units = "〇一二三四五六七八九";
        int total = 0, current = 0;
        foreach (var c in text)
        {
            var digit = units.IndexOf(c);
            if (digit >= 0)
            {
                current = current * 10 + digit;
                continue;
            }
            var multiplier = c switch { '十' => 10, '百' => 100, '千' => 1000, _ => 1 };
            total += (current == 0 ? 1 : current) * multiplier;
            current = 0;
        }
        return total + current;
    }

    private static int ScalarCount(string text, int utf16Length)
    {
        var count = 0;
        for (var i = 0; i < utf16Length; i++, count++)
            if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                i++;
        return count;
    }

    private static string Hash(string text)
    {
        using var sha1 = SHA1.Create();
        return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(text)).Take(4).Select(b => b.ToString("X2")));
    }
}
