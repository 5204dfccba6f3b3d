/*
 * Declares a disposable service that applies a read-only list of indent settings items
 * asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elsa.Forms.Messages;

namespace Elsa.Services.IndentFormatterService;

/// <summary>
/// 段落番号・インデント整形用のサービスインターフェース
/// </summary>
public interface IIndentFormatterService : IDisposable
{
    Task ApplyIndentSettingsAsync(IReadOnlyList<ApplyIndentSettingsItem> items);
}
