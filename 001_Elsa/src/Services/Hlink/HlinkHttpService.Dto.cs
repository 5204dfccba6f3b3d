/*
 * Declares the JSON shapes of the parse endpoint's reply, mapped by Newtonsoft attributes onto
 * nullable properties so any absent key deserializes as null. A reply holds results, each result
 * holds paragraphs, and a paragraph carries either a text block or a cell group of rows and cells;
 * both text blocks and cells hold link lists. HlinkHttpService deserializes these objects once and
 * converts them into the plugin model, replacing most nulls with defaults.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elsa.Services.Hlink
{
    /// <summary>
    /// POST /api/hlink/parse レスポンスの外部 DTO
    /// </summary>
    internal class HlinkParseResponseDto
    {
        /// <summary>
        /// Only the value "01" counts as success in the service; any other value, or a null Result,
        /// makes Parse return null.
        /// </summary>
        [JsonProperty("status")]
        public string? Status { get; set; }

        [JsonProperty("result")]
        public List<HlinkResultDto>? Result { get; set; }

        /// <summary>
        /// Logged as the failure reason when Status is not the accepted value.
        /// </summary>
        [JsonProperty("message")]
        public string? Message { get; set; }
    }

    internal class HlinkResultDto
    {
        [JsonProperty("paragraphs")]
        public List<HlinkParagraphDto>? Paragraphs { get; set; }
    }

    /// <summary>
    /// Acts as a union: ConvertParagraph checks Text first, so CellGroup is ignored when both are
    /// present, and a paragraph with neither becomes Unknown.
    /// </summary>
    internal class HlinkParagraphDto
    {
        [JsonProperty("Text")]
        public HlinkTextParagraphDto? Text { get; set; }

        [JsonProperty("CellGroup")]
        public HlinkCellGroupDto? CellGroup { get; set; }
    }

    internal class HlinkTextParagraphDto
    {
        [JsonProperty("poskey")]
        public string? Poskey { get; set; }

        [JsonProperty("text")]
        public string? Text { get; set; }

        /// <summary>
        /// Numeric fields are nullable longs; the converter substitutes 0 when absent and casts to
        /// ulong.
        /// </summary>
        [JsonProperty("offset")]
        public long? Offset { get; set; }

        [JsonProperty("link_info_list")]
        public List<HlinkLinkDto>? LinkInfoList { get; set; }
    }

    internal class HlinkCellGroupDto
    {
        [JsonProperty("poskey")]
        public string? Poskey { get; set; }

        [JsonProperty("tr_list")]
        public List<HlinkTrDto>? TrList { get; set; }
    }

    internal class HlinkTrDto
    {
        /// <summary>
        /// Only the exact string "Header" marks a header row; null or any other text becomes a data
        /// row.
        /// </summary>
        [JsonProperty("cell_type")]
        public string? CellType { get; set; }

        [JsonProperty("cell_list")]
        public List<HlinkCellDto>? CellList { get; set; }
    }

    internal class HlinkCellDto
    {
        [JsonProperty("text")]
        public string? Text { get; set; }

        [JsonProperty("link_info_list")]
        public List<HlinkLinkDto>? LinkInfoList { get; set; }

        [JsonProperty("offset")]
        public long? Offset { get; set; }

        [JsonProperty("column_no")]
        public long? ColumnNo { get; set; }

        [JsonProperty("rowspan")]
        public long? Rowspan { get; set; }

        [JsonProperty("colspan")]
        public long? Colspan { get; set; }
    }

    internal class HlinkLinkDto
    {
        /// <summary>
        /// Matched case-sensitively against a fixed set of names; unrecognised or null values map
        /// to LinkType.Unknown.
        /// </summary>
        [JsonProperty("link_type")]
        public string? LinkType { get; set; }

        [JsonProperty("offset")]
        public long? Offset { get; set; }

        [JsonProperty("length")]
        public long? Length { get; set; }

        [JsonProperty("jtt_cd")]
        public string? JttCd { get; set; }

        [JsonProperty("hou_cd")]
        public string? HouCd { get; set; }

        [JsonProperty("hou_sbt_name")]
        public string? HouSbtName { get; set; }

        [JsonProperty("hou_name")]
        public string? HouName { get; set; }

        [JsonProperty("poskey_from")]
        public string? PoskeyFrom { get; set; }

        [JsonProperty("poskey_to")]
        public string? PoskeyTo { get; set; }

        [JsonProperty("delete_flg")]
        public bool? DeleteFlg { get; set; }

        /// <summary>
        /// Only "Yes" and "Likely" are recognised; null or any other text maps to
        /// FutekikakuType.No.
        /// </summary>
        [JsonProperty("futekikaku")]
        public string? Futekikaku { get; set; }

        [JsonProperty("hyo_keisyo")]
        public bool? HyoKeisyo { get; set; }

        [JsonProperty("index")]
        public long? Index { get; set; }

        /// <summary>
        /// Unlike the other numbers, this stays nullable after conversion, so an absent value
        /// remains distinguishable from 0.
        /// </summary>
        [JsonProperty("keisyo_link_index")]
        public long? KeisyoLinkIndex { get; set; }

        [JsonProperty("inyou_sys_kbn")]
        public string? InyouSysKbn { get; set; }

        /// <summary>
        /// When absent, the converted Link gets a null ErrorInfo rather than an empty one.
        /// </summary>
        [JsonProperty("error_info")]
        public HlinkErrorInfoDto? ErrorInfo { get; set; }
    }

    internal class HlinkErrorInfoDto
    {
        [JsonProperty("error_cd")]
        public string? ErrorCd { get; set; }

        [JsonProperty("error_message")]
        public string? ErrorMessage { get; set; }
    }
}
