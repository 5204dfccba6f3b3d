using System.Drawing;
using System.Threading.Tasks;

namespace Elsa.Forms.OverlayForm;

/// <summary>
/// 描画可能なオブジェクトを表すインターフェース
/// </summary>
public interface IDrawable
{
    /// <summary>
    /// Each drawable carries a Ulid Id, and DrawAsync receives the Graphics to draw on.
    /// </summary>
    Ulid Id { get; }

    /// <summary>
    /// 描画可能なオブジェクトを初期化する
    /// </summary>
    Task InitializeAsync();

    /// <summary>
    /// 描画可能なオブジェクトを描画する
    /// </summary>
    Task DrawAsync(Graphics graphics);
}
