/*
 * Wraps the name checks of System.Xml.XmlConvert: isValidName turns the XmlException from
 * VerifyName into false, and the two character tests tell whether a char may begin or continue an
 * XML name without a colon.
 */
using System;
using System.Xml;

namespace AlfrescoNetClient {
    /// <summary>
    /// XML name character rules used by ISO9075, taken from System.Xml.XmlConvert.
    /// </summary>
    public class XMLCharB {
        public static bool isValidName(String name) {
            try {
                XmlConvert.VerifyName(name);
                return true;
            } catch (XmlException) {
                return false;
            }
        }

        public static bool isNCNameStart(char c) {
            return XmlConvert.IsStartNCNameChar(c);
        }

        public static bool isNCName(char c) {
            return XmlConvert.IsNCNameChar(c);
        }
    }
}
