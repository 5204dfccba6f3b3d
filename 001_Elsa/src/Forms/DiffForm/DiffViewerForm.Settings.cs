using Newtonsoft.Json;

namespace Elsa.Forms.DiffForm;

public partial class DiffViewerForm
{
    /// <summary>
    /// Turns a stored diff-viewer setting into the JavaScript literal that the settings page's
    /// script places between its fragments ("true" or "false").
    /// </summary>
    public static string GetSettingValue( bool value )
    {
        return JsonConvert.SerializeObject( value );
    }
}
