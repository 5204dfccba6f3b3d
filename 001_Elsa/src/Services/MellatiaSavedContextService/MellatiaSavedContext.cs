using System;

namespace Elsa.Services.MellatiaSavedContextService;

/// <summary>
/// The Mellatia project and document a Word window's document was saved to, and when that link
/// was made.
/// </summary>
public sealed record MellatiaSavedContext(string ProjectId, string DocumentId, DateTime CreatedAt);
