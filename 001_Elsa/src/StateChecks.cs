/*
 * True for U values equal to default, U.a or U.B; IsPrimary checks only U.A.
 */
namespace Elsa
{
    internal static class StateChecks
    {
        public static bool IsInDefaultGroup(U value)
        {
            return value == default(U) || value == U.a || value == U.B;
        }

        public static bool IsPrimary(U value)
        {
            return value == U.A;
        }
    }
}
