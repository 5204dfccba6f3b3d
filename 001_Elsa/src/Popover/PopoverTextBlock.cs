/*
 * Holds popover text as an ordered list of lines, each a sequence of leaf texts that are plain
 * text or links, and turns it into WPF inlines. Callers build the content with the append methods,
 * which all work on the shared Lines list. RenderAsInlines then walks the lines and merges
 * neighbouring plain text into single runs. Each link becomes its own clickable run, and clicking
 * it asks the popover manager to open a popover for each of the link's parameters, anchored at the
 * containing window's top-left corner.
 */
#region Imports

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Elsa.Annotations;
using Elsa.Popover.Forms;
using Elsa.Services.HTMLRenderer;

#endregion

namespace Elsa.Popover
{
    [TrainingDataOrigin(TrainingDataOriginType.OwnCode)]
    [AILevel(AILevel.Written)]
    public class PopoverTextBlock
    {
        /// <summary>
        /// Order here is display order, and AddLeaf always appends to the last entry.
        /// </summary>
        public List<PopoverLine> Lines = new();

        public PopoverTextBlock()
        {
        }

        public PopoverTextBlock(PopoverLine line)
        {
            Lines.Add(line);
        }

        /// <summary>
        /// Keeps the caller's list itself rather than a copy, so later changes through either
        /// reference affect both.
        /// </summary>
        public PopoverTextBlock(List<PopoverLine> lines)
        {
            Lines = lines;
        }

        /// <summary>
        /// Appends to the current last line; on an empty block it first creates that line.
        /// </summary>
        public void AddLeaf(IPopoverLeafText leaf)
        {
            if (Lines.Count > 0)
                Lines[Lines.Count - 1].Add(leaf);
            else
            {
                PopoverLine line = new();
                line.Add(leaf);

                Lines.Add(line);
            }
        }

        /// <summary>
        /// Leaves added after this call go into the new empty line.
        /// </summary>
        public void NewLine()
        {
            Lines.Add(new PopoverLine());
        }

        public void AddLine(PopoverLine line)
        {
            Lines.Add(line);
        }

        /// <summary>
        /// Adds references to the other block's PopoverLine objects, so both blocks then share
        /// those same lines.
        /// </summary>
        public void AddBlock(PopoverTextBlock block)
        {
            Lines.AddRange(block.Lines);
        }

        /// <summary>
        /// Prepends to the first line, creating it with the leaf when the block has no lines.
        /// </summary>
        public void AddLeafToFront(IPopoverLeafText leaf)
        {
            if (Lines.Count > 0)
                Lines[0].Leaves.Insert(0, leaf);
            else
                AddLine(new PopoverLine(leaf));
        }

        public static IEnumerable<Inline> RenderAsInlines(PopoverTextBlock block, PopoverManager popoverManager,
                                                          PopoverTextBlockRendererService
                                                              popoverTextBlockRendererService,
                                                          FrameworkElement? parentElement = null) =>
            RenderAsInlines(block, null, popoverManager, popoverTextBlockRendererService, parentElement);

        /// <summary>
        /// This is a lazy iterator, so nothing runs until it is enumerated. For example, lines [A,
        /// link L] and [B] yield Run "A", link run L, then Run "\nB". The pending text is flushed
        /// just before each link so document order is kept.
        /// </summary>
        public static IEnumerable<Inline> RenderAsInlines(PopoverTextBlock block, string? heading,
                                                          PopoverManager popoverManager,
                                                          PopoverTextBlockRendererService
                                                              popoverTextBlockRendererService,
                                                          FrameworkElement? parentElement = null)
        {
            var texts = new StringBuilder();

            for (var i = 0; i < block.Lines.Count; i++)
            {
                PopoverLine line = block.Lines[i];

                foreach (IPopoverLeafText current in line.Leaves)
                {
                    switch (current)
                    {
                        case PopoverPlainText plainText:
                            // Line breaks are trimmed from the ends of each piece, so the
                            // separator appended between lines is where breaks come from.
                            texts.Append(plainText.Text.Trim('\n', '\r'));
                            break;
                        case PopoverLinkText linkText:
                        {
                            if (texts.Length > 0)
                            {
                                yield return new Run(texts.ToString());
                                texts.Clear();
                            }

                            yield return CreateLinkRun(linkText, heading, popoverManager,
                                                       popoverTextBlockRendererService, parentElement);
                            break;
                        }
                    }
                }

                // No separator after the last line, so the output never ends with an added break.
                if (i < block.Lines.Count - 1)
                    texts.Append('\n');
            }

            if (texts.Length > 0)
                yield return new Run(texts.ToString());
        }

        // ReSharper disable once SuggestBaseTypeForParameter
        private static Run CreateLinkRun(PopoverLinkText                 link,
                                         string?                         heading,
                                         PopoverManager                  manager,
                                         PopoverTextBlockRendererService rendererService,
                                         FrameworkElement?               parentElement)
        {
            PopoverLinkText                 linkText                        = link;
            PopoverManager                  popoverManager                  = manager;
            PopoverTextBlockRendererService popoverTextBlockRendererService = rendererService;

            var text = linkText.Text.Trim('\n');
            var run  = new Run(text);

            // A link whose text equals the heading is styled differently: bold, italic and red
            // instead of blue. It is still underlined and still clickable.
            if (heading != text)
            {
                run.Foreground         = Brushes.Blue;
                run.TextDecorations    = TextDecorations.Underline;
                run.Cursor             = Cursors.Hand;
            }
            else
            {
                run.FontStyle = FontStyles.Italic;
                run.FontWeight = FontWeights.Bold;
                run.Foreground = Brushes.Red;
                run.TextDecorations = TextDecorations.Underline;
                run.Cursor          = Cursors.Hand;
            }

            run.MouseLeftButtonDown += (sender, args) =>
            {
                // Prefers the window of the run's parent element and falls back to parentElement.
                // If neither gives a window, the anchor below lands at (0, 0).
                var window = sender switch
                {
                    Run { Parent: FrameworkElement parent } => Window.GetWindow(parent),
                    _ => parentElement is not null ? Window.GetWindow(parentElement) : null
                };

                var placement = PopoverPlacement.Above;

                // A new popover reuses the placement of the popover window the link sits in, and
                // defaults to Above elsewhere.
                if (window is PopoverWindow popoverWindow)
                    placement = popoverWindow.Placement;

                var popoverAnchor = new PointPopoverAnchor(new Point(window?.Left ?? 0, window?.Top ?? 0), placement);

                foreach (IPopoverParams popoverLink in linkText.Links)
                    popoverManager.NewPopover(popoverLink, popoverTextBlockRendererService, popoverAnchor);

                // Marks the click as handled so it does not continue bubbling to elements beneath
                // the run.
                args.Handled = true;
            };

            return run;
        }
    }
}
