/*
 * Declares Word macro helpers: parsing and formatting dates, normalizing single-character input,
 * and commands on a Word Application that change formats, insert dates, parties, agent, property
 * and interest text, and apply numbering, indent, clause and finalize settings.
 */
using System;
using Microsoft.Office.Interop.Word;

namespace Elsa.Services.ZenlalioMacroService;

public interface IZenlalioMacroService
{
    /// <summary>
    /// Input may be null; today is supplied by the caller as the reference date for parsing.
    /// </summary>
    DateTime ParseFlexibleDate(string? input, DateTime today);
    /// <summary>
    /// Combines a format kind with flags for wide digits, weekday and holiday into one date text.
    /// </summary>
    string BuildDateText(
        DateTime date,
        ZenlalioDateFormatKind formatKind,
        bool useWideDigits,
        bool includeWeekday,
        bool includeHoliday);
    string NormalizeSingleCharacterInput(string? input);

    void ApplyFormatChange(Application application, FormatChangeRequest request);
    /// <summary>
    /// InsertDate takes now, while InsertInterestCalculation and BuildInterestCalculationText take
    /// today, so the caller supplies the time.
    /// </summary>
    void InsertDate(Application application, DateInsertRequest request, DateTime now);
    void InsertFullWidthSingleCharacter(
        Application application,
        FullWidthSingleCharacterRequest request);
    void InsertNaturalPersonParty(Application application, NaturalPersonPartyRequest request);
    void InsertCorporateParty(Application application, CorporatePartyRequest request);
    void InsertAgentInfo(Application application, AgentInfoRequest request);
    void InsertPropertyInfo(Application application, PropertyInfoRequest request);
    void InsertInterestCalculation(Application application, InterestCalculationRequest request, DateTime today);
    /// <summary>
    /// Builds interest calculation text from the request and today without a Word Application,
    /// unlike InsertInterestCalculation.
    /// </summary>
    string BuildInterestCalculationText(InterestCalculationRequest request, DateTime today);
    /// <summary>
    /// The useThreeCharRank flag is shared with ConfigureNumberingRanks, ApplyRankInput and
    /// RepairNumberingRanks.
    /// </summary>
    void ApplyPostNumberingSettings(Application application, PostNumberingSettingsRequest request, bool useThreeCharRank);
    void ApplyContractIndentSettings(Application application, ContractIndentSettingsRequest request);
    void FinalizeDocument(Application application, FinalizeSettingsRequest request);
    void RepairArticleNumbers(Application application, ArticleNumberRepairRequest request);
    void ApplyContractClauseInput(Application application, bool reverse);
    /// <summary>
    /// Returns a bool, unlike every other command here that takes an Application.
    /// </summary>
    bool DeleteLineBreaksInSelection(Application application);
    void DisableTrackFormatting(Application application);
    void ConfigureNumberingRanks(Application application, bool useThreeCharRank);
    void ApplyRankInput(Application application, int rank, bool rewrite, bool useThreeCharRank);
    void RepairNumberingRanks(Application application, bool useThreeCharRank);
}

/// <summary>
/// Gregorian is declared first, so default(ZenlalioDateFormatKind) is Gregorian.
/// </summary>
public enum ZenlalioDateFormatKind
{
    Gregorian,
    Reiwa,
    GregorianWithEra,
    ReiwaWithGregorian,
}
