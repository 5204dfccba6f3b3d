/*
 * Returns one string per accessor method, each tied to a fixed slot of the shared array ndt,
 * numbered 2698 through 3021 in declaration order. When that slot is non-null, its value is
 * returned and ndu is not called. When the slot is null, the method returns whatever ndu gives for
 * three constants: the slot index, a start value and a length. Across all 324 accessors the start
 * values are back to back: each call's start equals the previous call's start plus its length. The
 * ranges run from 2502540 to 2539052, so ndt and ndu are the only state the accessors share.
 */
using System.Runtime.CompilerServices;

namespace asu {
internal partial class cfx
{
  /// <summary>
  /// The first argument to ndu and the ndt subscript are the same number here, 2698, and every
  /// accessor below keeps that pairing. This method never writes ndt itself. A later call skips ndu
  /// only if something else has filled slot 2698 with a non-null value; an empty string counts as
  /// non-null and would be returned as is.
  /// </summary>
  public static string zX() {
    // The range passed here starts at 2502540 and spans 84, so it ends at 2502624. That end is
    // exactly the start used by the next accessor, which is how the whole block is laid out.
    return cfx.ndt[2698] ?? ndu(2698, 2502540, 84);
  }
  
  public static string zx() {
    return cfx.ndt[2699] ?? ndu(2699, 2502624, 10);
  }
  
  public static string zY() {
    // Worked example of the layout: the previous call ends at 2502624 + 10 = 2502634. That is this
    // call's start, and adding this call's 247 gives 2502881, the start of slot 2701.
    return cfx.ndt[2700] ?? ndu(2700, 2502634, 247);
  }
  
  public static string zy() {
    return cfx.ndt[2701] ?? ndu(2701, 2502881, 66);
  }
  
  public static string zZ() {
    return cfx.ndt[2702] ?? ndu(2702, 2502947, 16);
  }
  
  public static string zz() {
    // At 6 this is one of the shorter ranges in the block. The shortest are 2, used by slots 2760
    // and 2928.
    return cfx.ndt[2703] ?? ndu(2703, 2502963, 6);
  }
  
  public static string aAA() {
    return cfx.ndt[2704] ?? ndu(2704, 2502969, 150);
  }
  
  public static string aAa() {
    return cfx.ndt[2705] ?? ndu(2705, 2503119, 69);
  }
  
  public static string aAB() {
    return cfx.ndt[2706] ?? ndu(2706, 2503188, 94);
  }
  
  public static string aAb() {
    return cfx.ndt[2707] ?? ndu(2707, 2503282, 73);
  }
  
  public static string aAC() {
    return cfx.ndt[2708] ?? ndu(2708, 2503355, 74);
  }
  
  public static string aAc() {
    return cfx.ndt[2709] ?? ndu(2709, 2503429, 61);
  }
  
  public static string aAD() {
    return cfx.ndt[2710] ?? ndu(2710, 2503490, 48);
  }
  
  public static string aAd() {
    return cfx.ndt[2711] ?? ndu(2711, 2503538, 62);
  }
  
  public static string aAE() {
    return cfx.ndt[2712] ?? ndu(2712, 2503600, 15);
  }
  
  public static string aAe() {
    return cfx.ndt[2713] ?? ndu(2713, 2503615, 7);
  }
  
  public static string aAF() {
    // A length of 3 here still moves the next start forward by exactly 3, from 2503622 to 2503625.
    // Even the smallest entries keep the chain without gaps or overlap.
    return cfx.ndt[2714] ?? ndu(2714, 2503622, 3);
  }
  
  public static string aAf() {
    return cfx.ndt[2715] ?? ndu(2715, 2503625, 6);
  }
  
  public static string aAG() {
    return cfx.ndt[2716] ?? ndu(2716, 2503631, 6);
  }
  
  public static string aAg() {
    return cfx.ndt[2717] ?? ndu(2717, 2503637, 30);
  }
  
  public static string aAH() {
    return cfx.ndt[2718] ?? ndu(2718, 2503667, 12);
  }
  
  public static string aAh() {
    return cfx.ndt[2719] ?? ndu(2719, 2503679, 29);
  }
  
  public static string aAI() {
    return cfx.ndt[2720] ?? ndu(2720, 2503708, 13);
  }
  
  public static string aAi() {
    return cfx.ndt[2721] ?? ndu(2721, 2503721, 15);
  }
  
  public static string aAJ() {
    return cfx.ndt[2722] ?? ndu(2722, 2503736, 18);
  }
  
  public static string aAj() {
    return cfx.ndt[2723] ?? ndu(2723, 2503754, 30);
  }
  
  public static string aAK() {
    return cfx.ndt[2724] ?? ndu(2724, 2503784, 53);
  }
  
  public static string aAk() {
    return cfx.ndt[2725] ?? ndu(2725, 2503837, 38);
  }
  
  public static string aAL() {
    return cfx.ndt[2726] ?? ndu(2726, 2503875, 50);
  }
  
  public static string aAl() {
    return cfx.ndt[2727] ?? ndu(2727, 2503925, 64);
  }
  
  public static string aAM() {
    return cfx.ndt[2728] ?? ndu(2728, 2503989, 4);
  }
  
  public static string aAm() {
    return cfx.ndt[2729] ?? ndu(2729, 2503993, 7);
  }
  
  public static string aAN() {
    return cfx.ndt[2730] ?? ndu(2730, 2504000, 15);
  }
  
  public static string aAn() {
    return cfx.ndt[2731] ?? ndu(2731, 2504015, 17);
  }
  
  public static string aAO() {
    return cfx.ndt[2732] ?? ndu(2732, 2504032, 14);
  }
  
  public static string aAo() {
    return cfx.ndt[2733] ?? ndu(2733, 2504046, 12);
  }
  
  public static string aAP() {
    return cfx.ndt[2734] ?? ndu(2734, 2504058, 9);
  }
  
  public static string aAp() {
    return cfx.ndt[2735] ?? ndu(2735, 2504067, 7);
  }
  
  public static string aAQ() {
    return cfx.ndt[2736] ?? ndu(2736, 2504074, 12);
  }
  
  public static string aAq() {
    return cfx.ndt[2737] ?? ndu(2737, 2504086, 8);
  }
  
  public static string aAR() {
    return cfx.ndt[2738] ?? ndu(2738, 2504094, 11);
  }
  
  public static string aAr() {
    return cfx.ndt[2739] ?? ndu(2739, 2504105, 39);
  }
  
  public static string aAS() {
    return cfx.ndt[2740] ?? ndu(2740, 2504144, 41);
  }
  
  public static string aAs() {
    return cfx.ndt[2741] ?? ndu(2741, 2504185, 5);
  }
  
  public static string aAT() {
    return cfx.ndt[2742] ?? ndu(2742, 2504190, 16);
  }
  
  public static string aAt() {
    return cfx.ndt[2743] ?? ndu(2743, 2504206, 31);
  }
  
  public static string aAU() {
    return cfx.ndt[2744] ?? ndu(2744, 2504237, 38);
  }
  
  public static string aAu() {
    return cfx.ndt[2745] ?? ndu(2745, 2504275, 17);
  }
  
  public static string aAV() {
    return cfx.ndt[2746] ?? ndu(2746, 2504292, 8);
  }
  
  public static string aAv() {
    return cfx.ndt[2747] ?? ndu(2747, 2504300, 13);
  }
  
  public static string aAW() {
    return cfx.ndt[2748] ?? ndu(2748, 2504313, 6);
  }
  
  public static string aAw() {
    return cfx.ndt[2749] ?? ndu(2749, 2504319, 17);
  }
  
  public static string aAX() {
    return cfx.ndt[2750] ?? ndu(2750, 2504336, 24);
  }
  
  public static string aAx() {
    return cfx.ndt[2751] ?? ndu(2751, 2504360, 30);
  }
  
  public static string aAY() {
    return cfx.ndt[2752] ?? ndu(2752, 2504390, 31);
  }
  
  public static string aAy() {
    return cfx.ndt[2753] ?? ndu(2753, 2504421, 31);
  }
  
  public static string aAZ() {
    return cfx.ndt[2754] ?? ndu(2754, 2504452, 66);
  }
  
  public static string aAz() {
    return cfx.ndt[2755] ?? ndu(2755, 2504518, 56);
  }
  
  public static string aaA() {
    return cfx.ndt[2756] ?? ndu(2756, 2504574, 45);
  }
  
  public static string aaa() {
    return cfx.ndt[2757] ?? ndu(2757, 2504619, 61);
  }
  
  public static string aaB() {
    return cfx.ndt[2758] ?? ndu(2758, 2504680, 28);
  }
  
  public static string aab() {
    return cfx.ndt[2759] ?? ndu(2759, 2504708, 16);
  }
  
  public static string aaC() {
    // Slot 2760 passes the smallest length in this block, 2. The next accessor starts at 2504724 +
    // 2 = 2504726.
    return cfx.ndt[2760] ?? ndu(2760, 2504724, 2);
  }
  
  public static string aac() {
    return cfx.ndt[2761] ?? ndu(2761, 2504726, 40);
  }
  
  public static string aaD() {
    return cfx.ndt[2762] ?? ndu(2762, 2504766, 47);
  }
  
  public static string aad() {
    return cfx.ndt[2763] ?? ndu(2763, 2504813, 56);
  }
  
  public static string aaE() {
    return cfx.ndt[2764] ?? ndu(2764, 2504869, 132);
  }
  
  public static string aae() {
    return cfx.ndt[2765] ?? ndu(2765, 2505001, 109);
  }
  
  public static string aaF() {
    return cfx.ndt[2766] ?? ndu(2766, 2505110, 81);
  }
  
  public static string aaf() {
    return cfx.ndt[2767] ?? ndu(2767, 2505191, 63);
  }
  
  public static string aaG() {
    return cfx.ndt[2768] ?? ndu(2768, 2505254, 63);
  }
  
  public static string aag() {
    return cfx.ndt[2769] ?? ndu(2769, 2505317, 18);
  }
  
  public static string aaH() {
    return cfx.ndt[2770] ?? ndu(2770, 2505335, 50);
  }
  
  public static string aah() {
    // Two long ranges sit side by side here, 229 and then 202. The chain still holds: 2505385 +
    // 229 = 2505614, and 2505614 + 202 = 2505816.
    return cfx.ndt[2771] ?? ndu(2771, 2505385, 229);
  }
  
  public static string aaI() {
    return cfx.ndt[2772] ?? ndu(2772, 2505614, 202);
  }
  
  public static string aai() {
    return cfx.ndt[2773] ?? ndu(2773, 2505816, 48);
  }
  
  public static string aaJ() {
    return cfx.ndt[2774] ?? ndu(2774, 2505864, 42);
  }
  
  public static string aaj() {
    return cfx.ndt[2775] ?? ndu(2775, 2505906, 3);
  }
  
  public static string aaK() {
    return cfx.ndt[2776] ?? ndu(2776, 2505909, 7);
  }
  
  public static string aak() {
    return cfx.ndt[2777] ?? ndu(2777, 2505916, 22);
  }
  
  public static string aaL() {
    return cfx.ndt[2778] ?? ndu(2778, 2505938, 23);
  }
  
  public static string aal() {
    return cfx.ndt[2779] ?? ndu(2779, 2505961, 24);
  }
  
  public static string aaM() {
    return cfx.ndt[2780] ?? ndu(2780, 2505985, 3);
  }
  
  public static string aam() {
    return cfx.ndt[2781] ?? ndu(2781, 2505988, 3);
  }
  
  public static string aaN() {
    return cfx.ndt[2782] ?? ndu(2782, 2505991, 7);
  }
  
  public static string aan() {
    return cfx.ndt[2783] ?? ndu(2783, 2505998, 16);
  }
  
  public static string aaO() {
    return cfx.ndt[2784] ?? ndu(2784, 2506014, 9);
  }
  
  public static string aao() {
    return cfx.ndt[2785] ?? ndu(2785, 2506023, 8);
  }
  
  public static string aaP() {
    return cfx.ndt[2786] ?? ndu(2786, 2506031, 8);
  }
  
  public static string aap() {
    // Slots 2787 through 2790 each pass a length of 4, so their starts step by 4: 2506039,
    // 2506043, 2506047, 2506051. Equal lengths say nothing about whether the returned strings are
    // equal.
    return cfx.ndt[2787] ?? ndu(2787, 2506039, 4);
  }
  
  public static string aaQ() {
    return cfx.ndt[2788] ?? ndu(2788, 2506043, 4);
  }
  
  public static string aaq() {
    return cfx.ndt[2789] ?? ndu(2789, 2506047, 4);
  }
  
  public static string aaR() {
    return cfx.ndt[2790] ?? ndu(2790, 2506051, 4);
  }
  
  public static string aar() {
    return cfx.ndt[2791] ?? ndu(2791, 2506055, 11);
  }
  
  public static string aaS() {
    return cfx.ndt[2792] ?? ndu(2792, 2506066, 21);
  }
  
  public static string aas() {
    return cfx.ndt[2793] ?? ndu(2793, 2506087, 53);
  }
  
  public static string aaT() {
    return cfx.ndt[2794] ?? ndu(2794, 2506140, 3);
  }
  
  public static string aat() {
    // Slot 2795 passes by far the largest length in this block, 25246. That moves the next start
    // from 2506143 to 2531389, the only jump of that size in these calls. Any change to this
    // length has to be carried into the start of slot 2796 and every slot after it.
    return cfx.ndt[2795] ?? ndu(2795, 2506143, 25246);
  }
  
  public static string aaU() {
    // This start, 2531389, equals 2506143 + 25246, the end of the long range just above. It
    // confirms that the large entry sits inside the same continuous sequence.
    return cfx.ndt[2796] ?? ndu(2796, 2531389, 9);
  }
  
  public static string aau() {
    return cfx.ndt[2797] ?? ndu(2797, 2531398, 18);
  }
  
  public static string aaV() {
    return cfx.ndt[2798] ?? ndu(2798, 2531416, 5);
  }
  
  public static string aav() {
    return cfx.ndt[2799] ?? ndu(2799, 2531421, 10);
  }
  
  public static string aaW() {
    return cfx.ndt[2800] ?? ndu(2800, 2531431, 5);
  }
  
  public static string aaw() {
    return cfx.ndt[2801] ?? ndu(2801, 2531436, 10);
  }
  
  public static string aaX() {
    return cfx.ndt[2802] ?? ndu(2802, 2531446, 180);
  }
  
  public static string aax() {
    return cfx.ndt[2803] ?? ndu(2803, 2531626, 80);
  }
  
  public static string aaY() {
    return cfx.ndt[2804] ?? ndu(2804, 2531706, 11);
  }
  
  public static string aay() {
    return cfx.ndt[2805] ?? ndu(2805, 2531717, 17);
  }
  
  public static string aaZ() {
    return cfx.ndt[2806] ?? ndu(2806, 2531734, 32);
  }
  
  public static string aaz() {
    return cfx.ndt[2807] ?? ndu(2807, 2531766, 16);
  }
  
  public static string aBA() {
    return cfx.ndt[2808] ?? ndu(2808, 2531782, 12);
  }
  
  public static string aBa() {
    // A length of 246 takes this range from 2531794 to 2532040, which is the next accessor's
    // start. Long and short entries alternate freely here; only the running sum has to stay
    // intact.
    return cfx.ndt[2809] ?? ndu(2809, 2531794, 246);
  }
  
  public static string aBB() {
    return cfx.ndt[2810] ?? ndu(2810, 2532040, 11);
  }
  
  public static string aBb() {
    return cfx.ndt[2811] ?? ndu(2811, 2532051, 9);
  }
  
  public static string aBC() {
    return cfx.ndt[2812] ?? ndu(2812, 2532060, 109);
  }
  
  public static string aBc() {
    return cfx.ndt[2813] ?? ndu(2813, 2532169, 87);
  }
  
  public static string aBD() {
    return cfx.ndt[2814] ?? ndu(2814, 2532256, 8);
  }
  
  public static string aBd() {
    return cfx.ndt[2815] ?? ndu(2815, 2532264, 10);
  }
  
  public static string aBE() {
    return cfx.ndt[2816] ?? ndu(2816, 2532274, 10);
  }
  
  public static string aBe() {
    return cfx.ndt[2817] ?? ndu(2817, 2532284, 8);
  }
  
  public static string aBF() {
    return cfx.ndt[2818] ?? ndu(2818, 2532292, 24);
  }
  
  public static string aBf() {
    return cfx.ndt[2819] ?? ndu(2819, 2532316, 11);
  }
  
  public static string aBG() {
    return cfx.ndt[2820] ?? ndu(2820, 2532327, 30);
  }
  
  public static string aBg() {
    return cfx.ndt[2821] ?? ndu(2821, 2532357, 25);
  }
  
  public static string aBH() {
    return cfx.ndt[2822] ?? ndu(2822, 2532382, 20);
  }
  
  public static string aBh() {
    return cfx.ndt[2823] ?? ndu(2823, 2532402, 13);
  }
  
  public static string aBI() {
    return cfx.ndt[2824] ?? ndu(2824, 2532415, 24);
  }
  
  public static string aBi() {
    return cfx.ndt[2825] ?? ndu(2825, 2532439, 25);
  }
  
  public static string aBJ() {
    return cfx.ndt[2826] ?? ndu(2826, 2532464, 14);
  }
  
  public static string aBj() {
    return cfx.ndt[2827] ?? ndu(2827, 2532478, 22);
  }
  
  public static string aBK() {
    return cfx.ndt[2828] ?? ndu(2828, 2532500, 18);
  }
  
  public static string aBk() {
    return cfx.ndt[2829] ?? ndu(2829, 2532518, 13);
  }
  
  public static string aBL() {
    return cfx.ndt[2830] ?? ndu(2830, 2532531, 16);
  }
  
  public static string aBl() {
    return cfx.ndt[2831] ?? ndu(2831, 2532547, 12);
  }
  
  public static string aBM() {
    return cfx.ndt[2832] ?? ndu(2832, 2532559, 19);
  }
  
  public static string aBm() {
    return cfx.ndt[2833] ?? ndu(2833, 2532578, 18);
  }
  
  public static string aBN() {
    return cfx.ndt[2834] ?? ndu(2834, 2532596, 13);
  }
  
  public static string aBn() {
    return cfx.ndt[2835] ?? ndu(2835, 2532609, 15);
  }
  
  public static string aBO() {
    // The range of 74 starting at 2532624 ends at 2532698, the start passed by slot 2837.
    return cfx.ndt[2836] ?? ndu(2836, 2532624, 74);
  }
  
  public static string aBo() {
    return cfx.ndt[2837] ?? ndu(2837, 2532698, 12);
  }
  
  public static string aBP() {
    return cfx.ndt[2838] ?? ndu(2838, 2532710, 24);
  }
  
  public static string aBp() {
    return cfx.ndt[2839] ?? ndu(2839, 2532734, 58);
  }
  
  public static string aBQ() {
    return cfx.ndt[2840] ?? ndu(2840, 2532792, 11);
  }
  
  public static string aBq() {
    return cfx.ndt[2841] ?? ndu(2841, 2532803, 12);
  }
  
  public static string aBR() {
    return cfx.ndt[2842] ?? ndu(2842, 2532815, 12);
  }
  
  public static string aBr() {
    return cfx.ndt[2843] ?? ndu(2843, 2532827, 25);
  }
  
  public static string aBS() {
    return cfx.ndt[2844] ?? ndu(2844, 2532852, 23);
  }
  
  public static string aBs() {
    return cfx.ndt[2845] ?? ndu(2845, 2532875, 83);
  }
  
  public static string aBT() {
    return cfx.ndt[2846] ?? ndu(2846, 2532958, 14);
  }
  
  public static string aBt() {
    return cfx.ndt[2847] ?? ndu(2847, 2532972, 18);
  }
  
  public static string aBU() {
    return cfx.ndt[2848] ?? ndu(2848, 2532990, 33);
  }
  
  public static string aBu() {
    return cfx.ndt[2849] ?? ndu(2849, 2533023, 28);
  }
  
  public static string aBV() {
    return cfx.ndt[2850] ?? ndu(2850, 2533051, 36);
  }
  
  public static string aBv() {
    return cfx.ndt[2851] ?? ndu(2851, 2533087, 22);
  }
  
  public static string aBW() {
    return cfx.ndt[2852] ?? ndu(2852, 2533109, 19);
  }
  
  public static string aBw() {
    return cfx.ndt[2853] ?? ndu(2853, 2533128, 13);
  }
  
  public static string aBX() {
    return cfx.ndt[2854] ?? ndu(2854, 2533141, 17);
  }
  
  public static string aBx() {
    return cfx.ndt[2855] ?? ndu(2855, 2533158, 27);
  }
  
  public static string aBY() {
    return cfx.ndt[2856] ?? ndu(2856, 2533185, 30);
  }
  
  public static string aBy() {
    return cfx.ndt[2857] ?? ndu(2857, 2533215, 24);
  }
  
  public static string aBZ() {
    return cfx.ndt[2858] ?? ndu(2858, 2533239, 14);
  }
  
  public static string aBz() {
    return cfx.ndt[2859] ?? ndu(2859, 2533253, 15);
  }
  
  public static string abA() {
    return cfx.ndt[2860] ?? ndu(2860, 2533268, 19);
  }
  
  public static string aba() {
    return cfx.ndt[2861] ?? ndu(2861, 2533287, 16);
  }
  
  public static string abB() {
    return cfx.ndt[2862] ?? ndu(2862, 2533303, 15);
  }
  
  public static string abb() {
    return cfx.ndt[2863] ?? ndu(2863, 2533318, 22);
  }
  
  public static string abC() {
    return cfx.ndt[2864] ?? ndu(2864, 2533340, 20);
  }
  
  public static string abc() {
    return cfx.ndt[2865] ?? ndu(2865, 2533360, 25);
  }
  
  public static string abD() {
    return cfx.ndt[2866] ?? ndu(2866, 2533385, 29);
  }
  
  public static string abd() {
    return cfx.ndt[2867] ?? ndu(2867, 2533414, 25);
  }
  
  public static string abE() {
    return cfx.ndt[2868] ?? ndu(2868, 2533439, 21);
  }
  
  public static string abe() {
    return cfx.ndt[2869] ?? ndu(2869, 2533460, 24);
  }
  
  public static string abF() {
    return cfx.ndt[2870] ?? ndu(2870, 2533484, 24);
  }
  
  public static string abf() {
    return cfx.ndt[2871] ?? ndu(2871, 2533508, 29);
  }
  
  public static string abG() {
    return cfx.ndt[2872] ?? ndu(2872, 2533537, 30);
  }
  
  public static string abg() {
    return cfx.ndt[2873] ?? ndu(2873, 2533567, 24);
  }
  
  public static string abH() {
    return cfx.ndt[2874] ?? ndu(2874, 2533591, 35);
  }
  
  public static string abh() {
    return cfx.ndt[2875] ?? ndu(2875, 2533626, 29);
  }
  
  public static string abI() {
    return cfx.ndt[2876] ?? ndu(2876, 2533655, 16);
  }
  
  public static string abi() {
    return cfx.ndt[2877] ?? ndu(2877, 2533671, 31);
  }
  
  public static string abJ() {
    return cfx.ndt[2878] ?? ndu(2878, 2533702, 26);
  }
  
  public static string abj() {
    return cfx.ndt[2879] ?? ndu(2879, 2533728, 33);
  }
  
  public static string abK() {
    return cfx.ndt[2880] ?? ndu(2880, 2533761, 32);
  }
  
  public static string abk() {
    return cfx.ndt[2881] ?? ndu(2881, 2533793, 34);
  }
  
  public static string abL() {
    return cfx.ndt[2882] ?? ndu(2882, 2533827, 27);
  }
  
  public static string abl() {
    return cfx.ndt[2883] ?? ndu(2883, 2533854, 22);
  }
  
  public static string abM() {
    return cfx.ndt[2884] ?? ndu(2884, 2533876, 17);
  }
  
  public static string abm() {
    return cfx.ndt[2885] ?? ndu(2885, 2533893, 22);
  }
  
  public static string abN() {
    return cfx.ndt[2886] ?? ndu(2886, 2533915, 16);
  }
  
  public static string abn() {
    return cfx.ndt[2887] ?? ndu(2887, 2533931, 20);
  }
  
  public static string abO() {
    return cfx.ndt[2888] ?? ndu(2888, 2533951, 17);
  }
  
  public static string abo() {
    return cfx.ndt[2889] ?? ndu(2889, 2533968, 20);
  }
  
  public static string abP() {
    return cfx.ndt[2890] ?? ndu(2890, 2533988, 23);
  }
  
  public static string abp() {
    return cfx.ndt[2891] ?? ndu(2891, 2534011, 15);
  }
  
  public static string abQ() {
    return cfx.ndt[2892] ?? ndu(2892, 2534026, 18);
  }
  
  public static string abq() {
    return cfx.ndt[2893] ?? ndu(2893, 2534044, 15);
  }
  
  public static string abR() {
    return cfx.ndt[2894] ?? ndu(2894, 2534059, 19);
  }
  
  public static string abr() {
    return cfx.ndt[2895] ?? ndu(2895, 2534078, 28);
  }
  
  public static string abS() {
    return cfx.ndt[2896] ?? ndu(2896, 2534106, 25);
  }
  
  public static string abs() {
    return cfx.ndt[2897] ?? ndu(2897, 2534131, 26);
  }
  
  public static string abT() {
    return cfx.ndt[2898] ?? ndu(2898, 2534157, 28);
  }
  
  public static string abt() {
    return cfx.ndt[2899] ?? ndu(2899, 2534185, 18);
  }
  
  public static string abU() {
    return cfx.ndt[2900] ?? ndu(2900, 2534203, 28);
  }
  
  public static string abu() {
    return cfx.ndt[2901] ?? ndu(2901, 2534231, 24);
  }
  
  public static string abV() {
    return cfx.ndt[2902] ?? ndu(2902, 2534255, 29);
  }
  
  public static string abv() {
    return cfx.ndt[2903] ?? ndu(2903, 2534284, 34);
  }
  
  public static string abW() {
    return cfx.ndt[2904] ?? ndu(2904, 2534318, 13);
  }
  
  public static string abw() {
    // Slots 2905 through 2909 alternate long and very short ranges: 111, 4, 105, 117, 85. Their
    // starts advance by those amounts, from 2534331 to 2534753.
    return cfx.ndt[2905] ?? ndu(2905, 2534331, 111);
  }
  
  public static string abX() {
    return cfx.ndt[2906] ?? ndu(2906, 2534442, 4);
  }
  
  public static string abx() {
    return cfx.ndt[2907] ?? ndu(2907, 2534446, 105);
  }
  
  public static string abY() {
    return cfx.ndt[2908] ?? ndu(2908, 2534551, 117);
  }
  
  public static string aby() {
    return cfx.ndt[2909] ?? ndu(2909, 2534668, 85);
  }
  
  public static string abZ() {
    return cfx.ndt[2910] ?? ndu(2910, 2534753, 5);
  }
  
  public static string abz() {
    return cfx.ndt[2911] ?? ndu(2911, 2534758, 11);
  }
  
  public static string aCA() {
    return cfx.ndt[2912] ?? ndu(2912, 2534769, 9);
  }
  
  public static string aCa() {
    return cfx.ndt[2913] ?? ndu(2913, 2534778, 26);
  }
  
  public static string aCB() {
    return cfx.ndt[2914] ?? ndu(2914, 2534804, 13);
  }
  
  public static string aCb() {
    return cfx.ndt[2915] ?? ndu(2915, 2534817, 56);
  }
  
  public static string aCC() {
    return cfx.ndt[2916] ?? ndu(2916, 2534873, 59);
  }
  
  public static string aCc() {
    return cfx.ndt[2917] ?? ndu(2917, 2534932, 21);
  }
  
  public static string aCD() {
    return cfx.ndt[2918] ?? ndu(2918, 2534953, 11);
  }
  
  public static string aCd() {
    return cfx.ndt[2919] ?? ndu(2919, 2534964, 18);
  }
  
  public static string aCE() {
    return cfx.ndt[2920] ?? ndu(2920, 2534982, 11);
  }
  
  public static string aCe() {
    return cfx.ndt[2921] ?? ndu(2921, 2534993, 11);
  }
  
  public static string aCF() {
    return cfx.ndt[2922] ?? ndu(2922, 2535004, 16);
  }
  
  public static string aCf() {
    return cfx.ndt[2923] ?? ndu(2923, 2535020, 17);
  }
  
  public static string aCG() {
    return cfx.ndt[2924] ?? ndu(2924, 2535037, 22);
  }
  
  public static string aCg() {
    return cfx.ndt[2925] ?? ndu(2925, 2535059, 18);
  }
  
  public static string aCH() {
    return cfx.ndt[2926] ?? ndu(2926, 2535077, 26);
  }
  
  public static string aCh() {
    return cfx.ndt[2927] ?? ndu(2927, 2535103, 19);
  }
  
  public static string aCI() {
    // Slot 2928 shares the smallest length here, 2. Its range covers 2535122 and 2535123, and the
    // next start is 2535124.
    return cfx.ndt[2928] ?? ndu(2928, 2535122, 2);
  }
  
  public static string aCi() {
    return cfx.ndt[2929] ?? ndu(2929, 2535124, 12);
  }
  
  public static string aCJ() {
    return cfx.ndt[2930] ?? ndu(2930, 2535136, 15);
  }
  
  public static string aCj() {
    return cfx.ndt[2931] ?? ndu(2931, 2535151, 19);
  }
  
  public static string aCK() {
    return cfx.ndt[2932] ?? ndu(2932, 2535170, 31);
  }
  
  public static string aCk() {
    // Length 129 starting at 2535201 ends at 2535330, which is where slot 2934 begins.
    return cfx.ndt[2933] ?? ndu(2933, 2535201, 129);
  }
  
  public static string aCL() {
    return cfx.ndt[2934] ?? ndu(2934, 2535330, 18);
  }
  
  public static string aCl() {
    return cfx.ndt[2935] ?? ndu(2935, 2535348, 21);
  }
  
  public static string aCM() {
    return cfx.ndt[2936] ?? ndu(2936, 2535369, 22);
  }
  
  public static string aCm() {
    return cfx.ndt[2937] ?? ndu(2937, 2535391, 24);
  }
  
  public static string aCN() {
    return cfx.ndt[2938] ?? ndu(2938, 2535415, 31);
  }
  
  public static string aCn() {
    return cfx.ndt[2939] ?? ndu(2939, 2535446, 25);
  }
  
  public static string aCO() {
    return cfx.ndt[2940] ?? ndu(2940, 2535471, 13);
  }
  
  public static string aCo() {
    return cfx.ndt[2941] ?? ndu(2941, 2535484, 72);
  }
  
  public static string aCP() {
    return cfx.ndt[2942] ?? ndu(2942, 2535556, 21);
  }
  
  public static string aCp() {
    return cfx.ndt[2943] ?? ndu(2943, 2535577, 28);
  }
  
  public static string aCQ() {
    return cfx.ndt[2944] ?? ndu(2944, 2535605, 32);
  }
  
  public static string aCq() {
    return cfx.ndt[2945] ?? ndu(2945, 2535637, 38);
  }
  
  public static string aCR() {
    return cfx.ndt[2946] ?? ndu(2946, 2535675, 10);
  }
  
  public static string aCr() {
    return cfx.ndt[2947] ?? ndu(2947, 2535685, 11);
  }
  
  public static string aCS() {
    return cfx.ndt[2948] ?? ndu(2948, 2535696, 8);
  }
  
  public static string aCs() {
    return cfx.ndt[2949] ?? ndu(2949, 2535704, 38);
  }
  
  public static string aCT() {
    return cfx.ndt[2950] ?? ndu(2950, 2535742, 13);
  }
  
  public static string aCt() {
    return cfx.ndt[2951] ?? ndu(2951, 2535755, 15);
  }
  
  public static string aCU() {
    return cfx.ndt[2952] ?? ndu(2952, 2535770, 42);
  }
  
  public static string aCu() {
    return cfx.ndt[2953] ?? ndu(2953, 2535812, 31);
  }
  
  public static string aCV() {
    return cfx.ndt[2954] ?? ndu(2954, 2535843, 12);
  }
  
  public static string aCv() {
    return cfx.ndt[2955] ?? ndu(2955, 2535855, 15);
  }
  
  public static string aCW() {
    // Slot 2956 passes the second largest length in this block, 1077. The next start therefore
    // moves from 2535870 to 2536947. As with slot 2795, editing this value shifts the ranges of
    // all later slots.
    return cfx.ndt[2956] ?? ndu(2956, 2535870, 1077);
  }
  
  public static string aCw() {
    return cfx.ndt[2957] ?? ndu(2957, 2536947, 21);
  }
  
  public static string aCX() {
    return cfx.ndt[2958] ?? ndu(2958, 2536968, 27);
  }
  
  public static string aCx() {
    return cfx.ndt[2959] ?? ndu(2959, 2536995, 32);
  }
  
  public static string aCY() {
    return cfx.ndt[2960] ?? ndu(2960, 2537027, 23);
  }
  
  public static string aCy() {
    return cfx.ndt[2961] ?? ndu(2961, 2537050, 24);
  }
  
  public static string aCZ() {
    return cfx.ndt[2962] ?? ndu(2962, 2537074, 28);
  }
  
  public static string aCz() {
    return cfx.ndt[2963] ?? ndu(2963, 2537102, 31);
  }
  
  public static string acA() {
    // Slot 2964 passes 341, giving an end of 2537133 + 341 = 2537474. That value is the start used
    // by slot 2965.
    return cfx.ndt[2964] ?? ndu(2964, 2537133, 341);
  }
  
  public static string aca() {
    return cfx.ndt[2965] ?? ndu(2965, 2537474, 22);
  }
  
  public static string acB() {
    return cfx.ndt[2966] ?? ndu(2966, 2537496, 29);
  }
  
  public static string acb() {
    return cfx.ndt[2967] ?? ndu(2967, 2537525, 11);
  }
  
  public static string acC() {
    // A length of 175 from 2537536 ends at 2537711. The next accessor starts exactly there.
    return cfx.ndt[2968] ?? ndu(2968, 2537536, 175);
  }
  
  public static string acc() {
    return cfx.ndt[2969] ?? ndu(2969, 2537711, 47);
  }
  
  public static string acD() {
    return cfx.ndt[2970] ?? ndu(2970, 2537758, 10);
  }
  
  public static string acd() {
    return cfx.ndt[2971] ?? ndu(2971, 2537768, 29);
  }
  
  public static string acE() {
    return cfx.ndt[2972] ?? ndu(2972, 2537797, 13);
  }
  
  public static string ace() {
    return cfx.ndt[2973] ?? ndu(2973, 2537810, 7);
  }
  
  public static string acF() {
    return cfx.ndt[2974] ?? ndu(2974, 2537817, 16);
  }
  
  public static string acf() {
    return cfx.ndt[2975] ?? ndu(2975, 2537833, 14);
  }
  
  public static string acG() {
    return cfx.ndt[2976] ?? ndu(2976, 2537847, 10);
  }
  
  public static string acg() {
    return cfx.ndt[2977] ?? ndu(2977, 2537857, 58);
  }
  
  public static string acH() {
    return cfx.ndt[2978] ?? ndu(2978, 2537915, 28);
  }
  
  public static string ach() {
    // Length 126 from 2537943 ends at 2538069, the start passed by slot 2980.
    return cfx.ndt[2979] ?? ndu(2979, 2537943, 126);
  }
  
  public static string acI() {
    return cfx.ndt[2980] ?? ndu(2980, 2538069, 9);
  }
  
  public static string aci() {
    return cfx.ndt[2981] ?? ndu(2981, 2538078, 9);
  }
  
  public static string acJ() {
    return cfx.ndt[2982] ?? ndu(2982, 2538087, 16);
  }
  
  public static string acj() {
    return cfx.ndt[2983] ?? ndu(2983, 2538103, 15);
  }
  
  public static string acK() {
    return cfx.ndt[2984] ?? ndu(2984, 2538118, 18);
  }
  
  public static string ack() {
    return cfx.ndt[2985] ?? ndu(2985, 2538136, 19);
  }
  
  public static string acL() {
    return cfx.ndt[2986] ?? ndu(2986, 2538155, 10);
  }
  
  public static string acl() {
    return cfx.ndt[2987] ?? ndu(2987, 2538165, 12);
  }
  
  public static string acM() {
    return cfx.ndt[2988] ?? ndu(2988, 2538177, 13);
  }
  
  public static string acm() {
    return cfx.ndt[2989] ?? ndu(2989, 2538190, 11);
  }
  
  public static string acN() {
    return cfx.ndt[2990] ?? ndu(2990, 2538201, 4);
  }
  
  public static string acn() {
    return cfx.ndt[2991] ?? ndu(2991, 2538205, 3);
  }
  
  public static string acO() {
    return cfx.ndt[2992] ?? ndu(2992, 2538208, 5);
  }
  
  public static string aco() {
    return cfx.ndt[2993] ?? ndu(2993, 2538213, 11);
  }
  
  public static string acP() {
    return cfx.ndt[2994] ?? ndu(2994, 2538224, 5);
  }
  
  public static string acp() {
    return cfx.ndt[2995] ?? ndu(2995, 2538229, 17);
  }
  
  public static string acQ() {
    return cfx.ndt[2996] ?? ndu(2996, 2538246, 26);
  }
  
  public static string acq() {
    return cfx.ndt[2997] ?? ndu(2997, 2538272, 31);
  }
  
  public static string acR() {
    return cfx.ndt[2998] ?? ndu(2998, 2538303, 13);
  }
  
  public static string acr() {
    return cfx.ndt[2999] ?? ndu(2999, 2538316, 23);
  }
  
  public static string acS() {
    // Slot 3000 follows the same rules as the lower slots. The ndt subscript and the first ndu
    // argument are both 3000, and its start of 2538339 is 2538316 + 23 from slot 2999.
    return cfx.ndt[3000] ?? ndu(3000, 2538339, 28);
  }
  
  public static string acs() {
    return cfx.ndt[3001] ?? ndu(3001, 2538367, 10);
  }
  
  public static string acT() {
    return cfx.ndt[3002] ?? ndu(3002, 2538377, 19);
  }
  
  public static string act() {
    return cfx.ndt[3003] ?? ndu(3003, 2538396, 23);
  }
  
  public static string acU() {
    return cfx.ndt[3004] ?? ndu(3004, 2538419, 22);
  }
  
  public static string acu() {
    return cfx.ndt[3005] ?? ndu(3005, 2538441, 7);
  }
  
  public static string acV() {
    return cfx.ndt[3006] ?? ndu(3006, 2538448, 5);
  }
  
  public static string acv() {
    return cfx.ndt[3007] ?? ndu(3007, 2538453, 32);
  }
  
  public static string acW() {
    // Length 158 from 2538485 reaches 2538643, which is the next start. This is the last range
    // over 100 in the block.
    return cfx.ndt[3008] ?? ndu(3008, 2538485, 158);
  }
  
  public static string acw() {
    return cfx.ndt[3009] ?? ndu(3009, 2538643, 35);
  }
  
  public static string acX() {
    return cfx.ndt[3010] ?? ndu(3010, 2538678, 5);
  }
  
  public static string acx() {
    return cfx.ndt[3011] ?? ndu(3011, 2538683, 45);
  }
  
  public static string acY() {
    // Slots 3011 and 3012 both pass 45 and slot 3013 passes 46. Their starts go 2538683, 2538728,
    // 2538773, each one the previous start plus the previous length.
    return cfx.ndt[3012] ?? ndu(3012, 2538728, 45);
  }
  
  public static string acy() {
    return cfx.ndt[3013] ?? ndu(3013, 2538773, 46);
  }
  
  public static string acZ() {
    return cfx.ndt[3014] ?? ndu(3014, 2538819, 37);
  }
  
  public static string acz() {
    return cfx.ndt[3015] ?? ndu(3015, 2538856, 7);
  }
  
  public static string aDA() {
    return cfx.ndt[3016] ?? ndu(3016, 2538863, 15);
  }
  
  public static string aDa() {
    // A length of 64 from 2538878 ends at 2538942, the start of slot 3018.
    return cfx.ndt[3017] ?? ndu(3017, 2538878, 64);
  }
  
  public static string aDB() {
    return cfx.ndt[3018] ?? ndu(3018, 2538942, 24);
  }
  
  public static string aDb() {
    return cfx.ndt[3019] ?? ndu(3019, 2538966, 9);
  }
  
  public static string aDC() {
    return cfx.ndt[3020] ?? ndu(3020, 2538975, 13);
  }
  
  public static string aDc() {
    // Slot 3021 is the last accessor here. Its range starts at 2538988 and spans 64, so it ends at
    // 2539052. A new entry that continues this sequence would use slot 3022 and start 2539052. An
    // entry inserted earlier would shift the start of every accessor after it.
    return cfx.ndt[3021] ?? ndu(3021, 2538988, 64);
  }
}
}
