using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Office.Tools;
using Word = Microsoft.Office.Interop.Word;
using WinForms = System.Windows.Forms;

namespace WordHost
{
    /// <summary>
    /// Word's part in running the add-in, and no more: Word with a document open, the add-in started as
    /// the VSTO runtime starts it, its ribbon loaded from <c>GetCustomUI</c>, and ribbon callbacks called by
    /// name as Office calls them when the user clicks, with the ribbon re-read after each
    /// <c>InvalidateControl</c>. Everything it sees goes to <see cref="Output"/>.
    /// </summary>
    public sealed class AddInHost
    {
        /// <summary>The add-in's class: Elsa's ThisAddIn, looked up by name so that this host builds without it.</summary>
        public const string AddInTypeName = "Elsa.ThisAddIn, Elsa";

        /// <summary>The ribbon id Word passes to GetCustomUI for a document window.</summary>
        public const string WordRibbonId = "Microsoft.Word.Document";

        /// <summary>The interface id of Office's IRibbonExtensibility, the service Office asks an add-in for.</summary>
        private static readonly Guid RibbonExtensibility = new Guid("000C0396-0000-0000-C000-000000000046");

        private static readonly XNamespace CustomUI = "http://schemas.microsoft.com/office/2009/07/customui";

        private readonly ConcurrentQueue<string> _invalidated = new ConcurrentQueue<string>();
        private OfficeRibbonObjects? _ribbonObjects;
        private object? _ribbonUI;

        public AddInHost(TextWriter output)
        {
            Output = output;
        }

        public TextWriter Output { get; }

        public Word.Application? Word { get; private set; }

        public AddInBase? AddIn { get; private set; }

        /// <summary>The add-in's ribbon object (what CreateRibbonExtensibilityObject returned).</summary>
        public object? Ribbon { get; private set; }

        /// <summary>The XML GetCustomUI returned.</summary>
        public XDocument? RibbonXml { get; private set; }

        /// <summary>Callbacks that threw or could not be called, and callbacks the XML names that the ribbon lacks.</summary>
        public int Failures { get; private set; }

        /// <summary>Starts Word and opens <paramref name="path"/> in it.</summary>
        public void OpenDocument(string path)
        {
            Word = new Word.Application();
            var document = Word.Documents.Open(Path.GetFullPath(path));
            Output.WriteLine($"Word: opened {document.FullName} ({document.Paragraphs.Count} paragraphs)");
        }

        /// <summary>Creates the add-in and raises its start-up, as the VSTO runtime does when Word loads it.</summary>
        public void StartAddIn(Type addInType)
        {
            if (Word == null) throw new InvalidOperationException("Word is not running.");
            if (!typeof(AddInBase).IsAssignableFrom(addInType))
                throw new HostException($"{addInType.FullName} does not derive from {typeof(AddInBase).FullName}.");
            AddIn = (AddInBase)Activator.CreateInstance(addInType, nonPublic: true);
            Output.WriteLine($"VSTO: created {addInType.FullName}, raising Startup");
            AddIn.Start(Word);
            Output.WriteLine("VSTO: Startup done");
        }

        /// <summary>
        /// Asks the add-in for its ribbon, reads the ribbon XML from GetCustomUI, reports every callback
        /// it names that the ribbon object lacks, and calls its onLoad with an IRibbonUI.
        /// </summary>
        public void LoadRibbon()
        {
            if (AddIn == null) throw new InvalidOperationException("The add-in is not started.");
            Ribbon = AddIn.RequestService(RibbonExtensibility)
                     ?? throw new HostException("The add-in returned no ribbon object (CreateRibbonExtensibilityObject).");
            var extensibility = Ribbon.GetType().GetInterface("Microsoft.Office.Core.IRibbonExtensibility")
                                ?? throw new HostException($"The ribbon object ({Ribbon.GetType().FullName}) does not implement IRibbonExtensibility.");
            var xml = (string?)Unwrap(() => extensibility.GetMethod("GetCustomUI")!.Invoke(Ribbon, new object[] { WordRibbonId }));
            if (string.IsNullOrEmpty(xml)) throw new HostException("GetCustomUI returned no ribbon XML.");
            RibbonXml = XDocument.Parse(xml);
            if (RibbonXml.Root!.Name != CustomUI + "customUI")
                throw new HostException($"The ribbon XML's root is {RibbonXml.Root.Name}, not customUI of {CustomUI}.");

            var callbacks = RibbonXml.Descendants().SelectMany(e => e.Attributes()).Where(IsCallback).Select(a => a.Value).Distinct().ToList();
            var controls = RibbonXml.Descendants().Count(e => e.Attribute("id") != null);
            Output.WriteLine($"Office: GetCustomUI(\"{WordRibbonId}\") returned {xml!.Length} characters: {controls} controls, {callbacks.Count} callbacks");
            foreach (var missing in callbacks.Where(c => FindMethods(c).Length == 0))
            {
                Failures++;
                Output.WriteLine($"Office: the ribbon XML names the callback {missing}, which the ribbon object does not have");
            }

            _ribbonObjects = new OfficeRibbonObjects(extensibility.Assembly);
            _ribbonUI = _ribbonObjects.CreateRibbonUI(id => _invalidated.Enqueue(id));
            var onLoad = RibbonXml.Root.Attribute("onLoad")?.Value;
            if (onLoad != null)
            {
                Invoke(onLoad, null, null);
                Output.WriteLine($"Office: {onLoad}(IRibbonUI) -> done");
            }
            DrainInvalidations();
        }

        /// <summary>
        /// Calls the ribbon callback <paramref name="call"/> names, as Office does when the user uses its
        /// control: the control is the one of the given id, or else the first in the ribbon XML that names
        /// the callback; a toggle's pressed argument is the given one, or else the opposite of what its
        /// getPressed says. Returns what the callback returned (printed too).
        /// </summary>
        public object? Call(RibbonCall call)
        {
            if (Ribbon == null || RibbonXml == null) throw new InvalidOperationException("The ribbon is not loaded.");
            var element = call.ControlId != null
                ? ControlElements(call.ControlId).FirstOrDefault()
                : RibbonXml.Descendants().FirstOrDefault(e => e.Attributes().Any(a => IsCallback(a) && a.Value == call.Callback));
            var id = call.ControlId ?? element?.Attribute("id")?.Value ?? element?.Attribute("idMso")?.Value ?? string.Empty;
            if (element == null)
                Output.WriteLine($"Office: no control {(call.ControlId != null ? "\"" + id + "\" " : "")}in the ribbon XML names {call.Callback}; calling it anyway");
            var control = _ribbonObjects!.CreateControl(id, element?.Attribute("tag")?.Value ?? string.Empty);

            var pressed = call.Pressed;
            if (pressed == null && FindMethods(call.Callback).Any(m => m.GetParameters().Any(p => p.ParameterType == typeof(bool))))
            {
                // A click on a toggle button or check box passes its new state.
                var getPressed = element?.Attribute("getPressed")?.Value;
                pressed = getPressed == null || !(Invoke(getPressed, control, null) is true);
            }

            var shown = pressed == null ? id : $"{id}, {(pressed.Value ? "true" : "false")}";
            object? result;
            try
            {
                result = Invoke(call.Callback, control, pressed);
            }
            catch (HostException e)
            {
                Failures++;
                Output.WriteLine($"Office: {call.Callback}({shown}) failed: {e.Message}");
                DrainInvalidations();
                return null;
            }
            var done = FindMethods(call.Callback).All(m => m.ReturnType == typeof(void));
            Output.WriteLine($"Office: {call.Callback}({shown}) -> {(done ? "done" : Format(result))}");
            DrainInvalidations();
            return result;
        }

        /// <summary>
        /// Runs Word's message loop: at least <paramref name="minimum"/>, then until the open windows and
        /// the ribbon have not changed for <paramref name="quiet"/>, at most <paramref name="maximum"/>.
        /// </summary>
        public void Pump(TimeSpan minimum, TimeSpan quiet, TimeSpan maximum)
        {
            var clock = Stopwatch.StartNew();
            var lastChange = TimeSpan.Zero;
            var windows = OpenWindows();
            while (clock.Elapsed < maximum)
            {
                WinForms.Application.DoEvents();
                if (DrainInvalidations() > 0) lastChange = clock.Elapsed;
                var now = OpenWindows();
                if (now != windows)
                {
                    windows = now;
                    lastChange = clock.Elapsed;
                }
                if (clock.Elapsed >= minimum && clock.Elapsed - lastChange >= quiet) break;
                Thread.Sleep(20);
            }
        }

        /// <summary>The open windows (Word's and the add-in's), one a line, marked when hidden.</summary>
        public string OpenWindows() => string.Join(Environment.NewLine,
            WinForms.Application.OpenForms.Cast<WinForms.Form>().Select(f => $"\"{f.Text}\" ({f.GetType().FullName}{(f.Visible ? "" : ", hidden")})"));

        /// <summary>Raises the add-in's shut-down as the VSTO runtime does when Word unloads it, then closes Word.</summary>
        public void Stop()
        {
            if (AddIn != null)
            {
                Output.WriteLine("VSTO: raising Shutdown");
                AddIn.Stop();
                Output.WriteLine("VSTO: Shutdown done");
                AddIn = null;
            }
            if (Word != null)
            {
                Word.Quit();
                Word = null;
                Output.WriteLine("Word: closed");
            }
        }

        /// <summary>
        /// Re-reads each control the add-in invalidated, as Office does: every get-callback the ribbon XML
        /// names on it. Returns how many invalidations there were.
        /// </summary>
        private int DrainInvalidations()
        {
            var count = 0;
            while (count < 200 && _invalidated.TryDequeue(out var id))
            {
                count++;
                var elements = ControlElements(id).ToList();
                Output.WriteLine($"Office: InvalidateControl(\"{id}\"){(elements.Count == 0 ? ": no such control in the ribbon XML" : "")}");
                foreach (var element in elements)
                {
                    var control = _ribbonObjects!.CreateControl(id, element.Attribute("tag")?.Value ?? string.Empty);
                    foreach (var getter in element.Attributes().Where(a => IsCallback(a) && a.Name.LocalName.StartsWith("get", StringComparison.Ordinal)))
                    {
                        string value;
                        try
                        {
                            value = Format(Invoke(getter.Value, control, null));
                        }
                        catch (HostException e)
                        {
                            Failures++;
                            value = "failed: " + e.Message;
                        }
                        Output.WriteLine($"Office:   {getter.Name.LocalName} {getter.Value}({id}) -> {value}");
                    }
                }
            }
            return count;
        }

        private System.Collections.Generic.IEnumerable<XElement> ControlElements(string id) =>
            RibbonXml?.Descendants().Where(e => (string?)e.Attribute("id") == id) ?? Enumerable.Empty<XElement>();

        /// <summary>An attribute naming a callback: onLoad, onAction, onShow, getLabel, getEnabled, ...</summary>
        private static bool IsCallback(XAttribute attribute)
        {
            var name = attribute.Name.LocalName;
            return attribute.Name.Namespace == XNamespace.None && name.Length > 3 &&
                   ((name.StartsWith("on", StringComparison.Ordinal) && char.IsUpper(name[2])) ||
                    (name.StartsWith("get", StringComparison.Ordinal) && char.IsUpper(name[3])));
        }

        private MethodInfo[] FindMethods(string name) =>
            Ribbon!.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == name).ToArray();

        /// <summary>
        /// Calls the ribbon's public method <paramref name="name"/> with what Office passes for its
        /// parameters: the control, the pressed state, the IRibbonUI, or the context object (the
        /// active Word window) for the backstage's onShow/onHide.
        /// </summary>
        private object? Invoke(string name, object? control, bool? pressed)
        {
            var methods = FindMethods(name);
            if (methods.Length == 0) throw new HostException($"the ribbon object has no public method {name}");
            foreach (var method in methods)
            {
                var parameters = method.GetParameters();
                var arguments = new object?[parameters.Length];
                var fits = true;
                for (var i = 0; i < parameters.Length && fits; i++)
                {
                    var type = parameters[i].ParameterType;
                    if (type == typeof(object)) arguments[i] = ContextObject();
                    else if (control != null && type.IsInstanceOfType(control)) arguments[i] = control;
                    else if (type.IsInstanceOfType(_ribbonUI)) arguments[i] = _ribbonUI;
                    else if (type == typeof(bool) && pressed != null) arguments[i] = pressed.Value;
                    else fits = false;
                }
                if (fits) return Unwrap(() => method.Invoke(Ribbon, arguments));
            }
            throw new HostException($"Office can't call {name}: no overload takes what Office passes " +
                                    $"({string.Join("; ", methods.Select(m => string.Join(", ", m.GetParameters().Select(p => p.ParameterType.Name))))})");
        }

        private object? ContextObject()
        {
            try
            {
                return Word?.Documents.Count > 0 ? Word.ActiveWindow : null;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return null;
            }
        }

        private static object? Unwrap(Func<object?> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                var inner = e.InnerException;
                var at = inner.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
                throw new HostException($"threw {inner.GetType().FullName}: {inner.Message}{(at != null ? " (" + at + ")" : "")}", inner);
            }
        }

        private static string Format(object? value) => value switch
        {
            null => "null",
            string s => "\"" + s + "\"",
            bool b => b ? "true" : "false",
            System.Drawing.Image image => $"{image.GetType().Name} {image.Width}x{image.Height}",
            _ => value.GetType().Name == "__ComObject" ? "COM object" : $"{value.GetType().FullName}: {value}"
        };
    }

    /// <summary>What the host found wrong with the add-in (printed, not a crash of the host).</summary>
    public sealed class HostException : Exception
    {
        public HostException(string message, Exception? inner = null) : base(message, inner)
        {
        }
    }
}
