using System;

namespace WordHost
{
    /// <summary>
    /// One ribbon callback to call, as written on the command line: <c>Callback</c>,
    /// <c>Callback:controlId</c>, and either with <c>=true</c> or <c>=false</c> for a toggle's pressed state.
    /// </summary>
    public sealed class RibbonCall
    {
        public RibbonCall(string callback, string? controlId, bool? pressed)
        {
            Callback = callback;
            ControlId = controlId;
            Pressed = pressed;
        }

        public string Callback { get; }

        /// <summary>The control's id, or null for the first control in the ribbon XML that names the callback.</summary>
        public string? ControlId { get; }

        /// <summary>A toggle's new state, or null for the opposite of its current one.</summary>
        public bool? Pressed { get; }

        public static RibbonCall Parse(string text)
        {
            bool? pressed = null;
            var equals = text.LastIndexOf('=');
            if (equals >= 0)
            {
                var value = text.Substring(equals + 1);
                if (!bool.TryParse(value, out var parsed))
                    throw new FormatException($"\"{text}\": the pressed state after '=' must be true or false.");
                pressed = parsed;
                text = text.Substring(0, equals);
            }

            string? controlId = null;
            var colon = text.IndexOf(':');
            if (colon >= 0)
            {
                controlId = text.Substring(colon + 1);
                text = text.Substring(0, colon);
                if (controlId.Length == 0) throw new FormatException($"\"{text}:\": the control id after ':' is empty.");
            }

            if (text.Length == 0) throw new FormatException("A callback name is empty.");
            return new RibbonCall(text, controlId, pressed);
        }
    }
}
