namespace Elsa.Windows
{
  /// <summary>导航类虚拟键判断。</summary>
  internal static class NavigationKeys
  {
    /// <summary>是否为 PageUp / PageDown / End / Home / 方向键（VK 33..40）。</summary>
    public static bool IsNavigationKey(int vkCode)
    {
      // True exactly for the contiguous codes 33 through 40. Both 32 and 41 return false.
      return vkCode == 33 || vkCode == 34 || vkCode == 35 || vkCode == 36
             || vkCode == 37 || vkCode == 38 || vkCode == 39 || vkCode == 40;
    }
  }
}
