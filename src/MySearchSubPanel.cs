/*
 * Delimiter sets for tokenizing search text. The combined string splits queries on whitespace,
 * punctuation, quotes and brackets alike.
 */
using System.Windows;
using System.Windows.Controls;

namespace TormeNia.Main {
    class MySearchSubPanel {
        public static string initNonSearchableDelimsStr = " ,.;/\\+%=|$#&@*\r\n\t\u00A0";
        public static string initSearchableDelimsStr = "-–\u00AD:?!'\"„”“…()[]<>{}»«¿`‘’‚‛′″‹›—;·";
        public static string initSearchDelimsStr = initNonSearchableDelimsStr + initSearchableDelimsStr;
    }
}
