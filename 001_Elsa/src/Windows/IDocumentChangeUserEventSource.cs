/*
 * Exposes a disposable source whose UserEvent stream emits Unit values.
 */
using R3;
using System;

namespace Elsa.Windows;

/// <summary>
/// ユーザーが文章を変更しようとした
/// </summary>
public interface IDocumentChangeUserEventSource : IDisposable
{
    Observable<Unit> UserEvent { get; }
}
