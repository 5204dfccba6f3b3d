namespace Elsa.Protos.NorsadexLinter;

/// <summary>
/// Linter wire message: the result of one check, one section per kind of finding. The nested
/// messages sit in Types, where the mappers in Services/LintService name them.
/// </summary>
public class CheckOutput
{
    public Types.NgWordOutput? NgWord { get; set; }

    /// <summary>
    /// Unamiously and Oversight share one output shape: groups of texts that should agree.
    /// </summary>
    public Types.InconsistencyOutput? Unamiously { get; set; }

    public Types.InconsistencyOutput? Oversight { get; set; }

    public Types.ReferenceResolverOutput? ReferenceResolver { get; set; }

    public static class Types
    {
        public class NgWordOutput
        {
            /// <summary>
            /// Every list starts empty, so it is null only if assigned null.
            /// </summary>
            public List<LintResult> Lints { get; set; } = [];
        }

        public class LintResult
        {
            public string Name { get; set; } = string.Empty;

            public Span? Span { get; set; }

            /// <summary>
            /// Inside LintResult, Types resolves to LintResult.Types, which shadows the outer
            /// Types, so this is LintResult.Types.Level.
            /// </summary>
            public Types.Level Level { get; set; }

            public string Message { get; set; } = string.Empty;

            public static class Types
            {
                public enum Level
                {
                    /// <summary>
                    /// Error is the enum's zero value, so a LintResult whose Level was never set
                    /// reads as Error.
                    /// </summary>
                    Error,
                    Warning,
                    Info,
                }
            }
        }

        public class InconsistencyOutput
        {
            public List<Inconsistency> Inconsistencies { get; set; } = [];
        }

        public class Inconsistency
        {
            public List<InconsistentItem> Items { get; set; } = [];

            public string Key { get; set; } = string.Empty;
        }

        public class InconsistentItem
        {
            public string Text { get; set; } = string.Empty;

            /// <summary>
            /// One text can occur at several places, hence a list of spans.
            /// </summary>
            public List<Span> Spans { get; set; } = [];
        }

        public class ReferenceResolverOutput
        {
            /// <summary>
            /// Here Types means ReferenceResolverOutput.Types, the nearest enclosing one.
            /// </summary>
            public List<Types.Definition> Definitions { get; set; } = [];

            public List<Types.UndefinedReferrer> UndefinedReferrers { get; set; } = [];

            public static class Types
            {
                public class Definition
                {
                    /// <summary>
                    /// Here Types is Definition.Types. Referrer and Referee are nullable, while
                    /// both occurrence lists start empty.
                    /// </summary>
                    public Types.Referrer? Referrer { get; set; }

                    public Types.Referee? Referee { get; set; }

                    public List<Span> ReferrerOccurrence { get; set; } = [];

                    public List<Span> RefereeOccurrence { get; set; } = [];

                    public static class Types
                    {
                        public class Referrer
                        {
                            public string Text { get; set; } = string.Empty;

                            public Span? Span { get; set; }
                        }

                        public class Referee
                        {
                            public string Text { get; set; } = string.Empty;

                            public Span? Span { get; set; }
                        }
                    }
                }

                public class UndefinedReferrer
                {
                    public string Text { get; set; } = string.Empty;

                    public Span? Span { get; set; }
                }
            }
        }
    }
}
