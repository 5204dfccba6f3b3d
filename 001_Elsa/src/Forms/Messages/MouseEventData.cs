/*
 * Holds one mouse event's type, element id, X, Y and button as plain settable properties; unlike
 * the message classes beside it, it carries no data-contract attributes.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Elsa.Forms.Messages
{
    [ExcludeFromCodeCoverage]
    public class MouseEventData
    {
        public MouseEventData(string type, string elementId, int x, int y, int button)
        {
            this.Type = type;
            this.ElementId = elementId;
            this.X = x;
            this.Y = y;
            this.Button = button;
        }

        public string Type { get; set; }

        public string ElementId { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        public int Button { get; set; }
    }
}
