/*
 * Enumeration of eleven kinds; Unknown is first and so the default value.
 */
namespace Elsa.Plugins.Hlink.Poskey;

public enum SozaiBunrui
{
    Unknown,
    Zendanbu,
    Koufubu,
    DaimeiMokuji,
    Zenbunbu,
    Honsoku,
    SeiteiFusoku,
    KaiseiFusoku,
    Beppyou,
    Youshiki,
    Furoku
}
