namespace Elsa.Forms.BaseWebViewForm;

/// <summary>
/// The Office application a web view form is made for.
/// </summary>
public enum SupportedOffice
{
    Word
}
