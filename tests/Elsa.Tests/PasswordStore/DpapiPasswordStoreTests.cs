using System;
using System.IO;
using Elsa.Authentication.Storage;
using Xunit;

namespace Elsa.Tests.PasswordStore;

/// <summary>
/// Saved document passwords, looked up as the password-dialog watcher looks them up. The store's
/// file lies in the folder the uninstall test deletes, so the two don't run side by side.
/// </summary>
[Collection("User data folders")]
public class DpapiPasswordStoreTests
{
    /// <summary>
    /// Each document gets its own folder, and a Guid in its content makes every file's bytes
    /// unique.
    /// </summary>
    private static string NewDocument(string name, string content)
    {
        string folder = Path.Combine(TemporaryHome.Root, "docs-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, name);
        File.WriteAllText(path, content);
        return path;
    }

    [Fact]
    public void RenamedDocument_IsFoundThroughTheProbe()
    {
        IPasswordStore store = new DpapiPasswordStore();
        string original = NewDocument("Report.docx", "encrypted " + Guid.NewGuid());
        store.Upsert(original, DocumentPasswordKind.OpenPassword, "s3cret");
        string renamed = Path.Combine(Path.GetDirectoryName(original)!, "Report final.docx");
        File.Move(original, renamed);

        Assert.Equal("s3cret", store.Get(renamed, DocumentPasswordKind.OpenPassword));
        // The password was saved under OpenPassword only, so the other kind finds nothing.
        Assert.Null(store.Get(renamed, DocumentPasswordKind.WordProtection));
    }

    [Fact]
    public void RecordWhoseFileIsGone_IsNotMatched()
    {
        IPasswordStore store = new DpapiPasswordStore();
        string path = NewDocument("Gone.docx", "encrypted " + Guid.NewGuid());
        store.Upsert(path, DocumentPasswordKind.OpenPassword, "s3cret");
        string other = Path.Combine(Path.GetDirectoryName(path)!, "Other.docx");
        File.WriteAllText(other, "another document");
        File.Delete(path);

        // Once the file is gone, its record matches neither its own path nor another file in the
        // same folder.
        Assert.Null(store.Get(path, DocumentPasswordKind.OpenPassword));
        Assert.Null(store.Get(other, DocumentPasswordKind.OpenPassword));
    }

    [Fact]
    public void SavedPassword_SurvivesARestart_AndInvalidateRemovesIt()
    {
        string path = NewDocument("Kept.docx", "encrypted " + Guid.NewGuid());
        new DpapiPasswordStore().Upsert(path, DocumentPasswordKind.WordProtection, "first");
        // A second Upsert for the same path and kind, from a separate instance, replaces the first
        // and doesn't add a record.
        new DpapiPasswordStore().Upsert(path, DocumentPasswordKind.WordProtection, "second");

        IPasswordStore restarted = new DpapiPasswordStore();
        Assert.Equal("second", restarted.Get(path, DocumentPasswordKind.WordProtection));
        Assert.Single(restarted.ListRecords(), r => r.FilePath == path);

        restarted.Invalidate(path, DocumentPasswordKind.WordProtection);
        // A new instance confirms the removal was persisted, not only dropped from memory.
        Assert.Null(new DpapiPasswordStore().Get(path, DocumentPasswordKind.WordProtection));
    }
}
