/*
 * Synchronization hooks: image upload is always enabled. At the end of a sync, the program
 * requests a script under MySync.webUrlStr with the URL-encoded program type, imports the XML
 * reply into mySync, and shows any errors under a Synchronization heading.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using DataColumn = System.Data.DataColumn;
using DataRow = System.Data.DataRow;
using DataRowState = System.Data.DataRowState;

namespace TormeNia.Main {
    public class MySyncSpec {
        public static bool syncImageUpload() {
            return true;
        }

        public static void syncSpecEnd(MySync mySync) {
            StringBuilder temp = new StringBuilder(500);
            temp.Append(MySync.webUrlStr);
            temp.Append("sync/searchinit.php");
            temp.Append("?programtype=" + MyUtilBase.getURLEncoded(AppUtil.getProgramType()));
            string xmlResponse = MyUtilBase.getHttpUrlData(temp.ToString());
            mySync.importXML(xmlResponse);
            if (mySync.isError()) {
                MyUtil.msgError(MyUtil.fordit("Synchronization"), mySync.getErrors());
                return;
            }
        }
    }
}
