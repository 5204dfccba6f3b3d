/*
 * Update categories; each of three names comes in a plain and a Dev form.
 */
namespace Elsa.AutoUpdate;
public enum UpdateCategory
{
    Mellatia,
    MellatiaDev,
    MelsanixLicense,
    MelsanixLicenseDev,
    MelsanixOnline,
    MelsanixOnlineDev,
}
