/*
 * Keeps one block of bytes that the static constructor unmasks in place once, then hands out
 * slices of it as strings on demand. Each numbered getter checks its own slot in DecodedStrings.
 * On a miss it calls Decode with a fixed byte offset and length, and Decode turns that slice into
 * UTF-8 text and stores it in the slot, so later calls return the stored instance. The slices sit
 * end to end: each offset is the previous offset plus the previous length, and the slot index
 * always equals the getter's number. No getter can read bytes before unmasking finishes, because
 * any first use of the type runs the static constructor.
 */
using System.Runtime.InteropServices;
using System.Text;
namespace StringTables
{
    /// <summary>
    /// LayoutKind.Auto is already what a class gets by default, and the type has only static
    /// fields, so this attribute changes no layout. CharSet.Auto likewise has no instance string
    /// fields to apply to.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class LazyStringTable
    {
        /// <summary>
        /// The static constructor fills this array with the masked bytes and then rewrites it in
        /// place to the unmasked bytes. Every getter's offset and length index into the unmasked
        /// form. Inserting, removing or reordering bytes therefore shifts every later slice, and
        /// every later getter would need its offset moved by the same amount.
        /// </summary>
        internal static byte[] EncodedBytes;
        /// <summary>
        /// Cache with one slot per getter, sized 93 for GetString0 to GetString92. A null slot
        /// means the string has not been decoded yet, and nothing here ever clears a slot. The
        /// field is internal and writable, so other code in the assembly can null a slot; that slot
        /// is then simply decoded again on the next call. Adding a getter requires enlarging the
        /// array, or the new getter's first call throws IndexOutOfRangeException.
        /// </summary>
        internal static string[] DecodedStrings;

        #region Strings

        /// <summary>
        /// index picks the cache slot, while offset and length count bytes, not characters. A slice
        /// that holds multi-byte UTF-8 sequences therefore yields a string shorter than its length.
        /// Nothing checks that index matches the calling getter. A wrong index would fill another
        /// getter's slot and leave the caller decoding again on every call.
        /// </summary>
        private static string Decode(int index, int offset, int length)
        {
            // Encoding.UTF8 replaces malformed byte sequences with U+FFFD instead of throwing. A
            // range that runs past the end of EncodedBytes throws ArgumentOutOfRangeException
            // instead. A zero length, as GetString0 passes, gives an empty string, which is not
            // null and so is cached like any other.
            string text = Encoding.UTF8.GetString(EncodedBytes, offset, length);
            // Storing the string before returning it is what lets the getters' ?? check skip
            // decoding on later calls. No lock is taken. Two threads that miss the same slot at
            // once both decode and both store strings of equal content, and the later write stays
            // in the slot.
            DecodedStrings[index] = text;

            return text;
        }

        /// <summary>
        /// Every getter has this shape: ?? returns the cached slot when it is set and otherwise
        /// runs Decode, which fills the slot and returns the same string. With offset 0 and length
        /// 0, this getter reads no bytes at all.
        /// </summary>
        public static string GetString0()
        {
            return DecodedStrings[0] ?? Decode(0, 0, 0);
        }

        public static string GetString1()
        {
            // Reads bytes 0 to 2 (offset 0, length 3). GetString2 starts right after, at offset 3,
            // because 0 + 3 = 3.
            return DecodedStrings[1] ?? Decode(1, 0, 3);
        }

        public static string GetString2()
        {
            // Length 5 from offset 3 covers bytes 3 to 7, so GetString3 begins at 8.
            return DecodedStrings[2] ?? Decode(2, 3, 5);
        }

        public static string GetString3()
        {
            return DecodedStrings[3] ?? Decode(3, 8, 4);
        }

        public static string GetString4()
        {
            // Offset 12 with length 17 spans bytes 12 to 28, which is why GetString5 starts at 29.
            return DecodedStrings[4] ?? Decode(4, 12, 17);
        }

        public static string GetString5()
        {
            // A one-byte slice gives a one-character string only if that byte is below 0x80. A
            // lone byte of 0x80 or above is an incomplete UTF-8 sequence and decodes to U+FFFD.
            return DecodedStrings[5] ?? Decode(5, 29, 1);
        }

        public static string GetString6()
        {
            return DecodedStrings[6] ?? Decode(6, 30, 8);
        }

        public static string GetString7()
        {
            return DecodedStrings[7] ?? Decode(7, 38, 17);
        }

        public static string GetString8()
        {
            return DecodedStrings[8] ?? Decode(8, 55, 1);
        }

        public static string GetString9()
        {
            return DecodedStrings[9] ?? Decode(9, 56, 8);
        }

        public static string GetString10()
        {
            // 64 + 31 = 95, exactly where GetString11 starts. Changing either number here without
            // moving GetString11 makes the two slices overlap or leave a gap.
            return DecodedStrings[10] ?? Decode(10, 64, 31);
        }

        public static string GetString11()
        {
            return DecodedStrings[11] ?? Decode(11, 95, 11);
        }

        public static string GetString12()
        {
            return DecodedStrings[12] ?? Decode(12, 106, 44);
        }

        public static string GetString13()
        {
            return DecodedStrings[13] ?? Decode(13, 150, 4);
        }

        public static string GetString14()
        {
            return DecodedStrings[14] ?? Decode(14, 154, 36);
        }

        public static string GetString15()
        {
            // 190 + 5 = 195, the offset GetString16 uses.
            return DecodedStrings[15] ?? Decode(15, 190, 5);
        }

        public static string GetString16()
        {
            return DecodedStrings[16] ?? Decode(16, 195, 40);
        }

        public static string GetString17()
        {
            return DecodedStrings[17] ?? Decode(17, 235, 12);
        }

        public static string GetString18()
        {
            return DecodedStrings[18] ?? Decode(18, 247, 3);
        }

        public static string GetString19()
        {
            return DecodedStrings[19] ?? Decode(19, 250, 3);
        }

        public static string GetString20()
        {
            return DecodedStrings[20] ?? Decode(20, 253, 44);
        }

        public static string GetString21()
        {
            return DecodedStrings[21] ?? Decode(21, 297, 48);
        }

        public static string GetString22()
        {
            return DecodedStrings[22] ?? Decode(22, 345, 8);
        }

        public static string GetString23()
        {
            return DecodedStrings[23] ?? Decode(23, 353, 46);
        }

        public static string GetString24()
        {
            return DecodedStrings[24] ?? Decode(24, 399, 50);
        }

        public static string GetString25()
        {
            return DecodedStrings[25] ?? Decode(25, 449, 5);
        }

        public static string GetString26()
        {
            // Seven bytes from 454 run to 460, and GetString27 takes over at 461.
            return DecodedStrings[26] ?? Decode(26, 454, 7);
        }

        public static string GetString27()
        {
            return DecodedStrings[27] ?? Decode(27, 461, 13);
        }

        public static string GetString28()
        {
            return DecodedStrings[28] ?? Decode(28, 474, 14);
        }

        public static string GetString29()
        {
            return DecodedStrings[29] ?? Decode(29, 488, 13);
        }

        public static string GetString30()
        {
            return DecodedStrings[30] ?? Decode(30, 501, 4);
        }

        public static string GetString31()
        {
            return DecodedStrings[31] ?? Decode(31, 505, 3);
        }

        public static string GetString32()
        {
            return DecodedStrings[32] ?? Decode(32, 508, 9);
        }

        public static string GetString33()
        {
            return DecodedStrings[33] ?? Decode(33, 517, 10);
        }

        public static string GetString34()
        {
            // 76 bytes from 527 run to 602, and GetString35 starts at 603.
            return DecodedStrings[34] ?? Decode(34, 527, 76);
        }

        public static string GetString35()
        {
            return DecodedStrings[35] ?? Decode(35, 603, 6);
        }

        public static string GetString36()
        {
            return DecodedStrings[36] ?? Decode(36, 609, 6);
        }

        public static string GetString37()
        {
            return DecodedStrings[37] ?? Decode(37, 615, 11);
        }

        public static string GetString38()
        {
            return DecodedStrings[38] ?? Decode(38, 626, 9);
        }

        public static string GetString39()
        {
            return DecodedStrings[39] ?? Decode(39, 635, 15);
        }

        public static string GetString40()
        {
            // 650 + 8 = 658, the offset GetString41 uses.
            return DecodedStrings[40] ?? Decode(40, 650, 8);
        }

        public static string GetString41()
        {
            return DecodedStrings[41] ?? Decode(41, 658, 5);
        }

        public static string GetString42()
        {
            return DecodedStrings[42] ?? Decode(42, 663, 7);
        }

        public static string GetString43()
        {
            return DecodedStrings[43] ?? Decode(43, 670, 4);
        }

        public static string GetString44()
        {
            return DecodedStrings[44] ?? Decode(44, 674, 19);
        }

        public static string GetString45()
        {
            return DecodedStrings[45] ?? Decode(45, 693, 3);
        }

        public static string GetString46()
        {
            // 52 bytes from offset 696 end at 748, which is GetString47's offset.
            return DecodedStrings[46] ?? Decode(46, 696, 52);
        }

        public static string GetString47()
        {
            return DecodedStrings[47] ?? Decode(47, 748, 26);
        }

        public static string GetString48()
        {
            return DecodedStrings[48] ?? Decode(48, 774, 8);
        }

        public static string GetString49()
        {
            return DecodedStrings[49] ?? Decode(49, 782, 7);
        }

        public static string GetString50()
        {
            return DecodedStrings[50] ?? Decode(50, 789, 5);
        }

        public static string GetString51()
        {
            // This is the longest slice: 303 bytes from offset 794, ending at 1097, where
            // GetString52 begins.
            return DecodedStrings[51] ?? Decode(51, 794, 303);
        }

        public static string GetString52()
        {
            return DecodedStrings[52] ?? Decode(52, 1097, 42);
        }

        public static string GetString53()
        {
            return DecodedStrings[53] ?? Decode(53, 1139, 46);
        }

        public static string GetString54()
        {
            return DecodedStrings[54] ?? Decode(54, 1185, 7);
        }

        public static string GetString55()
        {
            return DecodedStrings[55] ?? Decode(55, 1192, 48);
        }

        public static string GetString56()
        {
            // 86 bytes starting at 1240 cover 1240 to 1325, leaving byte 1326 alone for
            // GetString57.
            return DecodedStrings[56] ?? Decode(56, 1240, 86);
        }

        public static string GetString57()
        {
            return DecodedStrings[57] ?? Decode(57, 1326, 1);
        }

        public static string GetString58()
        {
            return DecodedStrings[58] ?? Decode(58, 1327, 9);
        }

        public static string GetString59()
        {
            // Two bytes, 1336 and 1337. 1336 + 2 = 1338 is GetString60's offset.
            return DecodedStrings[59] ?? Decode(59, 1336, 2);
        }

        public static string GetString60()
        {
            return DecodedStrings[60] ?? Decode(60, 1338, 29);
        }

        public static string GetString61()
        {
            return DecodedStrings[61] ?? Decode(61, 1367, 5);
        }

        public static string GetString62()
        {
            return DecodedStrings[62] ?? Decode(62, 1372, 4);
        }

        public static string GetString63()
        {
            // Bytes 1376 and 1377 belong here, and GetString64 takes only byte 1378.
            return DecodedStrings[63] ?? Decode(63, 1376, 2);
        }

        public static string GetString64()
        {
            return DecodedStrings[64] ?? Decode(64, 1378, 1);
        }

        public static string GetString65()
        {
            return DecodedStrings[65] ?? Decode(65, 1379, 56);
        }

        public static string GetString66()
        {
            return DecodedStrings[66] ?? Decode(66, 1435, 45);
        }

        public static string GetString67()
        {
            return DecodedStrings[67] ?? Decode(67, 1480, 89);
        }

        public static string GetString68()
        {
            // 1569 + 60 = 1629, where GetString69 starts.
            return DecodedStrings[68] ?? Decode(68, 1569, 60);
        }

        public static string GetString69()
        {
            return DecodedStrings[69] ?? Decode(69, 1629, 96);
        }

        public static string GetString70()
        {
            return DecodedStrings[70] ?? Decode(70, 1725, 73);
        }

        public static string GetString71()
        {
            // 116 bytes from 1798 end at 1914, GetString72's offset.
            return DecodedStrings[71] ?? Decode(71, 1798, 116);
        }

        public static string GetString72()
        {
            return DecodedStrings[72] ?? Decode(72, 1914, 141);
        }

        public static string GetString73()
        {
            return DecodedStrings[73] ?? Decode(73, 2055, 52);
        }

        public static string GetString74()
        {
            return DecodedStrings[74] ?? Decode(74, 2107, 69);
        }

        public static string GetString75()
        {
            // Four bytes from 2176, followed by another four-byte slice at 2180 in GetString76.
            return DecodedStrings[75] ?? Decode(75, 2176, 4);
        }

        public static string GetString76()
        {
            return DecodedStrings[76] ?? Decode(76, 2180, 4);
        }

        public static string GetString77()
        {
            return DecodedStrings[77] ?? Decode(77, 2184, 31);
        }

        public static string GetString78()
        {
            return DecodedStrings[78] ?? Decode(78, 2215, 16);
        }

        public static string GetString79()
        {
            return DecodedStrings[79] ?? Decode(79, 2231, 4);
        }

        public static string GetString80()
        {
            return DecodedStrings[80] ?? Decode(80, 2235, 19);
        }

        public static string GetString81()
        {
            return DecodedStrings[81] ?? Decode(81, 2254, 27);
        }

        public static string GetString82()
        {
            return DecodedStrings[82] ?? Decode(82, 2281, 11);
        }

        public static string GetString83()
        {
            // 88 bytes from 2292 end at 2380, where GetString84 reads just two bytes.
            return DecodedStrings[83] ?? Decode(83, 2292, 88);
        }

        public static string GetString84()
        {
            return DecodedStrings[84] ?? Decode(84, 2380, 2);
        }

        public static string GetString85()
        {
            return DecodedStrings[85] ?? Decode(85, 2382, 8);
        }

        public static string GetString86()
        {
            return DecodedStrings[86] ?? Decode(86, 2390, 16);
        }

        public static string GetString87()
        {
            return DecodedStrings[87] ?? Decode(87, 2406, 8);
        }

        public static string GetString88()
        {
            // 2414 + 56 = 2470, the start of GetString89's 50 bytes.
            return DecodedStrings[88] ?? Decode(88, 2414, 56);
        }

        public static string GetString89()
        {
            return DecodedStrings[89] ?? Decode(89, 2470, 50);
        }

        public static string GetString90()
        {
            return DecodedStrings[90] ?? Decode(90, 2520, 2);
        }

        public static string GetString91()
        {
            return DecodedStrings[91] ?? Decode(91, 2522, 6);
        }

        public static string GetString92()
        {
            // This is the last slice: offset 2528 plus length 3 reaches byte 2531. A string added
            // after it would start at 2531 and use slot 93, which needs DecodedStrings to hold 94
            // entries.
            return DecodedStrings[92] ?? Decode(92, 2528, 3);
        }

        #endregion

        /// <summary>
        /// The runtime runs an explicit static constructor once per application domain, before any
        /// static member of the type is first touched. That guarantees EncodedBytes is already
        /// unmasked when a getter or Decode first reads it. If this constructor throws, every later
        /// use of the type throws TypeInitializationException.
        /// </summary>
        static LazyStringTable()
        {
            // 93 slots, one for each getter from GetString0 to GetString92, all starting as null.
            DecodedStrings = new string[93];
            // These are the masked values. Each byte here equals its unmasked value XORed with its
            // own array index and with 170. The getters' offsets refer to positions in this array,
            // which are the same before and after unmasking.
            EncodedBytes = new byte[]
            {
                221, 194, 198, 203, 193, 206, 222, 201, 198, 202, 211, 202, 214, 211, 203, 245, 232, 244, 149, 221, 219, 201, 213, 222, 215, 158, 198, 128, 202, 154, 132, 133, 186, 187, 184, 185, 190, 191, 252, 249, 237, 211, 210, 206, 171, 227, 225, 243, 243, 248, 253, 180, 232, 173, 224, 225, 162, 163, 160, 161, 166, 167, 164, 164, 185, 164, 174, 189, 185, 174, 190, 168, 190, 174, 137, 130, 148, 136, 151, 138, 156, 143, 164, 186, 140, 134, 140, 137, 157, 148, 130, 144, 134, 159, 141, 184, 171, 168, 160, 160,
                160, 170, 139, 184, 171, 167, 147, 132, 138, 130, 135, 145, 250, 142, 141, 144, 154, 255, 154, 143, 157, 158, 240, 134, 191, 185, 231, 231, 117, 104, 71, 68, 94, 90, 88, 72, 80, 112, 89, 82, 82, 66, 73, 117, 72, 84, 92, 76, 93, 75, 105, 104, 123, 119, 0, 2, 6, 7, 4, 7, 58, 59, 37, 57, 58, 63, 60, 32, 50, 54, 48, 49, 43, 55, 52, 53, 44, 54, 40, 41, 46, 40, 44, 45, 34, 43, 32, 33, 38, 46, 97, 96, 3, 15, 82, 58, 43, 35, 41, 46,
                54, 67, 51, 4, 20, 14, 5, 9, 52, 14, 21, 27, 27, 13, 92, 59, 32, 60, 61, 81, 33, 30, 26, 70, 120, 20, 10, 40, 61, 42, 14, 34, 35, 49, 36, 18, 35, 53, 45, 36, 54, 21, 45, 52, 60, 58, 46, 46, 60, 105, 19, 107, 10, 22, 7, 6, 229, 232, 225, 232, 250, 224, 254, 254, 130, 236, 230, 129, 221, 240, 205, 203, 137, 137, 231, 245, 209, 216, 213, 222, 211, 223, 244, 216, 197, 220, 154, 241, 239, 253, 225, 234, 235, 198, 200, 176, 165, 164, 253, 161,
                209, 207, 193, 215, 223, 187, 217, 234, 237, 240, 255, 222, 254, 242, 227, 226, 171, 192, 253, 251, 217, 217, 183, 165, 129, 136, 133, 142, 131, 143, 164, 136, 149, 140, 176, 138, 170, 154, 138, 141, 151, 139, 149, 146, 156, 183, 149, 135, 159, 148, 145, 188, 142, 138, 155, 154, 129, 140, 133, 140, 150, 140, 146, 146, 230, 136, 130, 229, 161, 140, 177, 183, 237, 237, 131, 153, 187, 160, 187, 129, 183, 165, 160, 188, 94, 66, 71, 71, 0, 107, 73, 91, 75, 64, 69, 104, 98, 26, 3, 2,
                71, 27, 111, 113, 123, 109, 121, 29, 115, 64, 67, 94, 85, 116, 88, 84, 121, 120, 53, 94, 103, 97, 63, 63, 93, 71, 105, 114, 109, 67, 118, 108, 108, 126, 76, 118, 90, 118, 111, 118, 66, 114, 98, 101, 127, 99, 125, 122, 4, 4, 70, 12, 64, 2, 8, 8, 4, 2, 21, 13, 18, 20, 1, 23, 19, 26, 20, 89, 16, 10, 17, 31, 23, 1, 30, 30, 2, 87, 21, 5, 58, 39, 33, 42, 47, 45, 32, 40, 44, 44, 52, 97, 53, 55, 33, 38, 51, 61, 49, 60,
                58, 49, 51, 51, 55, 61, 127, 48, 103, 101, 103, 97, 159, 157, 159, 145, 151, 221, 195, 194, 214, 255, 195, 200, 203, 209, 150, 117, 36, 106, 58, 105, 4, 110, 60, 108, 57, 98, 50, 96, 61, 103, 13, 149, 90, 49, 88, 50, 95, 1, 93, 10, 162, 211, 173, 179, 179, 177, 164, 85, 46, 75, 38, 73, 37, 79, 42, 77, 39, 67, 45, 177, 70, 38, 69, 30, 59, 105, 57, 101, 206, 217, 216, 205, 50, 82, 48, 81, 54, 94, 53, 103, 42, 75, 216, 209, 166, 29, 124, 107,
                171, 218, 222, 147, 151, 132, 145, 195, 254, 187, 188, 166, 158, 157, 131, 161, 171, 160, 165, 175, 181, 162, 234, 174, 191, 162, 187, 181, 177, 188, 183, 243, 182, 178, 164, 130, 185, 177, 160, 162, 75, 89, 77, 117, 94, 91, 67, 125, 112, 108, 76, 72, 69, 66, 74, 86, 95, 72, 18, 23, 85, 90, 69, 81, 91, 80, 85, 95, 69, 82, 26, 94, 111, 114, 100, 96, 109, 106, 98, 126, 103, 45, 114, 100, 112, 104, 111, 96, 126, 53, 108, 97, 106, 79, 72, 82, 194, 138, 192, 183,
                198, 180, 196, 143, 186, 254, 184, 244, 190, 252, 188, 197, 178, 202, 176, 246, 182, 195, 180, 206, 170, 233, 168, 233, 174, 224, 172, 221, 162, 237, 160, 234, 166, 227, 164, 218, 154, 236, 152, 232, 158, 211, 156, 213, 146, 225, 144, 237, 23, 16, 1, 23, 14, 2, 13, 16, 17, 15, 29, 14, 22, 21, 23, 25, 28, 28, 24, 15, 242, 232, 254, 235, 224, 226, 205, 206, 214, 202, 214, 192, 210, 194, 214, 192, 220, 201, 221, 202, 214, 203, 206, 212, 211, 223, 96, 44, 102, 2, 101, 55,
                170, 90, 9, 89, 60, 94, 3, 93, 53, 83, 56, 161, 87, 6, 164, 84, 27, 75, 45, 72, 30, 79, 46, 77, 39, 66, 16, 65, 40, 71, 40, 181, 58, 80, 56, 81, 63, 105, 60, 88, 50, 94, 48, 86, 54, 95, 52, 92, 212, 219, 40, 102, 47, 127, 44, 67, 34, 65, 32, 68, 39, 119, 37, 121, 27, 73, 24, 124, 238, 31, 116, 29, 127, 18, 66, 17, 115, 22, 68, 21, 103, 11, 109, 8, 92, 255, 12, 101, 242, 3, 111, 1, 104, 7, 102, 4, 168, 251, 150, 248,
                174, 255, 148, 252, 160, 243, 149, 15, 6, 247, 177, 244, 187, 235, 131, 233, 134, 31, 236, 133, 226, 142, 225, 179, 230, 130, 229, 181, 218, 182, 216, 188, 223, 141, 44, 221, 183, 210, 129, 208, 132, 214, 136, 37, 248, 155, 140, 57, 206, 173, 204, 163, 194, 164, 192, 173, 198, 169, 196, 163, 186, 214, 184, 215, 66, 79, 189, 236, 178, 214, 177, 227, 183, 235, 68, 181, 192, 171, 198, 169, 194, 175, 195, 173, 194, 163, 205, 161, 206, 167, 204, 85, 154, 252, 152, 249, 158, 245, 157, 205,
                147, 200, 144, 243, 150, 247, 148, 240, 139, 217, 120, 137, 234, 143, 226, 140, 211, 130, 210, 128, 213, 135, 235, 117, 122, 17, 136, 120, 47, 127, 28, 125, 27, 114, 34, 112, 37, 135, 116, 30, 106, 3, 105, 63, 110, 10, 108, 0, 98, 4, 96, 9, 102, 14, 142, 149, 90, 54, 88, 57, 94, 48, 92, 53, 83, 11, 80, 57, 87, 5, 84, 48, 186, 75, 37, 73, 46, 79, 32, 179, 178, 67, 15, 64, 22, 71, 44, 68, 109, 59, 80, 57, 83, 63, 92, 215, 194, 195, 48, 92,
                54, 82, 196, 53, 68, 42, 122, 41, 76, 47, 73, 44, 112, 35, 72, 33, 77, 215, 36, 66, 26, 123, 232, 248, 251, 239, 29, 76, 18, 118, 16, 123, 23, 68, 20, 120, 10, 111, 246, 9, 100, 15, 98, 13, 110, 3, 111, 0, 90, 6, 90, 4, 168, 251, 157, 248, 174, 15, 252, 144, 242, 150, 0, 241, 155, 247, 148, 244, 178, 234, 169, 233, 133, 31, 236, 141, 226, 135, 225, 177, 230, 130, 229, 180, 42, 43, 32, 77, 64, 92, 37, 35, 34, 211, 189, 209, 179, 39, 212, 186,
                203, 155, 200, 161, 206, 162, 204, 165, 194, 175, 192, 161, 198, 162, 197, 151, 74, 187, 215, 185, 208, 191, 216, 189, 216, 179, 219, 176, 232, 182, 227, 181, 207, 171, 197, 169, 198, 175, 201, 83, 162, 206, 160, 196, 86, 166, 247, 165, 254, 155, 248, 153, 245, 159, 242, 156, 195, 146, 204, 97, 151, 196, 149, 196, 139, 217, 136, 233, 142, 226, 140, 227, 130, 225, 128, 233, 135, 213, 133, 217, 138, 123, 31, 121, 30, 126, 37, 125, 26, 114, 41, 112, 55, 119, 25, 117, 7, 107, 6, 105,
                11, 159, 109, 60, 98, 13, 96, 4, 102, 3, 100, 13, 90, 54, 88, 60, 94, 50, 92, 53, 82, 54, 160, 80, 7, 167, 170, 254, 170, 230, 162, 185, 229, 174, 225, 179, 168, 179, 248, 229, 226, 231, 231, 175, 197, 196, 132, 128, 141, 138, 130, 158, 135, 205, 144, 149, 137, 151, 150, 138, 138, 151, 141, 138, 208, 141, 137, 173, 162, 167, 193, 223, 166, 167, 160, 196, 247, 246, 245, 25, 85, 31, 116, 28, 68, 19, 117, 17, 123, 23, 115, 21, 98, 10, 87, 249, 14, 107, 12, 104,
                2, 106, 1, 80, 7, 85, 4, 103, 251, 168, 248, 156, 255, 173, 12, 253, 150, 243, 158, 1, 93, 23, 30, 65, 94, 21, 117, 116, 16, 70, 69, 68, 75, 78, 30, 225, 173, 231, 140, 228, 140, 219, 189, 217, 179, 223, 187, 221, 186, 210, 143, 33, 214, 186, 212, 176, 58, 202, 155, 200, 159, 206, 158, 205, 162, 195, 173, 193, 168, 199, 166, 197, 209, 187, 221, 185, 211, 191, 220, 67, 178, 199, 176, 209, 182, 222, 180, 222, 90, 171, 195, 169, 198, 174, 250, 173, 199, 163, 205, 161,
                193, 167, 204, 165, 242, 107, 152, 246, 158, 241, 156, 255, 147, 195, 144, 244, 150, 241, 148, 241, 139, 202, 136, 228, 126, 143, 228, 141, 233, 131, 232, 113, 135, 218, 133, 215, 122, 21, 136, 121, 19, 127, 25, 141, 114, 24, 112, 25, 119, 33, 116, 16, 106, 6, 104, 14, 110, 7, 109, 50, 146, 195, 196, 222, 230, 229, 251, 158, 164, 91, 19, 89, 54, 94, 10, 93, 55, 83, 61, 81, 49, 87, 60, 84, 21, 187, 72, 43, 79, 20, 76, 41, 66, 35, 64, 44, 70, 39, 180, 69,
                87, 59, 93, 201, 63, 110, 60, 88, 51, 99, 48, 83, 54, 82, 53, 101, 42, 69, 40, 69, 222, 143, 136, 146, 162, 161, 191, 218, 216, 39, 107, 37, 116, 27, 124, 25, 113, 31, 116, 28, 67, 18, 76, 225, 22, 124, 20, 125, 11, 93, 8, 108, 14, 98, 12, 106, 2, 107, 0, 105, 246, 7, 105, 5, 159, 251, 154, 249, 155, 254, 172, 253, 159, 243, 144, 27, 6, 246, 160, 245, 138, 235, 129, 233, 133, 31, 236, 133, 226, 132, 224, 141, 230, 130, 228, 136, 219, 154, 216, 180,
                46, 223, 180, 221, 185, 211, 184, 33, 214, 184, 212, 187, 202, 175, 200, 173, 206, 170, 204, 166, 194, 163, 192, 172, 56, 199, 143, 197, 210, 186, 238, 185, 219, 191, 209, 189, 213, 179, 216, 176, 233, 71, 180, 215, 171, 240, 168, 205, 174, 207, 172, 192, 162, 195, 80, 161, 194, 167, 207, 164, 197, 107, 152, 253, 159, 207, 157, 206, 146, 240, 144, 255, 150, 244, 148, 251, 122, 139, 226, 137, 224, 143, 224, 141, 237, 130, 220, 128, 216, 134, 214, 133, 31, 122, 40, 121, 30, 129, 124, 10,
                114, 19, 113, 32, 119, 44, 132, 117, 0, 107, 6, 105, 2, 111, 3, 108, 62, 98, 62, 96, 52, 103, 1, 100, 10, 91, 56, 169, 94, 48, 92, 56, 83, 3, 80, 52, 86, 53, 84, 48, 74, 47, 72, 44, 78, 34, 77, 22, 178, 67, 45, 65, 38, 71, 35, 69, 90, 59, 92, 199, 206, 63, 115, 60, 98, 51, 94, 49, 84, 55, 81, 52, 122, 42, 116, 40, 124, 47, 73, 221, 34, 71, 32, 65, 39, 117, 37, 118, 234, 27, 112, 233, 30, 125, 29, 77, 18, 118, 16, 125,
                23, 72, 228, 21, 104, 251, 143, 176, 176, 187, 179, 170, 161, 253, 0, 69, 6, 103, 5, 87, 250, 155, 8, 249, 147, 255, 156, 13, 242, 153, 240, 159, 246, 155, 244, 154, 235, 183, 233, 183, 239, 189, 236, 136, 227, 179, 224, 132, 22, 230, 180, 229, 186, 219, 181, 216, 130, 222, 132, 221, 183, 35, 208, 181, 214, 183, 213, 135, 203, 144, 56, 201, 172, 206, 151, 205, 166, 195, 160, 192, 145, 199, 172, 53, 186, 208, 184, 209, 191, 233, 188, 216, 178, 222, 176, 214, 182, 223, 180, 221,
                84, 91, 168, 230, 175, 255, 172, 195, 162, 193, 160, 196, 167, 247, 165, 249, 155, 201, 152, 252, 110, 159, 248, 157, 242, 146, 194, 144, 197, 103, 148, 253, 122, 139, 234, 136, 222, 143, 233, 141, 238, 130, 223, 113, 134, 229, 116, 2, 195, 197, 204, 198, 217, 220, 130, 125, 3, 114, 32, 113, 24, 119, 30, 133, 106, 0, 104, 1, 111, 57, 108, 8, 98, 14, 96, 6, 102, 15, 100, 13, 170, 91, 48, 88, 15, 94, 14, 92, 19, 83, 58, 161, 253, 183, 190, 225, 254, 181, 213, 212,
                176, 230, 229, 228, 235, 238, 190, 65, 59, 70, 22, 69, 90, 203, 57, 109, 63, 108, 60, 80, 50, 89, 49, 103, 54, 95, 53, 106, 218, 43, 69, 41, 75, 223, 44, 79, 35, 118, 32, 79, 38, 67, 36, 77, 27, 73, 232, 25, 124, 239, 28, 127, 18, 115, 17, 73, 23, 68, 228, 21, 97, 11, 96, 8, 88, 15, 105, 13, 111, 3, 103, 1, 110, 6, 90, 251, 72, 74, 91, 76, 79, 64, 95, 95, 82, 87, 79, 113, 116, 104, 15, 5, 234, 165, 232, 136, 239, 181, 237, 172,
                226, 143, 225, 186, 22, 230, 180, 229, 186, 219, 185, 217, 176, 222, 142, 125, 118, 108, 80, 83, 73, 44, 36, 213, 138, 203, 134, 201, 191, 207, 188, 127, 125, 103, 120, 193, 136, 199, 165, 197, 218, 75, 185, 235, 190, 223, 189, 237, 178, 219, 177, 229, 182, 215, 180, 250, 171, 251, 168, 199, 174, 206, 172, 192, 163, 248, 160, 200, 86, 167, 203, 165, 255, 154, 200, 153, 246, 159, 242, 157, 246, 48, 50, 55, 107, 117, 116, 119, 108, 118, 105, 104, 103, 58, 37, 28, 43, 96, 127, 32,
                1, 26, 25, 16, 146, 152, 145, 237, 255, 194, 249, 222, 219, 210, 143, 235, 242, 234, 209, 235, 227, 249, 204, 243, 241, 253, 209, 208, 254, 214, 231, 200, 209, 143, 241, 225, 218, 210, 189, 234, 244, 160, 213, 244, 216, 241, 226, 233, 229, 222, 236, 223, 221, 215, 179, 161, 201, 210, 223, 173, 165, 250, 232, 198, 175, 206, 253, 196, 221, 216, 184, 173, 187, 191, 161, 142, 211, 148, 221, 220, 158, 213, 168, 132, 137, 143, 171, 156, 155, 145, 157, 141, 130, 159, 153, 146, 151, 131, 157, 154,
                164, 228, 162, 186, 161, 161, 227, 172, 178, 170, 239, 183, 247, 232, 20, 100, 10, 96, 8, 97, 15, 87, 12, 103, 2, 109, 0, 109, 246, 7, 96, 5, 145, 251, 144, 249, 147, 255, 145, 252, 169, 243, 153, 1, 246, 153, 245, 167, 234, 137, 232, 140, 239, 189, 28, 236, 179, 227, 133, 224, 182, 231, 134, 229, 191, 218, 136, 217, 190, 33, 220, 172, 210, 182, 209, 129, 214, 181, 212, 176, 203, 155, 56, 201, 160, 206, 158, 205, 160, 195, 165, 192, 148, 199, 172, 197, 209, 75, 184, 212,
                190, 218, 76, 189, 221, 179, 222, 65, 183, 227, 180, 219, 171, 251, 168, 197, 174, 202, 92, 85, 91, 93, 21, 3, 4, 24, 6, 42, 43, 39, 36
            };
            // The loop rewrites the array in place, so it must run exactly once. A second pass
            // would apply the same XOR again and bring back the masked bytes.
            for (int index = 0; index < EncodedBytes.Length; index++)
            {
                // The int result is cut to a byte, so only the low 8 bits of index matter; index
                // 300 and index 44 mix in the same value. XOR is its own inverse, so a byte stored
                // as plain ^ index ^ 170 comes back here as plain.
                EncodedBytes[index] = (byte)(EncodedBytes[index] ^ index ^ 170);
            }
        }
    }
}
