/*
 * Groups InconsistentItem entries under a string Key, converted from protobuf with each item's
 * spans resolved through the paragraph resolver.
 */
namespace Elsa.Services.LintService;

public class Inconsistency
{
    /// <summary>
    /// Null items become an empty list and a null key an empty string.
    /// </summary>
    public Inconsistency(List<InconsistentItem> items, string key)
    {
        Items = items ?? [];
        Key = key ?? string.Empty;
    }

    public List<InconsistentItem> Items { get; set; }
    public string Key { get; set; }

    public static Inconsistency FromProto(Protos.NorsadexLinter.CheckOutput.Types.Inconsistency ProtoInconsistency, Func<int, string> paragraphResolver)
    {
        if (ProtoInconsistency == null)
        {
            throw new ArgumentNullException(nameof(ProtoInconsistency));
        }

        var items = ProtoInconsistency.Items.Select(i => InconsistentItem.FromProto(i, paragraphResolver)).ToList();
        return new Inconsistency(items, ProtoInconsistency.Key ?? string.Empty);
    }
}
