using System.IO;
using Elsa.Services.AppAdaptor;
using Xunit;

namespace Elsa.Tests.Host;

using Word = Microsoft.Office.Interop.Word;

/// <summary>
/// The add-in finds the Word window it works on through AppAdaptor, as every ribbon button does.
/// </summary>
public class AppAdaptorTests
{
    [Fact]
    public void TryGetActiveWindow_IsTheOpenDocumentsWindow_AndNullOnceItCloses()
    {
        string path = Path.Combine(TemporaryHome.Root, "adaptor.txt");
        File.WriteAllText(path, "Article 1\n");
        Word.Application word = new Word.Application();
        var adaptor = new AppAdaptor(word);
        Word.Document document = word.Documents.Open(path);

        Word.Window? window = adaptor.TryGetActiveWindow();

        Assert.NotNull(window);
        Assert.Equal(document.ActiveWindow.Hwnd, window!.Hwnd);
        document.Close();
        Assert.Null(adaptor.TryGetActiveWindow());
    }
}
