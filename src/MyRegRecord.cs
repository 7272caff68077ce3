/*
 * Holds one product's registration record and converts it to and from its two stored forms. The
 * first is an XML text (getXML, importXML) kept in database rows. The second is a binary block
 * used in reg files. getBytes wraps the XML in two 4-byte lengths and passes everything after the
 * outer length to MyUtilBase.encrypt with the fixed 8-byte array from getDataPasswArray.
 * getRecordsFromBytes walks a concatenation of such blocks, reading each outer length in the clear
 * and handing the rest to getRecordFromBytes, which decrypts it and parses the XML. importXML
 * clamps days and startDays to 0..100 and keeps counter at least 0.
 */
using System;
using System.Text;
using TormeNia;
using TormeNia.Main;

namespace TormeNia.Main
{
    public class MyRegRecord : ICloneable
    {
        /// <summary>
        /// Key of the record in MyReg's map; an empty value makes the record unloadable.
        /// </summary>
        public String shareware = "";
        public String host1 = "";
        public String host2 = "";
        public DateTime? maxDate = null;
        public DateTime? lastDate = null;
        public Boolean suspended = false;
        /// <summary>
        /// Trial days remaining; importXML clamps it to 0..100.
        /// </summary>
        public int days = 0;
        public String userName = "";
        public String userEmail = "";
        public int startDays = 0;
        public int counter = 0;
        public String maxProgramVersion = "";
        public String productNumber = "";
        public String string1Str = "";
        public String string2Str = "";
        public String salesperson = "";
        public DateTime? expirationDate = null;
        /// <summary>
        /// True by default, so decreaseDay charges at most one day per new calendar day.
        /// </summary>
        public Boolean decreaseOnlyOneDay = true;
        public Boolean needReregister = false;
        /// <summary>
        /// Shared by all instances and filled once, on first use, by getDataPasswArray.
        /// </summary>
        public static byte[] dataPasswArray2 = null;
        public MyRegRecord()
        {

        }
        public MyRegRecord(String shareware)
        {
            this.shareware = shareware;
        }
        /// <summary>
        /// Values are inserted unescaped, except string1, which is URL-encoded. Empty strings and
        /// null dates are omitted, while days, startDays, counter and decreaseOnlyOneDay are always
        /// written.
        /// </summary>
        public String getXML()
        {
            StringBuilder sb = new StringBuilder(200);
            sb.append("<reg>");
            sb.append("\n");
            sb.append("<shareware>" + shareware + "</shareware>");
            sb.append("\n");
            if (maxDate != null)
            {
                sb.append("<maxDate>" + MyUtilBase.getInstallDateTimeString((Date)maxDate) + "</maxDate>");
                sb.append("\n");
            }
            if (lastDate != null)
            {
                sb.append("<lastDate>" + MyUtilBase.getInstallDateTimeString((Date)lastDate) + "</lastDate>");
                sb.append("\n");
            }
            sb.append("<days>" + days + "</days>");
            sb.append("\n");
            if (!(MyUtilBase.isEmpty(productNumber)))
            {
                sb.append("<productNumber>" + productNumber + "</productNumber>");
                sb.append("\n");
            }
            if (!(MyUtilBase.isEmpty(host1)))
            {
                sb.append("<host>" + host1 + "</host>");
                sb.append("\n");
            }
            if (!(MyUtilBase.isEmpty(host2)))
            {
                sb.append("<host2>" + host2 + "</host2>");
                sb.append("\n");
            }
            if (!(MyUtilBase.isEmpty(userName)))
            {
                sb.append("<userName>" + userName + "</userName>");
                sb.append("\n");
            }
            if (!(MyUtilBase.isEmpty(userEmail)))
            {
                sb.append("<userEmail>" + userEmail + "</userEmail>");
                sb.append("\n");
            }
            sb.append("<startDays>" + startDays + "</startDays>");
            sb.append("\n");
            sb.append("<counter>" + counter + "</counter>");
            sb.append("\n");
            if (!(MyUtilBase.isEmpty(maxProgramVersion)))
            {
                sb.append("<maxProgramVersion>" + maxProgramVersion + "</maxProgramVersion>");
                sb.append("\n");
            }
            if (!(MyUtilBase.isEmpty(string1Str)))
            {
                sb.append("<string1>" + MyUtilBase.getURLEncoded(string1Str) + "</string1>");
                sb.append("\n");
            }
            if (!(MyUtilBase.isEmpty(string2Str)))
            {
                sb.append("<string2>" + string2Str + "</string2>");
                sb.append("\n");
            }
            if (!(MyUtilBase.isEmpty(salesperson)))
            {
                sb.append("<salesperson>" + salesperson + "</salesperson>");
                sb.append("\n");
            }
            if (expirationDate != null)
            {
                sb.append("<expirationDate>" + MyUtilBase.getInstallDateTimeString((Date)expirationDate) + "</expirationDate>");
                sb.append("\n");
            }

            sb.append("<decreaseOnlyOneDay>" + decreaseOnlyOneDay.ToString() + "</decreaseOnlyOneDay>");
            sb.append("\n");

            // Written only when true; when the element is absent, importXML leaves the default
            // false.
            if (needReregister)
            {
                sb.append("<needReregister>" + needReregister.ToString() + "</needReregister>");
                sb.append("\n");
            }
            sb.append("</reg>");
            return sb.toString();
        }

        /// <summary>
        /// Parses string1Str, already URL-decoded by importXML, into a key/value map.
        /// </summary>
        public MyHashMap<String, String> getParsedString1()
        {
            return MyHTMLParser.importToMap(string1Str);
        }

        /// <summary>
        /// Walks the parser's elements, remembering the last start tag and assigning the following
        /// non-empty text to the field that tag names, compared in lower case. End tags clear the
        /// remembered tag, so stray text is ignored. Unknown tags are skipped, and fields with no
        /// element keep their current values.
        /// </summary>
        public void importXML(String xmlStr)
        {
            MyHTMLParser htmlC = new MyHTMLParser();
            htmlC.isDecodeHtml = true;
            htmlC.parse(MyExtensions.toString((object)xmlStr));
            MyHtmlElement elem = null;
            for (int ti = 0; ti < htmlC.elemV.size(); ti++)
            {
                MyHtmlElement em = htmlC.getElem(ti);
                if (em.isText)
                {
                    if (elem != null)
                    {
                        if (!MyUtilBase.isEmpty(em.text))
                        {
                            if ("shareware".Equals(elem.tagName))
                            {
                                shareware = em.text;
                            }
                            else if ("maxdate".Equals(elem.tagName))
                            {
                                if (!MyUtilBase.isEmpty(em.text))
                                {
                                    maxDate = (DateTime?)MyUtilBase.getInstallDateTime(em.text);
                                }
                            }
                            else if ("lastdate".Equals(elem.tagName))
                            {
                                if (!MyUtilBase.isEmpty(em.text))
                                {
                                    lastDate = (DateTime?)MyUtilBase.getInstallDateTime(em.text);
                                }
                            }
                            else if ("suspended".Equals(elem.tagName))
                            {
                                suspended = MyUtilBase.stringToBoolean(em.text);
                            }
                            else if ("days".Equals(elem.tagName))
                            {
                                days = MyUtilBase.stringToInt(em.text);
                            }
                            else if ("productnumber".Equals(elem.tagName))
                            {
                                productNumber = em.text;
                            }
                            else if ("host".Equals(elem.tagName))
                            {
                                host1 = em.text;
                            }
                            else if ("host2".Equals(elem.tagName))
                            {
                                host2 = em.text;
                            }
                            else if ("username".Equals(elem.tagName))
                            {
                                userName = em.text;
                            }
                            else if ("useremail".Equals(elem.tagName))
                            {
                                userEmail = em.text;
                            }
                            else if ("startdays".Equals(elem.tagName))
                            {
                                startDays = MyUtilBase.stringToInt(em.text);
                            }
                            else if ("counter".Equals(elem.tagName))
                            {
                                counter = MyUtilBase.stringToInt(em.text);
                            }
                            else if ("maxprogramversion".Equals(elem.tagName))
                            {
                                maxProgramVersion = em.text;
                            }
                            else if ("string1".Equals(elem.tagName))
                            {
                                string1Str = em.text;
                                if (!(MyUtilBase.isEmpty(string1Str)))
                                {
                                    string1Str = MyUtilBase.getURLDecoded(string1Str);
                                }
                            }
                            else if ("string2".Equals(elem.tagName))
                            {
                                string2Str = em.text;
                            }
                            else if ("salesperson".Equals(elem.tagName))
                            {
                                salesperson = em.text;
                            }
                            else if ("expirationdate".Equals(elem.tagName))
                            {
                                if (!MyUtilBase.isEmpty(em.text))
                                {
                                    expirationDate = (DateTime?)MyUtilBase.getInstallDateTime(em.text);
                                }
                            }
                            else if ("decreaseonlyoneday".Equals(elem.tagName))
                            {
                                decreaseOnlyOneDay = MyUtilBase.stringToBoolean(em.text);
                            }
                            else if ("needreregister".Equals(elem.tagName))
                            {
                                needReregister = MyUtilBase.stringToBoolean(em.text);
                            }
                            // CDATA text also clears the remembered tag, so only the first text
                            // after a start tag is used.
                            if ("cdata".Equals(em.tagName))
                            {
                                elem = null;
                            }
                        }
                    }
                }
                else if (em.isStartTag)
                {
                    elem = em;
                }
                else if (em.isEndTag)
                {
                    elem = null;
                }
            }

            // Example: a stored days of 250 loads as 100, and -3 loads as 0.
            if (days < 0)
            {
                days = 0;
            }
            if (days > 100)
            {
                days = 100;
            }
            if (startDays < 0)
            {
                startDays = 0;
            }
            if (startDays > 100)
            {
                startDays = 100;
            }
            if (counter < 0)
            {
                counter = 0;
            }
        }

        /// <summary>
        /// Builds the 8-byte array once and returns that same array on every call.
        /// </summary>
        public static byte[] getDataPasswArray()
        {
            if (dataPasswArray2 == null)
            {
                dataPasswArray2 = new byte[8];
                int index = 0;
                dataPasswArray2[index++] = 1;
                dataPasswArray2[index++] = 2;
                dataPasswArray2[index++] = 3;
                dataPasswArray2[index++] = 4;
                dataPasswArray2[index++] = 5;
                dataPasswArray2[index++] = 6;
                dataPasswArray2[index++] = 7;
                dataPasswArray2[index++] = 8;
            }
            return dataPasswArray2;
        }
        /// <summary>
        /// Layout: outer length, inner length, XML bytes. For 100 XML bytes the block is 108 bytes,
        /// with outer length 104 and inner length 100.
        /// </summary>
        public byte[] getBytes()
        {
            MyVector vbytes = new MyVector();
            int length = 0;
            byte[] bInt;
            byte[] mystringbytes = MyDataStoreFile.getBytesFromString(getXML());
            bInt = MyDataStoreFile.getBytesFromInt(mystringbytes.Length);
            vbytes.add(bInt);
            length += bInt.Length;

            vbytes.add(mystringbytes);
            length += mystringbytes.Length;

            bInt = MyDataStoreFile.getBytesFromInt(length);
            vbytes.insertElementAt(bInt, 0);
            byte[] bInner = new byte[length + bInt.Length];

            int start = 0;
            for (int i = 0; i < vbytes.size(); i++)
            {
                bInt = (byte[])vbytes.get(i);
                Array.Copy(bInt, 0, bInner, start, bInt.Length);
                start += bInt.Length;
            }
            // Starting at offset 4 leaves the outer length unencrypted, so a reader can split
            // blocks before decrypting.
            MyUtilBase.encrypt(bInner, 4, -1, getDataPasswArray(), 0);
            return bInner;
        }

        public static MyRegRecord getRecordFromBytes(byte[] bfullrec)
        {
            // Receives the block without its outer length, so offset 0 here lines up with offset 4
            // in getBytes.
            MyUtilBase.encrypt(bfullrec, 0, -1, getDataPasswArray(), 0);
            MyRegRecord record = new MyRegRecord("");
            int start = 0;
            byte[] ba = new byte[4];
            Array.Copy(bfullrec, start, ba, 0, ba.Length);
            start += ba.Length;
            // The decrypted inner length sizes the XML copy.
            byte[] bStr = new byte[MyDataStoreFile.getIntFromBytes(ba)];
            Array.Copy(bfullrec, start, bStr, 0, bStr.Length);
            start += bStr.Length;
            String s = MyDataStoreFile.getStringFromBytes(bStr);
            record.importXML(s);
            return record;
        }

        public static MyVector getRecordsFromBytes(byte[] bAllRec)
        {
            MyVector recordVector = new MyVector();
            byte[] ba;
            // Stops when fewer than 4 bytes remain or a length runs past the end, so a truncated
            // tail is dropped. Records with empty shareware are also left out.
            for (int start = 0; start + 4 <= bAllRec.Length; )
            {
                ba = new byte[4];
                Array.Copy(bAllRec, start, ba, 0, ba.Length);
                start += ba.Length;
                int length = MyDataStoreFile.getIntFromBytes(ba);
                if (start + length > bAllRec.Length)
                {
                    break;
                }
                byte[] fullRec = new byte[length];
                Array.Copy(bAllRec, start, fullRec, 0, fullRec.Length);
                start += fullRec.Length;

                MyRegRecord record = getRecordFromBytes(fullRec);
                if (!MyUtilBase.isEmpty(record.shareware))
                {
                    recordVector.add(record);
                }
            }
            return recordVector;
        }
        /// <summary>
        /// Shallow copy: the strings and dates are shared with the original.
        /// </summary>
        public Object Clone()
        {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Copies every field except shareware, so the receiving record keeps its map key.
        /// </summary>
        public void valuesFrom(MyRegRecord record2)
        {
            maxDate = record2.maxDate;
            lastDate = record2.lastDate;
            suspended = record2.suspended;
            days = record2.days;
            host1 = record2.host1;
            host2 = record2.host2;
            productNumber = record2.productNumber;
            userName = record2.userName;
            userEmail = record2.userEmail;
            startDays = record2.startDays;
            counter = record2.counter;
            maxProgramVersion = record2.maxProgramVersion;
            string1Str = record2.string1Str;
            string2Str = record2.string2Str;
            salesperson = record2.salesperson;
            expirationDate = record2.expirationDate;
            decreaseOnlyOneDay = record2.decreaseOnlyOneDay;
            needReregister = record2.needReregister;
        }
        public String toString()
        {
            return shareware + "/" + productNumber;
        }
    }
}
