/*
 * Converts arbitrary strings to XML names and back by escaping each disallowed character as
 * "_xHHHH_", where HHHH is the character's 16-bit code in hex. encode returns a string unchanged
 * when XMLCharB accepts it as a valid name and it holds neither "_x" nor ':'; otherwise it
 * rebuilds it character by character. The char overload of encode formats each escape, and
 * MatchesEncodedPattern lets both directions recognise an existing escape, so that
 * decode(encode(s)) gives back s.
 */
using System;

namespace AlfrescoNetClient {
    public class ISO9075 {
        /// <summary>
        /// Selects the low four bits of a character, which is one hex digit.
        /// </summary>
        private static int MASK = 0x0F;
        private static char[] DIGITS = new char[] { '0', '1', '2', '3', '4', '5',
                                                    '6', '7', '8', '9', 'a', 'b',
                                                    'c', 'd', 'e', 'f' };

        /// <summary>
        /// All members are static, so the class is never instantiated from outside.
        /// </summary>
        private ISO9075() {

        }

        public static String encode(String toEncode) {

            if (toEncode == null || toEncode.Length == 0) {
                return toEncode;
            }

            // do not encode valid names
            if (XMLCharB.isValidName(toEncode)) {
                // but we still need to check
                // 1. for the escape character
                if (toEncode.IndexOf("_x") == -1) {
                    // 2. and for a potential escape character preceeding a valid
                    //    encode pattern in the input string (see spec at
                    //    http://www.w3.org/TR/REC-xml-names/#AVNormalize)
                    if (toEncode.IndexOf(':') == -1) {
                        return toEncode;
                    }
                }
            }

            // start encoding
            System.Text.StringBuilder builder = new System.Text.StringBuilder(toEncode.Length);
            for (int i = 0; i < toEncode.Length; i++) {
                char c = toEncode[i];
                // The first character is held to the stricter start-character test, so a leading
                // digit, for example, is escaped even though it would pass later in the name.
                if (i == 0) { // first character
                    if (XMLCharB.isNCNameStart(c)) {
                        // A literal underscore that already starts a "_xHHHH_" pattern is written
                        // as "_x005f_", so decode turns it back into an underscore instead of
                        // reading the pattern as an escape.
                        if (MatchesEncodedPattern(toEncode, i)) {
                            encode('_', builder);
                        } else {
                            builder.Append(c);
                        }
                    } else {
                        encode(c, builder);
                    }
                } else { // character is not the first character
                    if (!XMLCharB.isNCName(c)) {
                        encode(c, builder);
                    } else if (MatchesEncodedPattern(toEncode, i)) {
                        encode('_', builder);
                    } else {
                        builder.Append(c);
                    }
                }
            }
            return builder.ToString();
        }

        private static bool MatchesEncodedPattern(String text, int position) {
            // Length > position + 6 keeps the index position + 6 in range; "_x0041_" at position 0
            // has length 7, so it fits.
            return text.Length > position + 6 // must fit the complete pattern
                    && text[position] == '_' // itself, x, and underscore
                    && text[position + 1] == 'x' // "_x"                    
                    && isHexChar(text[position + 2])
                    && isHexChar(text[position + 3])
                    && isHexChar(text[position + 4])
                    && isHexChar(text[position + 5])
                    && text[position + 6] == '_'; // complete (_xFFFF_)
        }

        private static bool isHexChar(char c) {
            switch (c) {
                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                case 'A':
                case 'B':
                case 'C':
                case 'D':
                case 'E':
                case 'F':
                case 'a':
                case 'b':
                case 'c':
                case 'd':
                case 'e':
                case 'f':
                    return true;
                default:
                    return false;
            }
        }
        public static String decode(String toDecode) {
            // A string shorter than seven characters cannot hold a whole escape, and one without
            // "_x" holds none, so both are returned unchanged.
            if (toDecode == null || toDecode.Length < 7 || toDecode.IndexOf("_x") < 0) {
                return toDecode;
            }
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            for (int i = 0, length = toDecode.Length; i < length; i++) {
                if (MatchesEncodedPattern(toDecode, i)) {
                    // Parses the four hex digits (either case) and narrows them to a char;
                    // "_x003a_b" yields ":b".
                    builder.Append((Char)(UInt16)Int32.Parse(
                            toDecode.Substring(i + 2, 4), System.Globalization.NumberStyles.HexNumber));
                    // skip 6 extra chars
                    i += 6;
                } else {
                    builder.Append(toDecode[i]);
                }
            }
            return builder.ToString();
        }

        private static void encode(char c, System.Text.StringBuilder builder) {

            // The digits are filled from position 5 backwards, so unused positions keep their
            // leading zeros.
            char[] hex = new char[] { '_', 'x', '0', '0', '0', '0', '_' };
            int pos = 6;
            // replace value:
            do {
                // Writes the low nibble, then the shift moves to the next; ':' (0x3A) becomes
                // "_x003a_" in lowercase hex.
                hex[--pos] = DIGITS[(c & MASK)];
            } while (((c >>= 4) != 0));
            builder.Append(hex);
        }
    }
}
