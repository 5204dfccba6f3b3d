using System.Collections.Generic;
using Microsoft.Office.Interop.Word;

namespace Elsa.Services.MellatiaSavedContextLoader;

/// <summary>
/// projectIds is a List of nullable strings, so entries may be null.
/// </summary>
public interface IMellatiaSavedContextLoader
{
    /// <summary>
    /// ドキュメントの CustomXml から保存済み文脈をロードする。
    /// </summary>
    /// <param name="doc">ロード対象の Word ドキュメント</param>
    /// <param name="projectIds">サーバーから取得したプロジェクトIDリスト</param>
    void LoadMellatiaSavedContextFromCustomXml(Document doc, List<string?> projectIds);

}
