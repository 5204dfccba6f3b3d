/*
 * Returns short text values by index, with one static accessor per index from 2043 to 2370, 328 in
 * all. Each accessor first reads slot N of ndt and returns it when it is not null. Only when that
 * slot is null does it call ndu with three numbers: the same index N, a start position and a
 * length. In this file each start equals the previous accessor's start plus its length, so the 328
 * ranges run back to back from 2487070 up to 2496070 with no gaps or overlaps. Whether ndu writes
 * its result back into ndt is not decided here, so later calls reach ndu again only while that
 * slot stays null.
 */
#pragma warning disable
using System.Runtime.InteropServices.ComTypes;

namespace asu
{
    internal partial class cfx
    {
        /// <summary>
        /// First accessor in this run. Index 2043, start 2487070, length 27, so its range ends just
        /// before 2487097. That is exactly where tI's range starts, and every later accessor
        /// continues the chain the same way.
        /// </summary>
        public static string th() => ndt[2043] ?? ndu(2043, 2487070, 27);

        /// <summary>
        /// tI and ti on the next line differ only in letter case. C# treats them as two separate
        /// methods, and many pairs in this class follow the same pattern. Any tooling or rename
        /// that ignores case would merge them and silently swap which index a caller gets.
        /// </summary>
        public static string tI() => ndt[2044] ?? ndu(2044, 2487097, 5);

        public static string ti() => ndt[2045] ?? ndu(2045, 2487102, 2);

        public static string tJ() => ndt[2046] ?? ndu(2046, 2487104, 12);

        public static string tj() => ndt[2047] ?? ndu(2047, 2487116, 2);

        public static string tK() => ndt[2048] ?? ndu(2048, 2487118, 12);

        public static string tk() => ndt[2049] ?? ndu(2049, 2487130, 2);

        public static string tL() => ndt[2050] ?? ndu(2050, 2487132, 2);

        /// <summary>
        /// tl and tM each pass a length of 1, at starts 2487134 and 2487135. A one-position range
        /// still follows the same chaining rule: start plus 1 gives the next start.
        /// </summary>
        public static string tl() => ndt[2051] ?? ndu(2051, 2487134, 1);

        public static string tM() => ndt[2052] ?? ndu(2052, 2487135, 1);

        /// <summary>
        /// tm's start 2487136 is tM's start 2487135 plus its length 1. Changing any single length
        /// in this file would break that equality for every accessor after it unless all later
        /// starts were shifted by the same amount.
        /// </summary>
        public static string tm() => ndt[2053] ?? ndu(2053, 2487136, 15);

        public static string tN() => ndt[2054] ?? ndu(2054, 2487151, 12);

        public static string tn() => ndt[2055] ?? ndu(2055, 2487163, 9);

        public static string tO() => ndt[2056] ?? ndu(2056, 2487172, 6);

        public static string to() => ndt[2057] ?? ndu(2057, 2487178, 15);

        public static string tP() => ndt[2058] ?? ndu(2058, 2487193, 2);

        public static string tp() => ndt[2059] ?? ndu(2059, 2487195, 2);

        public static string tQ() => ndt[2060] ?? ndu(2060, 2487197, 4);

        public static string tq() => ndt[2061] ?? ndu(2061, 2487201, 4);

        public static string tR() => ndt[2062] ?? ndu(2062, 2487205, 4);

        public static string tr() => ndt[2063] ?? ndu(2063, 2487209, 2);

        public static string tS() => ndt[2064] ?? ndu(2064, 2487211, 2);

        public static string ts() => ndt[2065] ?? ndu(2065, 2487213, 2);

        /// <summary>
        /// From tT through tV the length is 2 each time, so the starts step by 2: 2487215, 2487217,
        /// 2487219, 2487221, 2487223. tv then starts at 2487225.
        /// </summary>
        public static string tT() => ndt[2066] ?? ndu(2066, 2487215, 2);

        public static string tt() => ndt[2067] ?? ndu(2067, 2487217, 2);

        public static string tU() => ndt[2068] ?? ndu(2068, 2487219, 2);

        public static string tu() => ndt[2069] ?? ndu(2069, 2487221, 2);

        public static string tV() => ndt[2070] ?? ndu(2070, 2487223, 2);

        public static string tv() => ndt[2071] ?? ndu(2071, 2487225, 5);

        public static string tW() => ndt[2072] ?? ndu(2072, 2487230, 5);

        public static string tw() => ndt[2073] ?? ndu(2073, 2487235, 5);

        public static string tX() => ndt[2074] ?? ndu(2074, 2487240, 5);

        public static string tx() => ndt[2075] ?? ndu(2075, 2487245, 3);

        public static string tY() => ndt[2076] ?? ndu(2076, 2487248, 3);

        public static string ty() => ndt[2077] ?? ndu(2077, 2487251, 3);

        public static string tZ() => ndt[2078] ?? ndu(2078, 2487254, 3);

        public static string tz() => ndt[2079] ?? ndu(2079, 2487257, 3);

        /// <summary>
        /// Names move from the lowercase t series to UA here, but the index simply continues at
        /// 2080 and the start continues at 2487260 (tz's 2487257 plus 3). Nothing in the numbering
        /// depends on the name.
        /// </summary>
        public static string UA() => ndt[2080] ?? ndu(2080, 2487260, 3);

        public static string Ua() => ndt[2081] ?? ndu(2081, 2487263, 3);

        public static string UB() => ndt[2082] ?? ndu(2082, 2487266, 3);

        public static string Ub() => ndt[2083] ?? ndu(2083, 2487269, 27);

        public static string UC() => ndt[2084] ?? ndu(2084, 2487296, 27);

        public static string Uc() => ndt[2085] ?? ndu(2085, 2487323, 21);

        public static string UD() => ndt[2086] ?? ndu(2086, 2487344, 27);

        public static string Ud() => ndt[2087] ?? ndu(2087, 2487371, 21);

        public static string UE() => ndt[2088] ?? ndu(2088, 2487392, 18);

        public static string Ue() => ndt[2089] ?? ndu(2089, 2487410, 30);

        /// <summary>
        /// UF through Ui are eight accessors of length 36 each. Their starts run from 2487440 in
        /// steps of 36, and the last one ends at 2487728, where UJ begins.
        /// </summary>
        public static string UF() => ndt[2090] ?? ndu(2090, 2487440, 36);

        public static string Uf() => ndt[2091] ?? ndu(2091, 2487476, 36);

        public static string UG() => ndt[2092] ?? ndu(2092, 2487512, 36);

        public static string Ug() => ndt[2093] ?? ndu(2093, 2487548, 36);

        public static string UH() => ndt[2094] ?? ndu(2094, 2487584, 36);

        public static string Uh() => ndt[2095] ?? ndu(2095, 2487620, 36);

        public static string UI() => ndt[2096] ?? ndu(2096, 2487656, 36);

        public static string Ui() => ndt[2097] ?? ndu(2097, 2487692, 36);

        /// <summary>
        /// UJ through Um are eight accessors of length 39. Starting at 2487728, eight times 39 adds
        /// 312, which ends the run at 2488040, the start of UN.
        /// </summary>
        public static string UJ() => ndt[2098] ?? ndu(2098, 2487728, 39);

        public static string Uj() => ndt[2099] ?? ndu(2099, 2487767, 39);

        public static string UK() => ndt[2100] ?? ndu(2100, 2487806, 39);

        public static string Uk() => ndt[2101] ?? ndu(2101, 2487845, 39);

        public static string UL() => ndt[2102] ?? ndu(2102, 2487884, 39);

        public static string Ul() => ndt[2103] ?? ndu(2103, 2487923, 39);

        public static string UM() => ndt[2104] ?? ndu(2104, 2487962, 39);

        public static string Um() => ndt[2105] ?? ndu(2105, 2488001, 39);

        public static string UN() => ndt[2106] ?? ndu(2106, 2488040, 15);

        public static string Un() => ndt[2107] ?? ndu(2107, 2488055, 18);

        public static string UO() => ndt[2108] ?? ndu(2108, 2488073, 12);

        /// <summary>
        /// Uo through UR are six consecutive length-1 ranges at 2488085 through 2488090. Ur then
        /// starts at 2488091.
        /// </summary>
        public static string Uo() => ndt[2109] ?? ndu(2109, 2488085, 1);

        public static string UP() => ndt[2110] ?? ndu(2110, 2488086, 1);

        public static string Up() => ndt[2111] ?? ndu(2111, 2488087, 1);

        public static string UQ() => ndt[2112] ?? ndu(2112, 2488088, 1);

        public static string Uq() => ndt[2113] ?? ndu(2113, 2488089, 1);

        public static string UR() => ndt[2114] ?? ndu(2114, 2488090, 1);

        public static string Ur() => ndt[2115] ?? ndu(2115, 2488091, 3);

        public static string US() => ndt[2116] ?? ndu(2116, 2488094, 2);

        public static string Us() => ndt[2117] ?? ndu(2117, 2488096, 24);

        public static string UT() => ndt[2118] ?? ndu(2118, 2488120, 2);

        public static string Ut() => ndt[2119] ?? ndu(2119, 2488122, 18);

        public static string UU() => ndt[2120] ?? ndu(2120, 2488140, 3);

        public static string Uu() => ndt[2121] ?? ndu(2121, 2488143, 6);

        public static string UV() => ndt[2122] ?? ndu(2122, 2488149, 3);

        public static string Uv() => ndt[2123] ?? ndu(2123, 2488152, 3);

        public static string UW() => ndt[2124] ?? ndu(2124, 2488155, 1);

        public static string Uw() => ndt[2125] ?? ndu(2125, 2488156, 36);

        /// <summary>
        /// UX's range is 45 long, starting at 2488192. That is Uw's 2488156 plus 36, so it ends
        /// before 2488237, where Ux starts.
        /// </summary>
        public static string UX() => ndt[2126] ?? ndu(2126, 2488192, 45);

        public static string Ux() => ndt[2127] ?? ndu(2127, 2488237, 59);

        public static string UY() => ndt[2128] ?? ndu(2128, 2488296, 9);

        public static string Uy() => ndt[2129] ?? ndu(2129, 2488305, 12);

        public static string UZ() => ndt[2130] ?? ndu(2130, 2488317, 27);

        public static string Uz() => ndt[2131] ?? ndu(2131, 2488344, 50);

        public static string uA() => ndt[2132] ?? ndu(2132, 2488394, 50);

        /// <summary>
        /// ua carries one of the longer ranges so far, 80 positions from 2488444. uB therefore
        /// starts at 2488524.
        /// </summary>
        public static string ua() => ndt[2133] ?? ndu(2133, 2488444, 80);

        public static string uB() => ndt[2134] ?? ndu(2134, 2488524, 15);

        public static string ub() => ndt[2135] ?? ndu(2135, 2488539, 15);

        public static string uC() => ndt[2136] ?? ndu(2136, 2488554, 13);

        public static string uc() => ndt[2137] ?? ndu(2137, 2488567, 27);

        public static string uD() => ndt[2138] ?? ndu(2138, 2488594, 35);

        public static string ud() => ndt[2139] ?? ndu(2139, 2488629, 21);

        public static string uE() => ndt[2140] ?? ndu(2140, 2488650, 11);

        public static string ue() => ndt[2141] ?? ndu(2141, 2488661, 3);

        public static string uF() => ndt[2142] ?? ndu(2142, 2488664, 9);

        public static string uf() => ndt[2143] ?? ndu(2143, 2488673, 60);

        public static string uG() => ndt[2144] ?? ndu(2144, 2488733, 7);

        public static string ug() => ndt[2145] ?? ndu(2145, 2488740, 7);

        public static string uH() => ndt[2146] ?? ndu(2146, 2488747, 12);

        public static string uh() => ndt[2147] ?? ndu(2147, 2488759, 12);

        public static string uI() => ndt[2148] ?? ndu(2148, 2488771, 12);

        public static string ui() => ndt[2149] ?? ndu(2149, 2488783, 3);

        /// <summary>
        /// The argument list is the only link between an accessor and its data. uJ passes index
        /// 2150 with start 2488786 and length 9. Copying a line to add a new accessor without
        /// updating all three numbers would pair the wrong slot with the wrong range.
        /// </summary>
        public static string uJ() => ndt[2150] ?? ndu(2150, 2488786, 9);

        public static string uj() => ndt[2151] ?? ndu(2151, 2488795, 11);

        public static string uK() => ndt[2152] ?? ndu(2152, 2488806, 11);

        public static string uk() => ndt[2153] ?? ndu(2153, 2488817, 11);

        public static string uL() => ndt[2154] ?? ndu(2154, 2488828, 5);

        public static string ul() => ndt[2155] ?? ndu(2155, 2488833, 6);

        public static string uM() => ndt[2156] ?? ndu(2156, 2488839, 12);

        public static string um() => ndt[2157] ?? ndu(2157, 2488851, 12);

        /// <summary>
        /// uN through uP share length 12, stepping from 2488863 to 2488911. The run ends at
        /// 2488923, where up begins a group of five length-6 ranges.
        /// </summary>
        public static string uN() => ndt[2158] ?? ndu(2158, 2488863, 12);

        public static string un() => ndt[2159] ?? ndu(2159, 2488875, 12);

        public static string uO() => ndt[2160] ?? ndu(2160, 2488887, 12);

        public static string uo() => ndt[2161] ?? ndu(2161, 2488899, 12);

        public static string uP() => ndt[2162] ?? ndu(2162, 2488911, 12);

        public static string up() => ndt[2163] ?? ndu(2163, 2488923, 6);

        public static string uQ() => ndt[2164] ?? ndu(2164, 2488929, 6);

        public static string uq() => ndt[2165] ?? ndu(2165, 2488935, 6);

        public static string uR() => ndt[2166] ?? ndu(2166, 2488941, 6);

        public static string ur() => ndt[2167] ?? ndu(2167, 2488947, 6);

        public static string uS() => ndt[2168] ?? ndu(2168, 2488953, 12);

        public static string us() => ndt[2169] ?? ndu(2169, 2488965, 5);

        public static string uT() => ndt[2170] ?? ndu(2170, 2488970, 2);

        public static string ut() => ndt[2171] ?? ndu(2171, 2488972, 8);

        public static string uU() => ndt[2172] ?? ndu(2172, 2488980, 8);

        public static string uu() => ndt[2173] ?? ndu(2173, 2488988, 12);

        public static string uV() => ndt[2174] ?? ndu(2174, 2489000, 8);

        public static string uv() => ndt[2175] ?? ndu(2175, 2489008, 12);

        /// <summary>
        /// uW, uy, uz and others alternate between lengths 2 and 12. Starts such as 2489020,
        /// 2489022, 2489026 and 2489030 show that the chain holds even when sizes change on every
        /// line.
        /// </summary>
        public static string uW() => ndt[2176] ?? ndu(2176, 2489020, 2);

        public static string uw() => ndt[2177] ?? ndu(2177, 2489022, 4);

        public static string uX() => ndt[2178] ?? ndu(2178, 2489026, 4);

        public static string ux() => ndt[2179] ?? ndu(2179, 2489030, 2);

        public static string uY() => ndt[2180] ?? ndu(2180, 2489032, 12);

        public static string uy() => ndt[2181] ?? ndu(2181, 2489044, 2);

        public static string uZ() => ndt[2182] ?? ndu(2182, 2489046, 12);

        public static string uz() => ndt[2183] ?? ndu(2183, 2489058, 2);

        public static string VA() => ndt[2184] ?? ndu(2184, 2489060, 12);

        public static string Va() => ndt[2185] ?? ndu(2185, 2489072, 8);

        public static string VB() => ndt[2186] ?? ndu(2186, 2489080, 4);

        public static string Vb() => ndt[2187] ?? ndu(2187, 2489084, 2);

        public static string VC() => ndt[2188] ?? ndu(2188, 2489086, 4);

        public static string Vc() => ndt[2189] ?? ndu(2189, 2489090, 2);

        public static string VD() => ndt[2190] ?? ndu(2190, 2489092, 4);

        /// <summary>
        /// Vd passes length 69 from 2489096. Together with VE (81) and Ve (46), these three
        /// consecutive ranges cover 196 positions, ending at 2489292, the start of VF.
        /// </summary>
        public static string Vd() => ndt[2191] ?? ndu(2191, 2489096, 69);

        public static string VE() => ndt[2192] ?? ndu(2192, 2489165, 81);

        public static string Ve() => ndt[2193] ?? ndu(2193, 2489246, 46);

        public static string VF() => ndt[2194] ?? ndu(2194, 2489292, 34);

        public static string Vf() => ndt[2195] ?? ndu(2195, 2489326, 19);

        public static string VG() => ndt[2196] ?? ndu(2196, 2489345, 51);

        public static string Vg() => ndt[2197] ?? ndu(2197, 2489396, 5);

        public static string VH() => ndt[2198] ?? ndu(2198, 2489401, 9);

        public static string Vh() => ndt[2199] ?? ndu(2199, 2489410, 12);

        public static string VI() => ndt[2200] ?? ndu(2200, 2489422, 38);

        public static string Vi() => ndt[2201] ?? ndu(2201, 2489460, 37);

        public static string VJ() => ndt[2202] ?? ndu(2202, 2489497, 29);

        public static string Vj() => ndt[2203] ?? ndu(2203, 2489526, 12);

        public static string VK() => ndt[2204] ?? ndu(2204, 2489538, 2);

        public static string Vk() => ndt[2205] ?? ndu(2205, 2489540, 4);

        public static string VL() => ndt[2206] ?? ndu(2206, 2489544, 2);

        public static string Vl() => ndt[2207] ?? ndu(2207, 2489546, 4);

        public static string VM() => ndt[2208] ?? ndu(2208, 2489550, 3);

        public static string Vm() => ndt[2209] ?? ndu(2209, 2489553, 5);

        /// <summary>
        /// VN is the only length-1 entry in this stretch, at 2489558. The next start, 2489559,
        /// confirms the plus-one step.
        /// </summary>
        public static string VN() => ndt[2210] ?? ndu(2210, 2489558, 1);

        public static string Vn() => ndt[2211] ?? ndu(2211, 2489559, 3);

        public static string VO() => ndt[2212] ?? ndu(2212, 2489562, 9);

        public static string Vo() => ndt[2213] ?? ndu(2213, 2489571, 2);

        public static string VP() => ndt[2214] ?? ndu(2214, 2489573, 7);

        public static string Vp() => ndt[2215] ?? ndu(2215, 2489580, 6);

        public static string VQ() => ndt[2216] ?? ndu(2216, 2489586, 16);

        public static string Vq() => ndt[2217] ?? ndu(2217, 2489602, 59);

        public static string VR() => ndt[2218] ?? ndu(2218, 2489661, 52);

        public static string Vr() => ndt[2219] ?? ndu(2219, 2489713, 12);

        public static string VS() => ndt[2220] ?? ndu(2220, 2489725, 12);

        public static string Vs() => ndt[2221] ?? ndu(2221, 2489737, 23);

        public static string VT() => ndt[2222] ?? ndu(2222, 2489760, 38);

        public static string Vt() => ndt[2223] ?? ndu(2223, 2489798, 99);

        /// <summary>
        /// VU carries length 117 from start 2489897. Adding 117 gives 2490014, which is exactly
        /// Vu's start on the next accessor.
        /// </summary>
        public static string VU() => ndt[2224] ?? ndu(2224, 2489897, 117);

        public static string Vu() => ndt[2225] ?? ndu(2225, 2490014, 69);

        public static string VV() => ndt[2226] ?? ndu(2226, 2490083, 21);

        public static string Vv() => ndt[2227] ?? ndu(2227, 2490104, 108);

        public static string VW() => ndt[2228] ?? ndu(2228, 2490212, 6);

        public static string Vw() => ndt[2229] ?? ndu(2229, 2490218, 33);

        public static string VX() => ndt[2230] ?? ndu(2230, 2490251, 12);

        public static string Vx() => ndt[2231] ?? ndu(2231, 2490263, 19);

        public static string VY() => ndt[2232] ?? ndu(2232, 2490282, 45);

        public static string Vy() => ndt[2233] ?? ndu(2233, 2490327, 30);

        public static string VZ() => ndt[2234] ?? ndu(2234, 2490357, 21);

        public static string Vz() => ndt[2235] ?? ndu(2235, 2490378, 18);

        public static string vA() => ndt[2236] ?? ndu(2236, 2490396, 12);

        public static string va() => ndt[2237] ?? ndu(2237, 2490408, 42);

        public static string vB() => ndt[2238] ?? ndu(2238, 2490450, 39);

        public static string vb() => ndt[2239] ?? ndu(2239, 2490489, 30);

        public static string vC() => ndt[2240] ?? ndu(2240, 2490519, 27);

        /// <summary>
        /// vc through vi form a block of mostly long ranges, all between 45 and 115 positions. vc
        /// alone spans 102, from 2490546 to just before 2490648.
        /// </summary>
        public static string vc() => ndt[2241] ?? ndu(2241, 2490546, 102);

        public static string vD() => ndt[2242] ?? ndu(2242, 2490648, 88);

        public static string vd() => ndt[2243] ?? ndu(2243, 2490736, 86);

        public static string vE() => ndt[2244] ?? ndu(2244, 2490822, 87);

        public static string ve() => ndt[2245] ?? ndu(2245, 2490909, 115);

        public static string vF() => ndt[2246] ?? ndu(2246, 2491024, 66);

        public static string vf() => ndt[2247] ?? ndu(2247, 2491090, 107);

        public static string vG() => ndt[2248] ?? ndu(2248, 2491197, 85);

        public static string vg() => ndt[2249] ?? ndu(2249, 2491282, 82);

        public static string vH() => ndt[2250] ?? ndu(2250, 2491364, 72);

        public static string vh() => ndt[2251] ?? ndu(2251, 2491436, 45);

        public static string vI() => ndt[2252] ?? ndu(2252, 2491481, 77);

        public static string vi() => ndt[2253] ?? ndu(2253, 2491558, 86);

        public static string vJ() => ndt[2254] ?? ndu(2254, 2491644, 15);

        public static string vj() => ndt[2255] ?? ndu(2255, 2491659, 13);

        public static string vK() => ndt[2256] ?? ndu(2256, 2491672, 39);

        /// <summary>
        /// vk passes length 166 from 2491711, the largest so far in the lowercase v series. vL's
        /// start of 2491877 equals 2491711 plus 166.
        /// </summary>
        public static string vk() => ndt[2257] ?? ndu(2257, 2491711, 166);

        public static string vL() => ndt[2258] ?? ndu(2258, 2491877, 16);

        public static string vl() => ndt[2259] ?? ndu(2259, 2491893, 18);

        public static string vM() => ndt[2260] ?? ndu(2260, 2491911, 12);

        public static string vm() => ndt[2261] ?? ndu(2261, 2491923, 17);

        public static string vN() => ndt[2262] ?? ndu(2262, 2491940, 22);

        public static string vn() => ndt[2263] ?? ndu(2263, 2491962, 18);

        public static string vO() => ndt[2264] ?? ndu(2264, 2491980, 5);

        public static string vo() => ndt[2265] ?? ndu(2265, 2491985, 11);

        public static string vP() => ndt[2266] ?? ndu(2266, 2491996, 24);

        /// <summary>
        /// vp and vq both pass length 10, with vQ's length 6 between them. This gives starts of
        /// 2492020, 2492030 and 2492036, then 2492046 for vR.
        /// </summary>
        public static string vp() => ndt[2267] ?? ndu(2267, 2492020, 10);

        public static string vQ() => ndt[2268] ?? ndu(2268, 2492030, 6);

        public static string vq() => ndt[2269] ?? ndu(2269, 2492036, 10);

        public static string vR() => ndt[2270] ?? ndu(2270, 2492046, 6);

        public static string vr() => ndt[2271] ?? ndu(2271, 2492052, 6);

        public static string vS() => ndt[2272] ?? ndu(2272, 2492058, 6);

        public static string vs() => ndt[2273] ?? ndu(2273, 2492064, 4);

        public static string vT() => ndt[2274] ?? ndu(2274, 2492068, 15);

        public static string vt() => ndt[2275] ?? ndu(2275, 2492083, 13);

        public static string vU() => ndt[2276] ?? ndu(2276, 2492096, 12);

        public static string vu() => ndt[2277] ?? ndu(2277, 2492108, 15);

        public static string vV() => ndt[2278] ?? ndu(2278, 2492123, 30);

        public static string vv() => ndt[2279] ?? ndu(2279, 2492153, 5);

        public static string vW() => ndt[2280] ?? ndu(2280, 2492158, 4);

        public static string vw() => ndt[2281] ?? ndu(2281, 2492162, 5);

        public static string vX() => ndt[2282] ?? ndu(2282, 2492167, 23);

        public static string vx() => ndt[2283] ?? ndu(2283, 2492190, 12);

        public static string vY() => ndt[2284] ?? ndu(2284, 2492202, 3);

        public static string vy() => ndt[2285] ?? ndu(2285, 2492205, 13);

        public static string vZ() => ndt[2286] ?? ndu(2286, 2492218, 48);

        public static string vz() => ndt[2287] ?? ndu(2287, 2492266, 14);

        public static string WA() => ndt[2288] ?? ndu(2288, 2492280, 24);

        public static string Wa() => ndt[2289] ?? ndu(2289, 2492304, 6);

        public static string WB() => ndt[2290] ?? ndu(2290, 2492310, 27);

        public static string Wb() => ndt[2291] ?? ndu(2291, 2492337, 17);

        public static string WC() => ndt[2292] ?? ndu(2292, 2492354, 8);

        public static string Wc() => ndt[2293] ?? ndu(2293, 2492362, 22);

        public static string WD() => ndt[2294] ?? ndu(2294, 2492384, 19);

        public static string Wd() => ndt[2295] ?? ndu(2295, 2492403, 21);

        public static string WE() => ndt[2296] ?? ndu(2296, 2492424, 33);

        public static string We() => ndt[2297] ?? ndu(2297, 2492457, 6);

        public static string WF() => ndt[2298] ?? ndu(2298, 2492463, 14);

        public static string Wf() => ndt[2299] ?? ndu(2299, 2492477, 27);

        public static string WG() => ndt[2300] ?? ndu(2300, 2492504, 22);

        public static string Wg() => ndt[2301] ?? ndu(2301, 2492526, 22);

        public static string WH() => ndt[2302] ?? ndu(2302, 2492548, 32);

        public static string Wh() => ndt[2303] ?? ndu(2303, 2492580, 76);

        /// <summary>
        /// WI passes length 2 at 2492656, a short range sitting between Wh's 76 and Wi's 15. Small
        /// and large entries are interleaved with no alignment or padding between them.
        /// </summary>
        public static string WI() => ndt[2304] ?? ndu(2304, 2492656, 2);

        public static string Wi() => ndt[2305] ?? ndu(2305, 2492658, 15);

        public static string WJ() => ndt[2306] ?? ndu(2306, 2492673, 26);

        /// <summary>
        /// Wj and WK carry the two largest lengths in this file, 291 and 354. Wj runs from 2492699
        /// to 2492990, where WK starts, and WK ends at 2493344, where Wk starts.
        /// </summary>
        public static string Wj() => ndt[2307] ?? ndu(2307, 2492699, 291);

        public static string WK() => ndt[2308] ?? ndu(2308, 2492990, 354);

        public static string Wk() => ndt[2309] ?? ndu(2309, 2493344, 40);

        public static string WL() => ndt[2310] ?? ndu(2310, 2493384, 11);

        public static string Wl() => ndt[2311] ?? ndu(2311, 2493395, 12);

        public static string WM() => ndt[2312] ?? ndu(2312, 2493407, 12);

        public static string Wm() => ndt[2313] ?? ndu(2313, 2493419, 33);

        public static string WN() => ndt[2314] ?? ndu(2314, 2493452, 50);

        public static string Wn() => ndt[2315] ?? ndu(2315, 2493502, 45);

        /// <summary>
        /// WO passes length 90 from 2493547, so Wo starts at 2493637. The wide spread of lengths
        /// here, from 6 to 90 within a few lines, means no fixed stride can be assumed when
        /// locating a given index's range.
        /// </summary>
        public static string WO() => ndt[2316] ?? ndu(2316, 2493547, 90);

        public static string Wo() => ndt[2317] ?? ndu(2317, 2493637, 20);

        public static string WP() => ndt[2318] ?? ndu(2318, 2493657, 53);

        public static string Wp() => ndt[2319] ?? ndu(2319, 2493710, 14);

        public static string WQ() => ndt[2320] ?? ndu(2320, 2493724, 24);

        public static string Wq() => ndt[2321] ?? ndu(2321, 2493748, 6);

        public static string WR() => ndt[2322] ?? ndu(2322, 2493754, 22);

        public static string Wr() => ndt[2323] ?? ndu(2323, 2493776, 13);

        public static string WS() => ndt[2324] ?? ndu(2324, 2493789, 9);

        public static string Ws() => ndt[2325] ?? ndu(2325, 2493798, 10);

        public static string WT() => ndt[2326] ?? ndu(2326, 2493808, 35);

        public static string Wt() => ndt[2327] ?? ndu(2327, 2493843, 74);

        public static string WU() => ndt[2328] ?? ndu(2328, 2493917, 85);

        public static string Wu() => ndt[2329] ?? ndu(2329, 2494002, 12);

        public static string WV() => ndt[2330] ?? ndu(2330, 2494014, 14);

        public static string Wv() => ndt[2331] ?? ndu(2331, 2494028, 8);

        /// <summary>
        /// WW, Ww and WX span 82, 104 and 65 positions from 2494036. Together they end at 2494287,
        /// where Wx's four-position range starts.
        /// </summary>
        public static string WW() => ndt[2332] ?? ndu(2332, 2494036, 82);

        public static string Ww() => ndt[2333] ?? ndu(2333, 2494118, 104);

        public static string WX() => ndt[2334] ?? ndu(2334, 2494222, 65);

        public static string Wx() => ndt[2335] ?? ndu(2335, 2494287, 4);

        public static string WY() => ndt[2336] ?? ndu(2336, 2494291, 85);

        public static string Wy() => ndt[2337] ?? ndu(2337, 2494376, 82);

        public static string WZ() => ndt[2338] ?? ndu(2338, 2494458, 84);

        public static string Wz() => ndt[2339] ?? ndu(2339, 2494542, 4);

        public static string wA() => ndt[2340] ?? ndu(2340, 2494546, 21);

        /// <summary>
        /// wa passes length 152 from 2494567, so wB starts at 2494719. The index and the start must
        /// both advance past wa even though only the start grows by more than one.
        /// </summary>
        public static string wa() => ndt[2341] ?? ndu(2341, 2494567, 152);

        public static string wB() => ndt[2342] ?? ndu(2342, 2494719, 48);

        public static string wb() => ndt[2343] ?? ndu(2343, 2494767, 25);

        public static string wC() => ndt[2344] ?? ndu(2344, 2494792, 24);

        public static string wc() => ndt[2345] ?? ndu(2345, 2494816, 12);

        public static string wD() => ndt[2346] ?? ndu(2346, 2494828, 18);

        /// <summary>
        /// wd, wE and we pass 137, 157 and 114 from 2494846. They cover 408 positions in total, and
        /// wF starts at 2495254.
        /// </summary>
        public static string wd() => ndt[2347] ?? ndu(2347, 2494846, 137);

        public static string wE() => ndt[2348] ?? ndu(2348, 2494983, 157);

        public static string we() => ndt[2349] ?? ndu(2349, 2495140, 114);

        public static string wF() => ndt[2350] ?? ndu(2350, 2495254, 6);

        public static string wf() => ndt[2351] ?? ndu(2351, 2495260, 6);

        public static string wG() => ndt[2352] ?? ndu(2352, 2495266, 47);

        public static string wg() => ndt[2353] ?? ndu(2353, 2495313, 21);

        public static string wH() => ndt[2354] ?? ndu(2354, 2495334, 55);

        public static string wh() => ndt[2355] ?? ndu(2355, 2495389, 57);

        public static string wI() => ndt[2356] ?? ndu(2356, 2495446, 64);

        public static string wi() => ndt[2357] ?? ndu(2357, 2495510, 35);

        /// <summary>
        /// From wJ through wm, every length falls between 39 and 67, and each start is still the
        /// previous start plus its length. For example, wk starts at 2495732, which is wK's 2495670
        /// plus 62.
        /// </summary>
        public static string wJ() => ndt[2358] ?? ndu(2358, 2495545, 66);

        public static string wj() => ndt[2359] ?? ndu(2359, 2495611, 59);

        public static string wK() => ndt[2360] ?? ndu(2360, 2495670, 62);

        public static string wk() => ndt[2361] ?? ndu(2361, 2495732, 67);

        public static string wL() => ndt[2362] ?? ndu(2362, 2495799, 43);

        public static string wl() => ndt[2363] ?? ndu(2363, 2495842, 48);

        public static string wM() => ndt[2364] ?? ndu(2364, 2495890, 39);

        public static string wm() => ndt[2365] ?? ndu(2365, 2495929, 42);

        public static string wN() => ndt[2366] ?? ndu(2366, 2495971, 15);

        public static string wn() => ndt[2367] ?? ndu(2367, 2495986, 15);

        public static string wO() => ndt[2368] ?? ndu(2368, 2496001, 49);

        public static string wo() => ndt[2369] ?? ndu(2369, 2496050, 6);

        /// <summary>
        /// Last accessor in this run: index 2370, start 2496056, length 14, ending before 2496070.
        /// Across all 328 accessors the ranges cover exactly 2496070 minus 2487070, which is 9000
        /// positions. An accessor added after this one would keep the chain only by starting at
        /// 2496070 with index 2371.
        /// </summary>
        public static string wP() => ndt[2370] ?? ndu(2370, 2496056, 14);
    }
}
