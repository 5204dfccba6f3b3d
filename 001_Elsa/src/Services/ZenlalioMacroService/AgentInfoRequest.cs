namespace Elsa.Services.ZenlalioMacroService;

/// <summary>
/// An agent's details (for example a party's attorney). Text is kept as entered; an empty line is
/// left out.
/// </summary>
public sealed class AgentInfoRequest
{
    /// <summary>
    /// 事務所の所在地
    /// </summary>
    public string? Address { get; set; }

    /// <summary>
    /// 事務所名
    /// </summary>
    public string? OfficeName { get; set; }

    /// <summary>
    /// 電話番号
    /// </summary>
    public string? Phone { get; set; }

    /// <summary>
    /// ファクシミリ番号
    /// </summary>
    public string? Fax { get; set; }

    /// <summary>
    /// 肩書（例：原告訴訟代理人弁護士）
    /// </summary>
    public string? Title { get; set; }

    /// <summary>
    /// 氏名. Required.
    /// </summary>
    public string? Name { get; set; }
}
