/*
 * Lazily turns fixed byte ranges of one shared UTF-8 buffer into strings and keeps each result for
 * reuse. Every public accessor StringN owns cache slot N and a hard-coded offset and length. It
 * returns that slot when it is non-null, and otherwise calls Decode, which decodes the range,
 * writes it into slot N and hands it back. The ranges sit end to end with no gaps or overlaps,
 * each offset being the previous offset plus the previous length, from 0 up to 12386. Both static
 * arrays must be assigned before the first accessor runs, data with at least 12386 bytes and cache
 * with at least 354 slots.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Elsa
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal partial class StringTable
    {
        /// <summary>
        /// Source bytes for every accessor, read only by Decode through Encoding.UTF8. It has no
        /// initializer, so it starts null, and a Decode call while it is still null throws
        /// ArgumentNullException from GetString. The StructLayout attribute on the class concerns
        /// instance field order and string marshaling; this field and the next are static, so the
        /// attribute does not place either of them.
        /// </summary>
        internal static byte[] data;
        /// <summary>
        /// Slot N holds the text of StringN, or null while it has not been decoded. Null is the
        /// only not-yet marker, so setting a slot back to null makes the next call decode again.
        /// This array also starts null, and while it is null an accessor throws
        /// NullReferenceException on its first read, before Decode is reached. Accessor numbers run
        /// from 0 to 353, so an array with fewer than 354 slots makes the higher accessors throw
        /// IndexOutOfRangeException.
        /// </summary>
        internal static string[] cache;

        /// <summary>
        /// Shared slow path behind every accessor: index names the cache slot, while offset and
        /// length give a byte range in data. Each accessor passes its own number as index, which
        /// ties slot N to StringN. An index that differed from the caller's number would fill
        /// another slot and leave the caller's own slot null, so that caller would decode again on
        /// every call.
        /// </summary>
        private static string Decode(int index, int offset, int length)
        {
            // Decodes exactly length bytes starting at offset. GetString throws
            // ArgumentOutOfRangeException when either value is negative or offset plus length
            // passes data.Length, and the exception leaves the slot null. Byte sequences that are
            // not valid UTF-8 do not throw; Encoding.UTF8 replaces them with U+FFFD. Length counts
            // bytes, not characters: a 3-byte range of three ASCII bytes gives a 3-character
            // string, while one holding a single three-byte character gives a 1-character string.
            string text = Encoding.UTF8.GetString(data, offset, length);
            // Storing the result before returning is what makes later calls cheap: once the slot
            // is non-null, the accessor's ?? never reaches Decode again. There is no lock, so two
            // threads making the first call together may both decode and both write. Each writes a
            // string with the same content, the last write stays, and the two callers can hold
            // different but equal instances.
            cache[index] = text;
            // Returns the very instance just stored, so the first caller and later cache hits
            // normally share one object.
            return text;
        }

        public static string String0()
        {
            // The ?? operator evaluates Decode only when cache[0] is null, so in single-threaded
            // use the range is read at most once. Here the range is bytes 0 through 57, 58 in all.
            // The next free byte is 58, which is exactly where String1 begins.
            return cache[0] ?? Decode(0, 0, 58);
        }

        public static string String1()
        {
            // Covers bytes 58 to 82: 58 + 25 = 83, the offset String2 starts from, which keeps the
            // table gap-free.
            return cache[1] ?? Decode(1, 58, 25);
        }

        public static string String2()
        {
            // Once slot 2 is filled, this method no longer reads data. Bytes changed in data
            // afterwards are therefore not seen by String2 until slot 2 is set back to null.
            return cache[2] ?? Decode(2, 83, 60);
        }

        public static string String3()
        {
            // When slot 3 is already set, the method returns after one array read and a null test.
            // Only the first call pays for decoding bytes 143 to 170.
            return cache[3] ?? Decode(3, 143, 28);
        }

        public static string String4()
        {
            return cache[4] ?? Decode(4, 171, 16);
        }

        public static string String5()
        {
            // Covers bytes 187 to 217: 187 + 31 = 218, where the 3-byte range of String6 begins.
            return cache[5] ?? Decode(5, 187, 31);
        }

        public static string String6()
        {
            // Only three bytes, 218 to 220. The resulting string can be one to three characters
            // long, depending on how those bytes form UTF-8 sequences, so callers should not
            // assume its character count equals the length passed here.
            return cache[6] ?? Decode(6, 218, 3);
        }

        public static string String7()
        {
            return cache[7] ?? Decode(7, 221, 19);
        }

        public static string String8()
        {
            // A 99-byte range from 240 to 338; 240 + 99 = 339, the offset String9 uses.
            return cache[8] ?? Decode(8, 240, 99);
        }

        public static string String9()
        {
            return cache[9] ?? Decode(9, 339, 29);
        }

        public static string String10()
        {
            return cache[10] ?? Decode(10, 368, 34);
        }

        public static string String11()
        {
            return cache[11] ?? Decode(11, 402, 58);
        }

        public static string String12()
        {
            return cache[12] ?? Decode(12, 460, 48);
        }

        public static string String13()
        {
            // Covers the 93 bytes from 508 to 600; the following accessor starts at 601.
            return cache[13] ?? Decode(13, 508, 93);
        }

        public static string String14()
        {
            return cache[14] ?? Decode(14, 601, 31);
        }

        public static string String15()
        {
            return cache[15] ?? Decode(15, 632, 75);
        }

        public static string String16()
        {
            // Covers 46 bytes, 707 to 752; 707 + 46 = 753, the offset of String17.
            return cache[16] ?? Decode(16, 707, 46);
        }

        public static string String17()
        {
            return cache[17] ?? Decode(17, 753, 33);
        }

        public static string String18()
        {
            return cache[18] ?? Decode(18, 786, 34);
        }

        public static string String19()
        {
            return cache[19] ?? Decode(19, 820, 17);
        }

        public static string String20()
        {
            // Covers the 69 bytes from 837 to 905. The string is built once and then served from
            // slot 20 on every later call.
            return cache[20] ?? Decode(20, 837, 69);
        }

        public static string String21()
        {
            return cache[21] ?? Decode(21, 906, 31);
        }

        public static string String22()
        {
            return cache[22] ?? Decode(22, 937, 47);
        }

        public static string String23()
        {
            return cache[23] ?? Decode(23, 984, 30);
        }

        public static string String24()
        {
            return cache[24] ?? Decode(24, 1014, 34);
        }

        public static string String25()
        {
            return cache[25] ?? Decode(25, 1048, 32);
        }

        public static string String26()
        {
            return cache[26] ?? Decode(26, 1080, 34);
        }

        public static string String27()
        {
            return cache[27] ?? Decode(27, 1114, 30);
        }

        public static string String28()
        {
            return cache[28] ?? Decode(28, 1144, 46);
        }

        public static string String29()
        {
            return cache[29] ?? Decode(29, 1190, 16);
        }

        public static string String30()
        {
            // Covers bytes 1206 to 1249. The first call returns the string GetString just built,
            // and later calls return the stored reference.
            return cache[30] ?? Decode(30, 1206, 44);
        }

        public static string String31()
        {
            return cache[31] ?? Decode(31, 1250, 52);
        }

        public static string String32()
        {
            return cache[32] ?? Decode(32, 1302, 46);
        }

        public static string String33()
        {
            return cache[33] ?? Decode(33, 1348, 47);
        }

        public static string String34()
        {
            return cache[34] ?? Decode(34, 1395, 62);
        }

        public static string String35()
        {
            return cache[35] ?? Decode(35, 1457, 16);
        }

        public static string String36()
        {
            return cache[36] ?? Decode(36, 1473, 19);
        }

        public static string String37()
        {
            return cache[37] ?? Decode(37, 1492, 30);
        }

        public static string String38()
        {
            return cache[38] ?? Decode(38, 1522, 33);
        }

        public static string String39()
        {
            return cache[39] ?? Decode(39, 1555, 48);
        }

        public static string String40()
        {
            // Covers 31 bytes, 1603 to 1633, directly followed by the 30 bytes of String41 at 1634
            // to 1663.
            return cache[40] ?? Decode(40, 1603, 31);
        }

        public static string String41()
        {
            return cache[41] ?? Decode(41, 1634, 30);
        }

        public static string String42()
        {
            return cache[42] ?? Decode(42, 1664, 86);
        }

        public static string String43()
        {
            return cache[43] ?? Decode(43, 1750, 45);
        }

        public static string String44()
        {
            return cache[44] ?? Decode(44, 1795, 78);
        }

        public static string String45()
        {
            return cache[45] ?? Decode(45, 1873, 49);
        }

        public static string String46()
        {
            return cache[46] ?? Decode(46, 1922, 24);
        }

        public static string String47()
        {
            return cache[47] ?? Decode(47, 1946, 48);
        }

        public static string String48()
        {
            return cache[48] ?? Decode(48, 1994, 50);
        }

        public static string String49()
        {
            return cache[49] ?? Decode(49, 2044, 42);
        }

        public static string String50()
        {
            // Covers 102 bytes from 2086 to 2187, one of the longer ranges; 2086 + 102 = 2188, the
            // start of String51.
            return cache[50] ?? Decode(50, 2086, 102);
        }

        public static string String51()
        {
            return cache[51] ?? Decode(51, 2188, 32);
        }

        public static string String52()
        {
            return cache[52] ?? Decode(52, 2220, 17);
        }

        public static string String53()
        {
            return cache[53] ?? Decode(53, 2237, 18);
        }

        public static string String54()
        {
            return cache[54] ?? Decode(54, 2255, 32);
        }

        public static string String55()
        {
            return cache[55] ?? Decode(55, 2287, 17);
        }

        public static string String56()
        {
            // Covers 68 bytes, 2304 to 2371; 2304 + 68 = 2372, where String57 starts.
            return cache[56] ?? Decode(56, 2304, 68);
        }

        public static string String57()
        {
            return cache[57] ?? Decode(57, 2372, 28);
        }

        public static string String58()
        {
            return cache[58] ?? Decode(58, 2400, 17);
        }

        public static string String59()
        {
            return cache[59] ?? Decode(59, 2417, 72);
        }

        public static string String60()
        {
            return cache[60] ?? Decode(60, 2489, 43);
        }

        public static string String61()
        {
            return cache[61] ?? Decode(61, 2532, 18);
        }

        public static string String62()
        {
            return cache[62] ?? Decode(62, 2550, 28);
        }

        public static string String63()
        {
            return cache[63] ?? Decode(63, 2578, 32);
        }

        public static string String64()
        {
            return cache[64] ?? Decode(64, 2610, 77);
        }

        public static string String65()
        {
            return cache[65] ?? Decode(65, 2687, 72);
        }

        public static string String66()
        {
            // Covers bytes 2759 to 2812. GetString never returns null, so this accessor, like
            // every other, yields either a non-null string or an exception.
            return cache[66] ?? Decode(66, 2759, 54);
        }

        public static string String67()
        {
            return cache[67] ?? Decode(67, 2813, 49);
        }

        public static string String68()
        {
            return cache[68] ?? Decode(68, 2862, 65);
        }

        public static string String69()
        {
            return cache[69] ?? Decode(69, 2927, 27);
        }

        public static string String70()
        {
            return cache[70] ?? Decode(70, 2954, 33);
        }

        public static string String71()
        {
            return cache[71] ?? Decode(71, 2987, 41);
        }

        public static string String72()
        {
            return cache[72] ?? Decode(72, 3028, 51);
        }

        public static string String73()
        {
            return cache[73] ?? Decode(73, 3079, 48);
        }

        public static string String74()
        {
            return cache[74] ?? Decode(74, 3127, 39);
        }

        public static string String75()
        {
            return cache[75] ?? Decode(75, 3166, 30);
        }

        public static string String76()
        {
            // Covers 43 bytes from 3196 to 3238, then String77 takes 41 more, 3239 to 3279.
            return cache[76] ?? Decode(76, 3196, 43);
        }

        public static string String77()
        {
            return cache[77] ?? Decode(77, 3239, 41);
        }

        public static string String78()
        {
            return cache[78] ?? Decode(78, 3280, 14);
        }

        public static string String79()
        {
            return cache[79] ?? Decode(79, 3294, 27);
        }

        public static string String80()
        {
            return cache[80] ?? Decode(80, 3321, 45);
        }

        public static string String81()
        {
            return cache[81] ?? Decode(81, 3366, 16);
        }

        public static string String82()
        {
            return cache[82] ?? Decode(82, 3382, 29);
        }

        public static string String83()
        {
            return cache[83] ?? Decode(83, 3411, 38);
        }

        public static string String84()
        {
            return cache[84] ?? Decode(84, 3449, 28);
        }

        public static string String85()
        {
            return cache[85] ?? Decode(85, 3477, 31);
        }

        public static string String86()
        {
            return cache[86] ?? Decode(86, 3508, 62);
        }

        public static string String87()
        {
            // Slots are independent: decoding slot 87 fills only cache[87] and leaves every other
            // slot as it was, so accessors can be called in any order. This range is the 99 bytes
            // from 3570 to 3668.
            return cache[87] ?? Decode(87, 3570, 99);
        }

        public static string String88()
        {
            return cache[88] ?? Decode(88, 3669, 47);
        }

        public static string String89()
        {
            return cache[89] ?? Decode(89, 3716, 27);
        }

        public static string String90()
        {
            return cache[90] ?? Decode(90, 3743, 26);
        }

        public static string String91()
        {
            return cache[91] ?? Decode(91, 3769, 20);
        }

        public static string String92()
        {
            return cache[92] ?? Decode(92, 3789, 24);
        }

        public static string String93()
        {
            return cache[93] ?? Decode(93, 3813, 39);
        }

        public static string String94()
        {
            return cache[94] ?? Decode(94, 3852, 56);
        }

        public static string String95()
        {
            return cache[95] ?? Decode(95, 3908, 39);
        }

        public static string String96()
        {
            // Covers 23 bytes, 3947 to 3969. If data is shorter than 3970 bytes, GetString throws
            // and slot 96 stays null, so the next call tries again.
            return cache[96] ?? Decode(96, 3947, 23);
        }

        public static string String97()
        {
            return cache[97] ?? Decode(97, 3970, 31);
        }

        public static string String98()
        {
            return cache[98] ?? Decode(98, 4001, 17);
        }

        public static string String99()
        {
            return cache[99] ?? Decode(99, 4018, 51);
        }

        public static string String100()
        {
            return cache[100] ?? Decode(100, 4069, 62);
        }

        public static string String101()
        {
            return cache[101] ?? Decode(101, 4131, 33);
        }

        public static string String102()
        {
            return cache[102] ?? Decode(102, 4164, 38);
        }

        public static string String103()
        {
            return cache[103] ?? Decode(103, 4202, 24);
        }

        public static string String104()
        {
            return cache[104] ?? Decode(104, 4226, 17);
        }

        public static string String105()
        {
            // Covers six bytes from 4243 to 4248; String106 then takes the next five, 4249 to
            // 4253.
            return cache[105] ?? Decode(105, 4243, 6);
        }

        public static string String106()
        {
            return cache[106] ?? Decode(106, 4249, 5);
        }

        public static string String107()
        {
            return cache[107] ?? Decode(107, 4254, 15);
        }

        public static string String108()
        {
            return cache[108] ?? Decode(108, 4269, 19);
        }

        public static string String109()
        {
            return cache[109] ?? Decode(109, 4288, 10);
        }

        public static string String110()
        {
            // A single byte at 4298. A byte below 0x80 decodes to that one character; a byte at
            // 0x80 or above cannot form a complete UTF-8 sequence on its own and becomes U+FFFD.
            return cache[110] ?? Decode(110, 4298, 1);
        }

        public static string String111()
        {
            return cache[111] ?? Decode(111, 4299, 8);
        }

        public static string String112()
        {
            return cache[112] ?? Decode(112, 4307, 9);
        }

        public static string String113()
        {
            return cache[113] ?? Decode(113, 4316, 13);
        }

        public static string String114()
        {
            return cache[114] ?? Decode(114, 4329, 5);
        }

        public static string String115()
        {
            return cache[115] ?? Decode(115, 4334, 4);
        }

        public static string String116()
        {
            return cache[116] ?? Decode(116, 4338, 10);
        }

        public static string String117()
        {
            return cache[117] ?? Decode(117, 4348, 4);
        }

        public static string String118()
        {
            return cache[118] ?? Decode(118, 4352, 80);
        }

        public static string String119()
        {
            // Covers 132 bytes, 4432 to 4563, after which String120 covers the 2 bytes 4564 and
            // 4565.
            return cache[119] ?? Decode(119, 4432, 132);
        }

        public static string String120()
        {
            return cache[120] ?? Decode(120, 4564, 2);
        }

        public static string String121()
        {
            return cache[121] ?? Decode(121, 4566, 6);
        }

        public static string String122()
        {
            return cache[122] ?? Decode(122, 4572, 68);
        }

        public static string String123()
        {
            return cache[123] ?? Decode(123, 4640, 102);
        }

        public static string String124()
        {
            return cache[124] ?? Decode(124, 4742, 14);
        }

        public static string String125()
        {
            return cache[125] ?? Decode(125, 4756, 12);
        }

        public static string String126()
        {
            // Covers 18 bytes from 4768 to 4785, then String127 covers 4786 to 4804.
            return cache[126] ?? Decode(126, 4768, 18);
        }

        public static string String127()
        {
            return cache[127] ?? Decode(127, 4786, 19);
        }

        public static string String128()
        {
            return cache[128] ?? Decode(128, 4805, 10);
        }

        public static string String129()
        {
            return cache[129] ?? Decode(129, 4815, 14);
        }

        public static string String130()
        {
            return cache[130] ?? Decode(130, 4829, 21);
        }

        public static string String131()
        {
            return cache[131] ?? Decode(131, 4850, 4);
        }

        public static string String132()
        {
            return cache[132] ?? Decode(132, 4854, 35);
        }

        public static string String133()
        {
            return cache[133] ?? Decode(133, 4889, 37);
        }

        public static string String134()
        {
            // Covers 166 bytes from 4926 to 5091; 4926 + 166 = 5092, the offset of String135.
            return cache[134] ?? Decode(134, 4926, 166);
        }

        public static string String135()
        {
            return cache[135] ?? Decode(135, 5092, 103);
        }

        public static string String136()
        {
            return cache[136] ?? Decode(136, 5195, 116);
        }

        public static string String137()
        {
            return cache[137] ?? Decode(137, 5311, 16);
        }

        public static string String138()
        {
            return cache[138] ?? Decode(138, 5327, 19);
        }

        public static string String139()
        {
            return cache[139] ?? Decode(139, 5346, 18);
        }

        public static string String140()
        {
            return cache[140] ?? Decode(140, 5364, 26);
        }

        public static string String141()
        {
            return cache[141] ?? Decode(141, 5390, 10);
        }

        public static string String142()
        {
            return cache[142] ?? Decode(142, 5400, 7);
        }

        public static string String143()
        {
            return cache[143] ?? Decode(143, 5407, 23);
        }

        public static string String144()
        {
            return cache[144] ?? Decode(144, 5430, 79);
        }

        public static string String145()
        {
            return cache[145] ?? Decode(145, 5509, 75);
        }

        public static string String146()
        {
            // Covers 131 bytes from 5584 to 5714; 5584 + 131 = 5715, the start of String147.
            return cache[146] ?? Decode(146, 5584, 131);
        }

        public static string String147()
        {
            return cache[147] ?? Decode(147, 5715, 17);
        }

        public static string String148()
        {
            return cache[148] ?? Decode(148, 5732, 48);
        }

        public static string String149()
        {
            return cache[149] ?? Decode(149, 5780, 87);
        }

        public static string String150()
        {
            return cache[150] ?? Decode(150, 5867, 36);
        }

        public static string String151()
        {
            return cache[151] ?? Decode(151, 5903, 27);
        }

        public static string String152()
        {
            return cache[152] ?? Decode(152, 5930, 59);
        }

        public static string String153()
        {
            return cache[153] ?? Decode(153, 5989, 27);
        }

        public static string String154()
        {
            return cache[154] ?? Decode(154, 6016, 19);
        }

        public static string String155()
        {
            // Covers 249 bytes, 6035 to 6283. A range this long is still decoded in one GetString
            // call, and the cost is paid only on the first access.
            return cache[155] ?? Decode(155, 6035, 249);
        }

        public static string String156()
        {
            return cache[156] ?? Decode(156, 6284, 76);
        }

        public static string String157()
        {
            return cache[157] ?? Decode(157, 6360, 77);
        }

        public static string String158()
        {
            return cache[158] ?? Decode(158, 6437, 201);
        }

        public static string String159()
        {
            return cache[159] ?? Decode(159, 6638, 19);
        }

        public static string String160()
        {
            return cache[160] ?? Decode(160, 6657, 38);
        }

        public static string String161()
        {
            // At 269 bytes, 6695 to 6963, this is the longest single range in the table. data must
            // hold at least 6964 bytes for this accessor alone to succeed.
            return cache[161] ?? Decode(161, 6695, 269);
        }

        public static string String162()
        {
            return cache[162] ?? Decode(162, 6964, 89);
        }

        public static string String163()
        {
            return cache[163] ?? Decode(163, 7053, 90);
        }

        public static string String164()
        {
            // Covers 200 bytes from 7143 to 7342; String165 starts at 7343.
            return cache[164] ?? Decode(164, 7143, 200);
        }

        public static string String165()
        {
            return cache[165] ?? Decode(165, 7343, 33);
        }

        public static string String166()
        {
            return cache[166] ?? Decode(166, 7376, 65);
        }

        public static string String167()
        {
            return cache[167] ?? Decode(167, 7441, 57);
        }

        public static string String168()
        {
            return cache[168] ?? Decode(168, 7498, 21);
        }

        public static string String169()
        {
            return cache[169] ?? Decode(169, 7519, 11);
        }

        public static string String170()
        {
            return cache[170] ?? Decode(170, 7530, 26);
        }

        public static string String171()
        {
            return cache[171] ?? Decode(171, 7556, 25);
        }

        public static string String172()
        {
            return cache[172] ?? Decode(172, 7581, 25);
        }

        public static string String173()
        {
            return cache[173] ?? Decode(173, 7606, 27);
        }

        public static string String174()
        {
            return cache[174] ?? Decode(174, 7633, 35);
        }

        public static string String175()
        {
            return cache[175] ?? Decode(175, 7668, 25);
        }

        public static string String176()
        {
            // Covers 20 bytes, 7693 to 7712, ending just before String177 at 7713.
            return cache[176] ?? Decode(176, 7693, 20);
        }

        public static string String177()
        {
            return cache[177] ?? Decode(177, 7713, 32);
        }

        public static string String178()
        {
            return cache[178] ?? Decode(178, 7745, 23);
        }

        public static string String179()
        {
            return cache[179] ?? Decode(179, 7768, 29);
        }

        public static string String180()
        {
            return cache[180] ?? Decode(180, 7797, 36);
        }

        public static string String181()
        {
            return cache[181] ?? Decode(181, 7833, 40);
        }

        public static string String182()
        {
            return cache[182] ?? Decode(182, 7873, 34);
        }

        public static string String183()
        {
            return cache[183] ?? Decode(183, 7907, 36);
        }

        public static string String184()
        {
            return cache[184] ?? Decode(184, 7943, 43);
        }

        public static string String185()
        {
            return cache[185] ?? Decode(185, 7986, 27);
        }

        public static string String186()
        {
            // Covers two bytes, 8013 and 8014; String187 resumes at 8015.
            return cache[186] ?? Decode(186, 8013, 2);
        }

        public static string String187()
        {
            return cache[187] ?? Decode(187, 8015, 45);
        }

        public static string String188()
        {
            return cache[188] ?? Decode(188, 8060, 5);
        }

        public static string String189()
        {
            return cache[189] ?? Decode(189, 8065, 11);
        }

        public static string String190()
        {
            return cache[190] ?? Decode(190, 8076, 44);
        }

        public static string String191()
        {
            return cache[191] ?? Decode(191, 8120, 96);
        }

        public static string String192()
        {
            return cache[192] ?? Decode(192, 8216, 19);
        }

        public static string String193()
        {
            return cache[193] ?? Decode(193, 8235, 19);
        }

        public static string String194()
        {
            return cache[194] ?? Decode(194, 8254, 21);
        }

        public static string String195()
        {
            return cache[195] ?? Decode(195, 8275, 23);
        }

        public static string String196()
        {
            // Covers 56 bytes from 8298 to 8353; String197 continues with 11 bytes at 8354.
            return cache[196] ?? Decode(196, 8298, 56);
        }

        public static string String197()
        {
            return cache[197] ?? Decode(197, 8354, 11);
        }

        public static string String198()
        {
            return cache[198] ?? Decode(198, 8365, 64);
        }

        public static string String199()
        {
            return cache[199] ?? Decode(199, 8429, 11);
        }

        public static string String200()
        {
            return cache[200] ?? Decode(200, 8440, 28);
        }

        public static string String201()
        {
            return cache[201] ?? Decode(201, 8468, 23);
        }

        public static string String202()
        {
            return cache[202] ?? Decode(202, 8491, 67);
        }

        public static string String203()
        {
            return cache[203] ?? Decode(203, 8558, 71);
        }

        public static string String204()
        {
            return cache[204] ?? Decode(204, 8629, 37);
        }

        public static string String205()
        {
            return cache[205] ?? Decode(205, 8666, 41);
        }

        public static string String206()
        {
            // Covers three bytes, 8707 to 8709, followed by the 2-byte range of String207 at 8710
            // and 8711.
            return cache[206] ?? Decode(206, 8707, 3);
        }

        public static string String207()
        {
            return cache[207] ?? Decode(207, 8710, 2);
        }

        public static string String208()
        {
            return cache[208] ?? Decode(208, 8712, 57);
        }

        public static string String209()
        {
            return cache[209] ?? Decode(209, 8769, 34);
        }

        public static string String210()
        {
            return cache[210] ?? Decode(210, 8803, 30);
        }

        public static string String211()
        {
            return cache[211] ?? Decode(211, 8833, 5);
        }

        public static string String212()
        {
            return cache[212] ?? Decode(212, 8838, 11);
        }

        public static string String213()
        {
            return cache[213] ?? Decode(213, 8849, 15);
        }

        public static string String214()
        {
            return cache[214] ?? Decode(214, 8864, 13);
        }

        public static string String215()
        {
            return cache[215] ?? Decode(215, 8877, 4);
        }

        public static string String216()
        {
            return cache[216] ?? Decode(216, 8881, 29);
        }

        public static string String217()
        {
            return cache[217] ?? Decode(217, 8910, 8);
        }

        public static string String218()
        {
            return cache[218] ?? Decode(218, 8918, 15);
        }

        public static string String219()
        {
            // The only zero-length range in the table. GetString with a count of 0 returns an
            // empty string without reading any byte, and it accepts offset 8933 even when that
            // equals data.Length. The empty string is non-null, so it is cached like any other
            // result and Decode is not called again for slot 219.
            return cache[219] ?? Decode(219, 8933, 0);
        }

        public static string String220()
        {
            // Also starts at 8933, because String219 consumed no bytes. This range covers 8933 to
            // 8945, 13 bytes, and ends where String221 begins at 8946.
            return cache[220] ?? Decode(220, 8933, 13);
        }

        public static string String221()
        {
            return cache[221] ?? Decode(221, 8946, 14);
        }

        public static string String222()
        {
            return cache[222] ?? Decode(222, 8960, 20);
        }

        public static string String223()
        {
            return cache[223] ?? Decode(223, 8980, 21);
        }

        public static string String224()
        {
            return cache[224] ?? Decode(224, 9001, 18);
        }

        public static string String225()
        {
            return cache[225] ?? Decode(225, 9019, 49);
        }

        public static string String226()
        {
            return cache[226] ?? Decode(226, 9068, 24);
        }

        public static string String227()
        {
            // Covers 168 bytes from 9092 to 9259; 9092 + 168 = 9260, the start of String228.
            return cache[227] ?? Decode(227, 9092, 168);
        }

        public static string String228()
        {
            return cache[228] ?? Decode(228, 9260, 56);
        }

        public static string String229()
        {
            return cache[229] ?? Decode(229, 9316, 49);
        }

        public static string String230()
        {
            return cache[230] ?? Decode(230, 9365, 25);
        }

        public static string String231()
        {
            return cache[231] ?? Decode(231, 9390, 26);
        }

        public static string String232()
        {
            return cache[232] ?? Decode(232, 9416, 44);
        }

        public static string String233()
        {
            return cache[233] ?? Decode(233, 9460, 35);
        }

        public static string String234()
        {
            return cache[234] ?? Decode(234, 9495, 70);
        }

        public static string String235()
        {
            return cache[235] ?? Decode(235, 9565, 27);
        }

        public static string String236()
        {
            // Covers 26 bytes, 9592 to 9617, then String237 takes 45 bytes from 9618 to 9662.
            return cache[236] ?? Decode(236, 9592, 26);
        }

        public static string String237()
        {
            return cache[237] ?? Decode(237, 9618, 45);
        }

        public static string String238()
        {
            return cache[238] ?? Decode(238, 9663, 29);
        }

        public static string String239()
        {
            return cache[239] ?? Decode(239, 9692, 65);
        }

        public static string String240()
        {
            // Covers three bytes, 9757 to 9759, the last step before String241 at 9760.
            return cache[240] ?? Decode(240, 9757, 3);
        }

        public static string String241()
        {
            return cache[241] ?? Decode(241, 9760, 20);
        }

        public static string String242()
        {
            return cache[242] ?? Decode(242, 9780, 20);
        }

        public static string String243()
        {
            return cache[243] ?? Decode(243, 9800, 23);
        }

        public static string String244()
        {
            return cache[244] ?? Decode(244, 9823, 25);
        }

        public static string String245()
        {
            return cache[245] ?? Decode(245, 9848, 21);
        }

        public static string String246()
        {
            return cache[246] ?? Decode(246, 9869, 18);
        }

        public static string String247()
        {
            return cache[247] ?? Decode(247, 9887, 16);
        }

        public static string String248()
        {
            return cache[248] ?? Decode(248, 9903, 24);
        }

        public static string String249()
        {
            return cache[249] ?? Decode(249, 9927, 17);
        }

        public static string String250()
        {
            return cache[250] ?? Decode(250, 9944, 20);
        }

        public static string String251()
        {
            return cache[251] ?? Decode(251, 9964, 18);
        }

        public static string String252()
        {
            return cache[252] ?? Decode(252, 9982, 26);
        }

        public static string String253()
        {
            // Covers nine bytes, 10008 to 10016; String254 continues at 10017.
            return cache[253] ?? Decode(253, 10008, 9);
        }

        public static string String254()
        {
            return cache[254] ?? Decode(254, 10017, 12);
        }

        public static string String255()
        {
            return cache[255] ?? Decode(255, 10029, 16);
        }

        public static string String256()
        {
            return cache[256] ?? Decode(256, 10045, 14);
        }

        public static string String257()
        {
            return cache[257] ?? Decode(257, 10059, 11);
        }

        public static string String258()
        {
            return cache[258] ?? Decode(258, 10070, 17);
        }

        public static string String259()
        {
            return cache[259] ?? Decode(259, 10087, 19);
        }

        public static string String260()
        {
            return cache[260] ?? Decode(260, 10106, 20);
        }

        public static string String261()
        {
            return cache[261] ?? Decode(261, 10126, 18);
        }

        public static string String262()
        {
            return cache[262] ?? Decode(262, 10144, 20);
        }

        public static string String263()
        {
            return cache[263] ?? Decode(263, 10164, 15);
        }

        public static string String264()
        {
            return cache[264] ?? Decode(264, 10179, 9);
        }

        public static string String265()
        {
            // A single byte at 10188, decoded by the same one-byte rule as String110; String266
            // then starts at 10189.
            return cache[265] ?? Decode(265, 10188, 1);
        }

        public static string String266()
        {
            return cache[266] ?? Decode(266, 10189, 13);
        }

        public static string String267()
        {
            return cache[267] ?? Decode(267, 10202, 1);
        }

        public static string String268()
        {
            return cache[268] ?? Decode(268, 10203, 6);
        }

        public static string String269()
        {
            return cache[269] ?? Decode(269, 10209, 22);
        }

        public static string String270()
        {
            return cache[270] ?? Decode(270, 10231, 7);
        }

        public static string String271()
        {
            return cache[271] ?? Decode(271, 10238, 10);
        }

        public static string String272()
        {
            return cache[272] ?? Decode(272, 10248, 12);
        }

        public static string String273()
        {
            return cache[273] ?? Decode(273, 10260, 45);
        }

        public static string String274()
        {
            // Covers 132 bytes from 10305 to 10436, the same length as String119; 10305 + 132 =
            // 10437, where String275 begins.
            return cache[274] ?? Decode(274, 10305, 132);
        }

        public static string String275()
        {
            return cache[275] ?? Decode(275, 10437, 43);
        }

        public static string String276()
        {
            return cache[276] ?? Decode(276, 10480, 20);
        }

        public static string String277()
        {
            return cache[277] ?? Decode(277, 10500, 45);
        }

        public static string String278()
        {
            // A one-byte range at 10545, between the 45-byte range that ends at 10544 and the
            // 64-byte range that starts at 10546.
            return cache[278] ?? Decode(278, 10545, 1);
        }

        public static string String279()
        {
            return cache[279] ?? Decode(279, 10546, 64);
        }

        public static string String280()
        {
            return cache[280] ?? Decode(280, 10610, 68);
        }

        public static string String281()
        {
            return cache[281] ?? Decode(281, 10678, 66);
        }

        public static string String282()
        {
            return cache[282] ?? Decode(282, 10744, 56);
        }

        public static string String283()
        {
            return cache[283] ?? Decode(283, 10800, 69);
        }

        public static string String284()
        {
            return cache[284] ?? Decode(284, 10869, 55);
        }

        public static string String285()
        {
            return cache[285] ?? Decode(285, 10924, 18);
        }

        public static string String286()
        {
            return cache[286] ?? Decode(286, 10942, 9);
        }

        public static string String287()
        {
            return cache[287] ?? Decode(287, 10951, 46);
        }

        public static string String288()
        {
            return cache[288] ?? Decode(288, 10997, 35);
        }

        public static string String289()
        {
            // Covers ten bytes from 11032 to 11041, just before the short ranges at 11042 (4
            // bytes) and 11046 (7 bytes).
            return cache[289] ?? Decode(289, 11032, 10);
        }

        public static string String290()
        {
            return cache[290] ?? Decode(290, 11042, 4);
        }

        public static string String291()
        {
            return cache[291] ?? Decode(291, 11046, 7);
        }

        public static string String292()
        {
            // From String292 to String300, one-byte ranges alternate with short ones. Bytes 11053,
            // 11059, 11066, 11071 and 11076 each form a single-byte range. The ranges between them
            // fill 11054 to 11058, 11060 to 11065, 11067 to 11070 and 11072 to 11075.
            return cache[292] ?? Decode(292, 11053, 1);
        }

        public static string String293()
        {
            return cache[293] ?? Decode(293, 11054, 5);
        }

        public static string String294()
        {
            return cache[294] ?? Decode(294, 11059, 1);
        }

        public static string String295()
        {
            return cache[295] ?? Decode(295, 11060, 6);
        }

        public static string String296()
        {
            return cache[296] ?? Decode(296, 11066, 1);
        }

        public static string String297()
        {
            return cache[297] ?? Decode(297, 11067, 4);
        }

        public static string String298()
        {
            return cache[298] ?? Decode(298, 11071, 1);
        }

        public static string String299()
        {
            return cache[299] ?? Decode(299, 11072, 4);
        }

        public static string String300()
        {
            return cache[300] ?? Decode(300, 11076, 1);
        }

        public static string String301()
        {
            // Covers six bytes, 11077 to 11082, right after the single byte of String300 at 11076.
            return cache[301] ?? Decode(301, 11077, 6);
        }

        public static string String302()
        {
            return cache[302] ?? Decode(302, 11083, 11);
        }

        public static string String303()
        {
            return cache[303] ?? Decode(303, 11094, 36);
        }

        public static string String304()
        {
            return cache[304] ?? Decode(304, 11130, 52);
        }

        public static string String305()
        {
            // Covers 111 bytes from 11182 to 11292; 11182 + 111 = 11293, the offset of String306.
            return cache[305] ?? Decode(305, 11182, 111);
        }

        public static string String306()
        {
            return cache[306] ?? Decode(306, 11293, 86);
        }

        public static string String307()
        {
            // The first of two consecutive 64-byte ranges: this one covers 11379 to 11442, and
            // String308 covers 11443 to 11506.
            return cache[307] ?? Decode(307, 11379, 64);
        }

        public static string String308()
        {
            return cache[308] ?? Decode(308, 11443, 64);
        }

        public static string String309()
        {
            return cache[309] ?? Decode(309, 11507, 57);
        }

        public static string String310()
        {
            return cache[310] ?? Decode(310, 11564, 50);
        }

        public static string String311()
        {
            return cache[311] ?? Decode(311, 11614, 23);
        }

        public static string String312()
        {
            return cache[312] ?? Decode(312, 11637, 24);
        }

        public static string String313()
        {
            return cache[313] ?? Decode(313, 11661, 12);
        }

        public static string String314()
        {
            return cache[314] ?? Decode(314, 11673, 7);
        }

        public static string String315()
        {
            return cache[315] ?? Decode(315, 11680, 13);
        }

        public static string String316()
        {
            return cache[316] ?? Decode(316, 11693, 15);
        }

        public static string String317()
        {
            // Covers 14 bytes from 11708 to 11721; String318 follows at 11722.
            return cache[317] ?? Decode(317, 11708, 14);
        }

        public static string String318()
        {
            return cache[318] ?? Decode(318, 11722, 26);
        }

        public static string String319()
        {
            return cache[319] ?? Decode(319, 11748, 17);
        }

        public static string String320()
        {
            return cache[320] ?? Decode(320, 11765, 19);
        }

        public static string String321()
        {
            return cache[321] ?? Decode(321, 11784, 12);
        }

        public static string String322()
        {
            return cache[322] ?? Decode(322, 11796, 14);
        }

        public static string String323()
        {
            // Covers 41 bytes, 11810 to 11850.
            return cache[323] ?? Decode(323, 11810, 41);
        }

        public static string String324()
        {
            return cache[324] ?? Decode(324, 11851, 16);
        }

        public static string String325()
        {
            return cache[325] ?? Decode(325, 11867, 25);
        }

        public static string String326()
        {
            return cache[326] ?? Decode(326, 11892, 32);
        }

        public static string String327()
        {
            return cache[327] ?? Decode(327, 11924, 33);
        }

        public static string String328()
        {
            return cache[328] ?? Decode(328, 11957, 26);
        }

        public static string String329()
        {
            return cache[329] ?? Decode(329, 11983, 35);
        }

        public static string String330()
        {
            return cache[330] ?? Decode(330, 12018, 33);
        }

        public static string String331()
        {
            return cache[331] ?? Decode(331, 12051, 17);
        }

        public static string String332()
        {
            // A run of 17- and 18-byte ranges from String331 to String336 spans 12051 to 12154;
            // this one covers 12068 to 12084.
            return cache[332] ?? Decode(332, 12068, 17);
        }

        public static string String333()
        {
            return cache[333] ?? Decode(333, 12085, 18);
        }

        public static string String334()
        {
            return cache[334] ?? Decode(334, 12103, 17);
        }

        public static string String335()
        {
            return cache[335] ?? Decode(335, 12120, 18);
        }

        public static string String336()
        {
            return cache[336] ?? Decode(336, 12138, 17);
        }

        public static string String337()
        {
            // Covers two bytes, 12155 and 12156. String338 then takes the single byte 12157, and
            // String339 starts at 12158.
            return cache[337] ?? Decode(337, 12155, 2);
        }

        public static string String338()
        {
            return cache[338] ?? Decode(338, 12157, 1);
        }

        public static string String339()
        {
            return cache[339] ?? Decode(339, 12158, 13);
        }

        public static string String340()
        {
            return cache[340] ?? Decode(340, 12171, 8);
        }

        public static string String341()
        {
            return cache[341] ?? Decode(341, 12179, 12);
        }

        public static string String342()
        {
            return cache[342] ?? Decode(342, 12191, 2);
        }

        public static string String343()
        {
            return cache[343] ?? Decode(343, 12193, 7);
        }

        public static string String344()
        {
            return cache[344] ?? Decode(344, 12200, 9);
        }

        public static string String345()
        {
            return cache[345] ?? Decode(345, 12209, 5);
        }

        public static string String346()
        {
            // Covers ten bytes from 12214 to 12223, ending just before String347 starts at 12224.
            return cache[346] ?? Decode(346, 12214, 10);
        }

        public static string String347()
        {
            return cache[347] ?? Decode(347, 12224, 23);
        }

        public static string String348()
        {
            return cache[348] ?? Decode(348, 12247, 29);
        }

        public static string String349()
        {
            return cache[349] ?? Decode(349, 12276, 45);
        }

        public static string String350()
        {
            return cache[350] ?? Decode(350, 12321, 23);
        }

        public static string String351()
        {
            return cache[351] ?? Decode(351, 12344, 23);
        }

        public static string String352()
        {
            return cache[352] ?? Decode(352, 12367, 9);
        }

        public static string String353()
        {
            // The final range, 12376 to 12385. 12376 + 10 = 12386 is the minimum length data needs
            // for every accessor to succeed. Index 353 is the highest slot, which is why cache
            // needs at least 354 entries.
            return cache[353] ?? Decode(353, 12376, 10);
        }
    }
}
