/*
 * Splits an HTML or XML string into a flat list of text elements and tag elements, held in elemV,
 * in one pass over the characters. A set of bool flags tracks which part of a tag the scanner is
 * in: the name, an attribute name, the gap after a name, a value, or a comment. After the scan,
 * parse lowercases tag names (or runs fixElement when isFixElement is set) and calls initStack.
 * next() then walks elemV by stackIndex, pushing open start tags onto stackV and popping them on
 * matching end tags, and it can mark tags self-closing from startEndTagArray or by looking ahead.
 * Static helpers decode entities, search elemV, rebuild source text and flatten simple XML into a
 * map.
 */
using System;
using System.Text;

namespace TormeNia.Main
{
    /// <summary>
    /// A HTML tokenizer/parser.
    /// 
    /// 1. parse() splits the HTML string into a vector (elemV) of text and tag elements.
    /// 
    /// 2. next() and getNextStackElem() make up an iterator over the parsed elements,
    /// maintaining a stack of the currently open tags.
    /// setStartEndTagArray() sets the tags that are always treated as self-closing.
    /// </summary>
    public class MyHTMLParser
    {
        // options
        public MyVector elemV; // the vector of all HtmlElement-s

        // Debug
        public bool isDebug = false;

        public bool isConvertXMLToHtml = false; // <br/> will be converted to <br>
        public bool isDecodeHtmlAttribute = false; // attribute values will be html-decoded
        public bool isFixElement = false; // elements will be fixed by fixElement()

        // used by fixElement()
        bool isStartingSpaceEnabled;

        public bool isHandleTagText = true; // to speed up, isHandleTagText could be false
        /// <summary>
        /// Attributes whose names MyUtilBase.arrayContains finds in this array are still parsed,
        /// but they are never added to the element's attribute list.
        /// </summary>
        public String[] exceptAttributeArray = { };
        public bool isDecodeHtml = true; // turns &amp; to &

        public bool isCDATAToText = true; // turns CDATA sections into text elements

        //
        // Declare a stack for HTML structure and iteration.
        // First you populate a vector (elemV) with HTML tokens, and then you can iterate on them using next().
        // The elements can be asked with getElem().
        //
        public bool needCorrectStartEnd = true;
        /// <summary>
        /// Holds the open start tags. Only next() pushes and pops it, so after a next() call the
        /// top is the innermost tag still open before the element just returned.
        /// </summary>
        public MyVector stackV;
        /// <summary>
        /// Index in elemV of the element that next() last returned. It is -1 after initStack, so
        /// the first next() reads index 0 and getNextStackElem() with plus 1 also looks at index 0.
        /// </summary>
        public int stackIndex;
        /// <summary>
        /// The element returned by the previous next() call. The following call uses it to update
        /// stackV, so the stack lags one element behind the iterator.
        /// </summary>
        public MyHtmlElement lastElem = null;
        String[] startEndTagArray = null; // accepts lower case



        /// <summary>
        /// An open-tag list kept only by pushPop(), separate from stackV. It is created on the
        /// first pushPop call and is not cleared by initStack.
        /// </summary>
        public MyVector pushPopV = null;


        public MyHTMLParser()
        {
        }


        /// <summary>
        /// Each call replaces elemV, so the elements of an earlier parse are dropped. Null input
        /// gives an empty list. Any exception is passed to MyUtil.msgError and not rethrown, so
        /// elemV can be left partly filled, and in that case initStack is not reached.
        /// </summary>
        public void parse(String inputStr)
        {
            elemV = new MyVector();

            if (inputStr == null)
            {
                inputStr = "";
            }

            try
            {
                // tempSb collects the current text run, tag name, attribute name or attribute
                // value. tempSb2 collects the raw source of the current tag from '<' to '>', which
                // becomes tagText so that getHtml and buildString can rebuild the input.
                StringBuilder tempSb = new StringBuilder(100); // a char collector
                StringBuilder tempSb2 = new StringBuilder(100); // a char collector
                // actElem is the tag or text element being built. actAttr is the attribute being
                // filled until it is added to actElem.elementAttributeV.
                MyHtmlElement actElem = null;
                MyHtmlElementAttribute actAttr = null;
                int i = 0;
                // isTag is true between '<' and '>'. The other flags choose how a character inside
                // a tag is read. Each branch sets isHandled, so only one branch consumes a given
                // character, even when a branch switches to another state.
                bool isTag = false;
                bool isTagName = false;
                bool isTagAttrName = false;
                bool isTagAttrEqual = false;
                bool isTagAttrValue = false;
                bool isTagComment = false;

                int iEnd;
                // iEnd is fixed, but the comment, CDATA and entity branches move i forward inside
                // the body to skip characters they have consumed.
                for (iEnd = MyExtensions.length(inputStr); i < iEnd; i++)
                {
                    char ch = MyExtensions.charAt(inputStr, i);
                    // nextCh and farNextCh give one and two characters of lookahead. Past the end
                    // of the input they default to a space, so a '<' that is the last character
                    // still opens a tag.
                    char nextCh = (char)' ';
                    if (i + 1 < iEnd)
                    {
                        nextCh = MyExtensions.charAt(inputStr, i + 1);
                    }
                    char farNextCh = (char)' ';
                    if (i + 2 < iEnd)
                    {
                        farNextCh = MyExtensions.charAt(inputStr, i + 2);
                    }
                    // If no branch consumes the character, it falls through to the text collector
                    // at the bottom of the loop.
                    bool isHandled = false;

                    if (isDebug)
                    {
                        MyUtil.println("ch:" + ch);
                    }

                    // Every character inside a tag, including comment bodies and the closing '>',
                    // is copied into tempSb2 before the state branches run.
                    if (!isHandled && isTag)
                    {
                        if (isHandleTagText)
                        {
                            // collects non-processed tag chars in a tagText buffer
                            MyExtensions.append(tempSb2, ch);
                        }


                        // Reading the tag name. This is the only state that also treats tab and CR
                        // as separators.
                        if (!isHandled && isTagName)
                        {
                            if (isDebug)
                            {
                                MyUtil.println("isTagName1   tempSb:" + tempSb);
                            }
                            // A space, tab, CR or newline ends the tag name; attributes follow.
                            if (ch == ' ' || ch == '\n' || ch == '\r' || ch == '\t')
                            {
                                actElem.tagName = MyExtensions.toString(tempSb);
                                tempSb.Length = 0;
                                isTagName = false;
                            }
                            else if (ch == '/' && MyExtensions.length(tempSb) == 0)
                            {
                                actElem.isStartTag = false;
                                actElem.isEndTag = true;
                            }
                            else if (ch == '/' && MyExtensions.length(tempSb) != 0)
                            {
                                actElem.isEndTag = true;
                                actElem.tagName = MyExtensions.toString(tempSb);
                                tempSb.Length = 0;
                                isTagName = false;
                            }
                            else if (ch == '>')
                            {
                                actElem.tagName = MyExtensions.toString(tempSb);
                                tempSb.Length = 0;
                                isTagName = false;
                                isTag = false;
                                if (isHandleTagText)
                                {
                                    actElem.tagText = MyExtensions.toString(tempSb2);
                                    tempSb2.Length = 0;
                                }
                                elemV.add(actElem);
                            }
                            else
                            {
                                MyExtensions.append(tempSb, ch);
                            }

                            isHandled = true;

                            if (isDebug)
                            {
                                MyUtil.println("isTagName2   tempSb:" + tempSb);
                            }
                        }

                        // Comment bodies produce no element. Text before the comment was already
                        // flushed, so "a<!--x-->b" gives two text elements, "a" and "b".
                        if (!isHandled && isTagComment)
                        {
                            // comments are automatically removed
                            if (isDebug)
                            {
                                MyUtil.println("isTagComment1   tempSb:" + tempSb);
                            }
                            // This fires on the first '-' of "-->". The two increments plus the
                            // loop increment resume the scan right after the '>'.
                            if (ch == '-' && nextCh == '-' && farNextCh == '>')
                            {
                                isTagComment = false;
                                isTag = false;
                                i++;
                                i++;
                            }

                            isHandled = true;

                            if (isDebug)
                            {
                                MyUtil.println("isTagComment2   tempSb:" + tempSb);
                            }
                        }

                        // Reading an attribute name. A space, newline or '/' ends a bare name and
                        // moves to isTagAttrEqual, which checks whether '=' follows. '>' ends both
                        // the attribute and the tag, and '=' goes straight to the value state.
                        if (!isHandled && isTagAttrName)
                        {
                            if (isDebug)
                            {
                                MyUtil.println("isTagAttrName1   tempSb:" + tempSb);
                            }
                            if (ch == ' ' || ch == '\n' || ch == '/')
                            {
                                isTagAttrName = false;
                                isTagAttrEqual = true;

                                actAttr.attrName = MyExtensions.toString(tempSb);
                                tempSb.Length = 0;
                            }
                            else if (ch == '>')
                            {
                                isTagAttrName = false;
                                actAttr.attrName = MyExtensions.toString(tempSb);
                                tempSb.Length = 0;
                                // The same store step is repeated in every state that finishes an
                                // attribute: names in exceptAttributeArray are skipped, and the
                                // others optionally get their value entity-decoded before being
                                // stored.
                                if (!MyUtilBase.arrayContains(exceptAttributeArray, actAttr.attrName))
                                {
                                    if (isDecodeHtmlAttribute)
                                    {
                                        actAttr.attrValue = getHtmlDecodedStr(actAttr.attrValue);
                                    }
                                    actElem.elementAttributeV.add(actAttr);
                                }
                                isTag = false;

                                if (isHandleTagText)
                                {
                                    actElem.tagText = MyExtensions.toString(tempSb2);
                                    tempSb2.Length = 0;
                                }
                                elemV.add(actElem);
                            }
                            else if (ch == '=')
                            {
                                actAttr.attrName = MyExtensions.toString(tempSb);
                                tempSb.Length = 0;
                                isTagAttrName = false;
                                isTagAttrEqual = false;
                                isTagAttrValue = true;
                            }
                            else
                            {
                                MyExtensions.append(tempSb, ch);
                            }

                            isHandled = true;

                            if (isDebug)
                            {
                                MyUtil.println("isTagAttrName2   tempSb:" + tempSb);
                            }
                        }

                        // Whitespace after a bare attribute name leads here. The next significant
                        // character decides the case: '=' starts a value ("a = 1"), '>' ends the
                        // tag, and anything else starts another attribute.
                        if (!isHandled && isTagAttrEqual)
                        {
                            if (isDebug)
                            {
                                MyUtil.println("isTagAttrEqual1   tempSb:" + tempSb);
                            }
                            // The pending attribute has no value. It is stored and the tag is
                            // finished.
                            if (ch == '>')
                            {
                                tempSb.Length = 0;
                                isTagAttrEqual = false;
                                if (!MyUtilBase.arrayContains(exceptAttributeArray, actAttr.attrName))
                                {
                                    if (isDecodeHtmlAttribute)
                                    {
                                        actAttr.attrValue = getHtmlDecodedStr(actAttr.attrValue);
                                    }
                                    actElem.elementAttributeV.add(actAttr);
                                }
                                isTag = false;

                                if (isHandleTagText)
                                {
                                    actElem.tagText = MyExtensions.toString(tempSb2);
                                    tempSb2.Length = 0;
                                }
                                elemV.add(actElem);
                            }
                            else if (ch == '=')
                            {
                                tempSb.Length = 0;
                                isTagAttrEqual = false;
                                isTagAttrValue = true;
                            }
                            else if (ch != ' ' && ch != '\n')
                            {
                                tempSb.Length = 0;
                                isTagAttrEqual = false;
                                if (!MyUtilBase.arrayContains(exceptAttributeArray, actAttr.attrName))
                                {
                                    if (isDecodeHtmlAttribute)
                                    {
                                        actAttr.attrValue = getHtmlDecodedStr(actAttr.attrValue);
                                    }
                                    actElem.elementAttributeV.add(actAttr);
                                }

                                actAttr = new MyHtmlElementAttribute();
                                isTagAttrName = true;
                                MyExtensions.append(tempSb, ch);
                            }

                            isHandled = true;

                            if (isDebug)
                            {
                                MyUtil.println("isTagAttrEqual2   tempSb:" + tempSb);
                            }
                        }

                        // The first character in tempSb decides whether the value is quoted. The
                        // opening quote itself is appended by the unquoted branch below, because
                        // tempSb is still empty when that quote arrives.
                        if (!isHandled && isTagAttrValue)
                        {
                            if (isDebug)
                            {
                                MyUtil.println("isTagAttrValue1   tempSb:" + tempSb);
                            }
                            if (
                                   MyExtensions.equals(MyUtilBase.left(tempSb, 1), "\"")
                                || MyExtensions.equals(MyUtilBase.left(tempSb, 1), "'")
                               )
                            {
                                // A closing double quote finishes the value, and substring(1,
                                // length - 1) strips both quotes. For a="" tempSb is two quote
                                // characters and the value becomes empty. The next character is
                                // handled by the generic tag branch.
                                if (ch == '"' && MyExtensions.equals(MyUtilBase.left(tempSb, 1), "\""))
                                {
                                    MyExtensions.append(tempSb, ch);

                                    isTagAttrValue = false;

                                    actAttr.attrValue = MyExtensions.toString(tempSb);
                                    actAttr.attrValue = MyExtensions.substring(actAttr.attrValue, 1, MyExtensions.length(actAttr.attrValue) - 1);
                                    tempSb.Length = 0;
                                    if (!MyUtilBase.arrayContains(exceptAttributeArray, actAttr.attrName))
                                    {
                                        if (isDecodeHtmlAttribute)
                                        {
                                            actAttr.attrValue = getHtmlDecodedStr(actAttr.attrValue);
                                        }
                                        actElem.elementAttributeV.add(actAttr);
                                    }
                                }
                                else if (ch == '\'' && MyExtensions.equals(MyUtilBase.left(tempSb, 1), "'"))
                                {
                                    MyExtensions.append(tempSb, ch);

                                    isTagAttrValue = false;

                                    actAttr.attrValue = MyExtensions.toString(tempSb);
                                    actAttr.attrValue = MyExtensions.substring(actAttr.attrValue, 1, MyExtensions.length(actAttr.attrValue) - 1);
                                    tempSb.Length = 0;
                                    if (!MyUtilBase.arrayContains(exceptAttributeArray, actAttr.attrName))
                                    {
                                        if (isDecodeHtmlAttribute)
                                        {
                                            actAttr.attrValue = getHtmlDecodedStr(actAttr.attrValue);
                                        }
                                        actElem.elementAttributeV.add(actAttr);
                                    }
                                }
                                else
                                {
                                    MyExtensions.append(tempSb, ch);
                                }
                            }
                            else
                            {
                                // Leading spaces after '=' are skipped while tempSb is still
                                // empty; the first space after a non-empty unquoted value ends it.
                                if (((ch == ' ' || ch == '\n') && MyExtensions.length(tempSb) != 0) || (ch == '/' && nextCh == '>'))
                                {
                                    // A "/>" after an unquoted value, as in "<img src=x/>", marks
                                    // the tag self-closing. A '/' followed by anything else is
                                    // part of the value, so "src=a/b" keeps "a/b". The '>' is then
                                    // handled by the generic tag branch.
                                    if (ch == '/')
                                    {
                                        actElem.isEndTag = true;
                                    }
                                    isTagAttrValue = false;

                                    actAttr.attrValue = MyExtensions.toString(tempSb);
                                    tempSb.Length = 0;
                                    if (!MyUtilBase.arrayContains(exceptAttributeArray, actAttr.attrName))
                                    {
                                        if (isDecodeHtmlAttribute)
                                        {
                                            actAttr.attrValue = getHtmlDecodedStr(actAttr.attrValue);
                                        }
                                        actElem.elementAttributeV.add(actAttr);
                                    }
                                }
                                else if (ch == '>')
                                {
                                    isTagAttrValue = false;

                                    actAttr.attrValue = MyExtensions.toString(tempSb);
                                    tempSb.Length = 0;
                                    if (!MyUtilBase.arrayContains(exceptAttributeArray, actAttr.attrName))
                                    {
                                        if (isDecodeHtmlAttribute)
                                        {
                                            actAttr.attrValue = getHtmlDecodedStr(actAttr.attrValue);
                                        }
                                        actElem.elementAttributeV.add(actAttr);
                                    }
                                    isTag = false;
                                    if (isHandleTagText)
                                    {
                                        actElem.tagText = MyExtensions.toString(tempSb2);
                                        tempSb2.Length = 0;
                                    }
                                    elemV.add(actElem);
                                }
                                else if (ch != ' ' && ch != '\n')
                                {
                                    MyExtensions.append(tempSb, ch);
                                }
                            }

                            isHandled = true;

                            if (isDebug)
                            {
                                MyUtil.println("isTagAttrValue2   tempSb:" + tempSb);
                            }
                        }

                        // This is the generic in-tag state, reached after a tag name or a finished
                        // value. Spaces and newlines are skipped, '/' sets isEndTag, '>' completes
                        // the tag, and any other character starts a new attribute name.
                        if (!isHandled)
                        {
                            if (isDebug)
                            {
                                MyUtil.println("isTag1   tempSb:" + tempSb);
                            }
                            if (ch != ' ' && ch != '\n')
                            {
                                if (ch == '/')
                                {
                                    actElem.isEndTag = true;
                                }
                                else if (ch == '>')
                                {
                                    isTag = false;
                                    if (isHandleTagText)
                                    {
                                        actElem.tagText = MyExtensions.toString(tempSb2);
                                        tempSb2.Length = 0;
                                    }
                                    elemV.add(actElem);
                                }
                                else
                                {
                                    tempSb.Length = 0;
                                    MyExtensions.append(tempSb, ch);

                                    actAttr = new MyHtmlElementAttribute();
                                    isTagAttrName = true;
                                }
                            }

                            isHandled = true;

                            if (isDebug)
                            {
                                MyUtil.println("isTag2   tempSb:" + tempSb);
                            }
                        }
                    }

                    // A '<' opens a tag unless another '<' follows it. In "<<b>", the first '<'
                    // stays text. Any pending text in tempSb is flushed as its own element first,
                    // so elemV keeps source order. Inside a tag this branch is never reached,
                    // because the tag branches always set isHandled.
                    if (!isHandled && ch == '<' && nextCh != '<')
                    {
                        if (MyExtensions.length(tempSb) != 0)
                        {
                            actElem = new MyHtmlElement(MyExtensions.toString(tempSb));
                            tempSb.Length = 0;
                            elemV.add(actElem); //adds the text element
                        }

                        // prepare a new html element
                        actElem = new MyHtmlElement(); //here we store the Tag from now on
                        isTag = true;
                        isTagName = true;
                        isTagAttrName = false;
                        isTagAttrEqual = false;
                        isTagAttrValue = false;
                        isTagComment = false;
                        // farNextCh only reaches i+2, so the fourth character of "<!--" is read
                        // directly. The two increments plus the loop increment put the scan on the
                        // second '-' of the opener.
                        if (nextCh == '!' && farNextCh == '-' && i + 3 < iEnd && MyExtensions.charAt(inputStr, i + 3) == '-')
                        {
                            isTagComment = true; // <!-- comment
                            isTagName = false;
                            i++;
                            i++;
                        }
                        tempSb.Length = 0;
                        if (isHandleTagText)
                        {
                            tempSb2.Length = 0;
                            MyExtensions.append(tempSb2, ch);
                        }
                        isHandled = true;

                        // CDATA section
                        if (nextCh == '!' && i + 8 < iEnd)
                        {
                            String str = MyExtensions.substring(inputStr, i + 1, i + 9);
                            if (MyExtensions.equals("![CDATA[", str))
                            {
                                int indexFindEnd = MyExtensions.indexOf(inputStr, "]]>", i + 8);
                                if (indexFindEnd != -1)
                                {
                                    MyExtensions.append(tempSb, MyExtensions.substring(inputStr, i + 9, indexFindEnd));

                                    isTag = false;
                                    isTagName = false;
                                    // With isCDATAToText, the section becomes a text element named
                                    // "cdata", which importToMap stores as the value of the
                                    // enclosing tag. Otherwise it becomes an end tag named
                                    // "cdata", whose tagText holds the whole section including its
                                    // delimiters.
                                    if (isCDATAToText)
                                    {
                                        actElem.isStartTag = false;
                                        actElem.isEndTag = false;
                                        actElem.tagName = "cdata";
                                        actElem.isText = true;
                                        actElem.text = MyExtensions.toString(tempSb);
                                    }
                                    else
                                    {
                                        actElem.isEndTag = true;
                                        actElem.tagName = "cdata";
                                        if (isHandleTagText)
                                        {
                                            tempSb2.Length = 0;
                                            MyExtensions.append(tempSb2, MyExtensions.substring(inputStr, i, indexFindEnd + 3));
                                            actElem.tagText = MyExtensions.toString(tempSb2);
                                        }
                                    }
                                    elemV.add(actElem);

                                    tempSb.Length = 0;
                                    tempSb2.Length = 0;
                                    // i lands on the '>' of "]]>", and the loop increment moves
                                    // past it.
                                    i = indexFindEnd + 2;
                                }
                            }
                        }
                    }

                    // Entity decoding only applies to text, because characters inside tags are
                    // always handled above. Attribute values are decoded separately through
                    // isDecodeHtmlAttribute.
                    if (!isHandled && isDecodeHtml && ch == '&')
                    {
                        StringBuilder temp = new StringBuilder(6);
                        // The ';' may sit at most ten characters after '&', so entity names of up
                        // to nine characters are recognised. An empty name ("&;"), an unknown name
                        // or no ';' in range breaks out, and the '&' is then kept as plain text
                        // while later characters are scanned normally.
                        for (int c = i + 1; c < iEnd; c++)
                        {
                            char charEntity = MyExtensions.charAt(inputStr, c);
                            if (charEntity == ';')
                            {
                                if (MyExtensions.length(temp) == 0)
                                {
                                    break;
                                }
                                String destChStr = getHtmlDecodedCode(MyExtensions.toString(temp));
                                if (destChStr == null)
                                {
                                    break;
                                }
                                else
                                {
                                    MyExtensions.append(tempSb, destChStr);
                                    // This sets i to the index of ';', so the loop increment moves
                                    // past the entity; e.g. "&amp;x" at i=0 gives c=4, and parsing
                                    // resumes at "x".
                                    i += c - i;
                                    isHandled = true;
                                    break;
                                }
                            }
                            MyExtensions.append(temp, charEntity);
                            if (c > i + 9)
                            {
                                break;
                            }
                        }
                    }

                    if (!isHandled)
                    {
                        MyExtensions.append(tempSb, ch); //text
                    }
                } //end of for


                // Input can end inside a tag. Then the raw tag source in tempSb2 becomes a text
                // element, so "x<b" ends as text "x" and text "<b". Nothing is added when tempSb
                // is empty, for example for a lone trailing '<' or an unclosed comment.
                if (MyExtensions.length(tempSb) > 0)
                {
                    if (isTag)
                    {
                        actElem = new MyHtmlElement(MyExtensions.toString(tempSb2));
                    }
                    else
                    {
                        actElem = new MyHtmlElement(MyExtensions.toString(tempSb));
                    }
                    tempSb.Length = 0;
                    elemV.add(actElem); //adds the text element
                }


                {
                    int ie;
                    // This second pass normalises tag names after tokenizing. With isFixElement it
                    // also adjusts text spacing through fixElement, in document order.
                    for (ie = elemV.size(), i = 0; i < ie; i++)
                    {
                        actElem = (MyHtmlElement)elemV.get(i);

                        if (isFixElement)
                        {
                            fixElement(actElem);
                        }
                        else
                        {
                            if (actElem.tagName != null)
                            {
                                actElem.tagName = MyExtensions.toLowerCase(actElem.tagName);
                            }
                        }
                    } //end of for
                }

                // initStack clears startEndTagArray, so setStartEndTagArray or
                // setHTMLStartEndTagArray only take effect when called after parse.
                initStack();
            }
            catch (Exception e)
            {
                MyUtil.msgError(e);
            }
        }


        //
        // http://en.wikipedia.org/wiki/List_of_XML_and_HTML_character_entity_references
        //
        public static String getHtmlDecodedStr(String str)
        {
            // Null or empty input is returned unchanged. Unlike parse, the ';' is searched
            // anywhere later in the string. For "&x &amp;", the first '&' reads the name "x &amp",
            // which does not decode, so that '&' is kept and the result is "&x &".
            if (MyUtilBase.isEmpty(str))
            {
                return str;
            }

            int strLen = MyExtensions.length(str);
            StringBuilder tempSb = new StringBuilder(strLen);
            for (int i = 0; i < strLen; i++)
            {
                char ch = MyExtensions.charAt(str, i);
                bool isChHandled = false;
                if (ch == '&')
                {
                    // find next ;
                    int lastIndex = MyExtensions.indexOf(str, ';', i + 1);
                    if (lastIndex != -1)
                    {
                        String entityCh = MyExtensions.substring(str, i + 1, lastIndex);
                        entityCh = getHtmlDecodedCode(entityCh);
                        if (entityCh != null)
                        {
                            MyExtensions.append(tempSb, entityCh);
                            // i jumps to the ';', so the loop increment continues after the
                            // entity.
                            i = lastIndex;

                            isChHandled = true;
                        }
                    }
                }

                if (!isChHandled)
                {
                    MyExtensions.append(tempSb, ch);
                }
            }

            return MyExtensions.toString(tempSb);
        }


        // expects: quot;   #143;    amp
        // returns: the decoded character, or null if no translation is found
        public static String getHtmlDecodedCode(String str)
        {
            // The code is accepted with or without its leading '&' and trailing ';'.
            if (MyExtensions.startsWith(str, "&"))
            {
                str = MyExtensions.substring(str, 1);
            }
            if (MyExtensions.endsWith(str, ";"))
            {
                str = MyExtensions.substring(str, 0, MyExtensions.length(str) - 1);
            }

            // A numeric reference is parsed by MyUtilBase.stringToInt and cast to a single char,
            // so "#65" gives "A". A parsed value of 0 falls through to the null return.
            if (MyExtensions.charAt(str, 0) == '#')
            {
                str = MyExtensions.substring(str, 1);
                int entityIndex = MyUtilBase.stringToInt(str);
                if (entityIndex != 0)
                {
                    // decode numeric character reference like &#192;
                    return ((char)(entityIndex)).ToString() ?? "";
                }
            }
                // decode character entity
            else
            {
                // Names are matched case-sensitively against this fixed list, so "Aacute" and
                // "aacute" give different letters. Each match yields a one-character string, and a
                // name that is not listed returns null, so callers keep the original text.
                String destChStr = null;
                if (MyExtensions.equals(str, "quot"))
                {
                    destChStr = "\"";
                }
                else if (MyExtensions.equals(str, "amp"))
                {
                    destChStr = "&";
                }
                else if (MyExtensions.equals(str, "lt"))
                {
                    destChStr = "<";
                }
                else if (MyExtensions.equals(str, "gt"))
                {
                    destChStr = ">";
                }
                else if (MyExtensions.equals(str, "nbsp"))
                {
                    destChStr = "\u00A0";
                }
                else if (MyExtensions.equals(str, "tilde"))
                {
                    destChStr = "˜";
                }
                else if (MyExtensions.equals(str, "ndash"))
                {
                    destChStr = "–";
                }
                else if (MyExtensions.equals(str, "mdash"))
                {
                    destChStr = "—";
                }
                else if (MyExtensions.equals(str, "lsquo"))
                {
                    destChStr = "‘";
                }
                else if (MyExtensions.equals(str, "rsquo"))
                {
                    destChStr = "’";
                }
                else if (MyExtensions.equals(str, "sbquo"))
                {
                    destChStr = "‚";
                }
                else if (MyExtensions.equals(str, "ldquo"))
                {
                    destChStr = "“";
                }
                else if (MyExtensions.equals(str, "rdquo"))
                {
                    destChStr = "”";
                }
                else if (MyExtensions.equals(str, "bdquo"))
                {
                    destChStr = "„";
                }
                else if (MyExtensions.equals(str, "euro"))
                {
                    destChStr = "€";
                }
                else if (MyExtensions.equals(str, "rsquo"))
                {
                    destChStr = "’";
                }
                else if (MyExtensions.equals(str, "cent"))
                {
                    destChStr = "¢";
                }
                else if (MyExtensions.equals(str, "pound"))
                {
                    destChStr = "£";
                }
                else if (MyExtensions.equals(str, "sect"))
                {
                    destChStr = "§";
                }
                else if (MyExtensions.equals(str, "uml"))
                {
                    destChStr = "¨";
                }
                else if (MyExtensions.equals(str, "copy"))
                {
                    destChStr = "©";
                }
                else if (MyExtensions.equals(str, "reg"))
                {
                    destChStr = "®";
                }
                else if (MyExtensions.equals(str, "raquo"))
                {
                    destChStr = "»";
                }
                else if (MyExtensions.equals(str, "Aacute"))
                {
                    destChStr = "Á";
                }
                else if (MyExtensions.equals(str, "aacute"))
                {
                    destChStr = "á";
                }
                else if (MyExtensions.equals(str, "Eacute"))
                {
                    destChStr = "É";
                }
                else if (MyExtensions.equals(str, "eacute"))
                {
                    destChStr = "é";
                }
                else if (MyExtensions.equals(str, "Iacute"))
                {
                    destChStr = "Í";
                }
                else if (MyExtensions.equals(str, "iacute"))
                {
                    destChStr = "í";
                }
                else if (MyExtensions.equals(str, "Oacute"))
                {
                    destChStr = "Ó";
                }
                else if (MyExtensions.equals(str, "oacute"))
                {
                    destChStr = "ó";
                }
                else if (MyExtensions.equals(str, "Odblac"))
                {
                    destChStr = "Ő";
                }
                else if (MyExtensions.equals(str, "odblac"))
                {
                    destChStr = "ő";
                }
                else if (MyExtensions.equals(str, "Otilde"))
                {
                    destChStr = "Õ";
                }
                else if (MyExtensions.equals(str, "otilde"))
                {
                    destChStr = "õ";
                }
                else if (MyExtensions.equals(str, "Ouml"))
                {
                    destChStr = "Ö";
                }
                else if (MyExtensions.equals(str, "ouml"))
                {
                    destChStr = "ö";
                }
                else if (MyExtensions.equals(str, "Uacute"))
                {
                    destChStr = "Ú";
                }
                else if (MyExtensions.equals(str, "uacute"))
                {
                    destChStr = "ú";
                }
                else if (MyExtensions.equals(str, "Udblac"))
                {
                    destChStr = "Ű";
                }
                else if (MyExtensions.equals(str, "udblac"))
                {
                    destChStr = "ű";
                }
                else if (MyExtensions.equals(str, "Uuml"))
                {
                    destChStr = "Ü";
                }
                else if (MyExtensions.equals(str, "uuml"))
                {
                    destChStr = "ü";
                }

                if (destChStr != null)
                {
                    return destChStr;
                }
            }

            return null; // no translation is found
        }


        // -----------------------------------------------------------------------------------------------------------------
        //
        // fixElement() lowercases the tag name, fills the element's text
        // and handles the leading/trailing spaces of text elements.
        // It does NOT re-parse the inputStr.
        //
        // -----------------------------------------------------------------------------------------------------------------
        private void fixElement(MyHtmlElement elem)
        {
            // converts the tagName to small letters
            if (elem.tagName != null)
            {
                // The isStartingSpaceEnabled field carries state from one element to the next in
                // document order. The listed block-like tags (br, p, hr, td, h1 to h6, li),
                // whether start or end, set it to false, and tags not listed leave it unchanged.
                // It starts false in a new parser, so the first text element loses a leading
                // space.
                elem.tagName = MyExtensions.toLowerCase(elem.tagName);
            }

            // This fills textNonHtml, which the text branch below then trims.
            elem.parseFillTextHtml(isStartingSpaceEnabled);

            if (elem.isStartTag || elem.isEndTag)
            {
                // With isConvertXMLToHtml, "<br/>" and "<br />" get tagText "<br>", and "</br>"
                // also loses its slash. Every br ends up with both flags set, so next() never
                // pushes it onto stackV.
                if (MyExtensions.equals(elem.tagName, "br"))
                {
                    if (elem.isEndTag && isConvertXMLToHtml)
                    {
                        elem.tagText = MyUtilBase.replaceAll(elem.tagText, " /", "");
                        elem.tagText = MyUtilBase.replaceAll(elem.tagText, "/", "");
                    }
                    isStartingSpaceEnabled = false;

                    elem.isStartTag = true;
                    elem.isEndTag = true; // auto-converts to normal style

                    return;
                }
                if (MyExtensions.equals(elem.tagName, "p"))
                {
                    isStartingSpaceEnabled = false;
                    return;
                }
                // Only tagText is rewritten for hr. Its flags stay as parsed, so a plain "<hr>" is
                // still a start tag unless next() marks it self-closing.
                if (MyExtensions.equals(elem.tagName, "hr"))
                {
                    if (elem.isEndTag && isConvertXMLToHtml)
                    {
                        elem.tagText = MyUtilBase.replaceAll(elem.tagText, " /", "");
                        elem.tagText = MyUtilBase.replaceAll(elem.tagText, "/", "");
                    }
                    isStartingSpaceEnabled = false;
                    return;
                }
                if (MyExtensions.equals(elem.tagName, "td"))
                {
                    isStartingSpaceEnabled = false;
                    return;
                }
                if (MyExtensions.equals(elem.tagName, "h1"))
                {
                    isStartingSpaceEnabled = false;
                    return;
                }
                if (MyExtensions.equals(elem.tagName, "h2"))
                {
                    isStartingSpaceEnabled = false;
                    return;
                }
                if (MyExtensions.equals(elem.tagName, "h3"))
                {
                    isStartingSpaceEnabled = false;
                    return;
                }
                if (MyExtensions.equals(elem.tagName, "h4"))
                {
                    isStartingSpaceEnabled = false;
                    return;
                }
                if (MyExtensions.equals(elem.tagName, "h5"))
                {
                    isStartingSpaceEnabled = false;
                    return;
                }
                if (MyExtensions.equals(elem.tagName, "h6"))
                {
                    isStartingSpaceEnabled = false;
                    return;
                }
                if (MyExtensions.equals(elem.tagName, "li"))
                {
                    isStartingSpaceEnabled = false;
                    return;
                }
            }
            else
            {
                // A single leading space is removed when the previous text ended in a space or a
                // listed tag came before. With "a " and " c" separated by "<i></i>", the " c"
                // becomes "c", because the i tags leave the flag as "a " set it.
                if (MyExtensions.length(elem.textNonHtml) != 0)
                {
                    if (MyExtensions.equals(MyUtilBase.left(elem.textNonHtml, 1), " ") && !isStartingSpaceEnabled)
                    {
                        elem.textNonHtml = MyExtensions.substring(elem.textNonHtml, 1);
                    }
                }
                // A text element ending in a space disables the next leading space. Any other
                // non-empty text enables it.
                if (MyExtensions.length(elem.textNonHtml) != 0)
                {
                    if (MyExtensions.equals(MyUtilBase.right(elem.textNonHtml, 1), " "))
                    {
                        isStartingSpaceEnabled = false;
                    }
                    else
                    {
                        isStartingSpaceEnabled = true;
                    }
                }
            }
        }


        // return elemV.elementAt( index )
        public MyHtmlElement getElem(int index)
        {
            // The index must lie in 0..size()-1. elemV is only set after parse has been called.
            return (MyHtmlElement)elemV.get(index);
        }


        public int size()
        {
            return elemV.size();
        }




        // returns the html text of the elements from start to end (inclusive)
        public String getHtml(int start, int end)
        {
            // start and end are both included. Tags are rebuilt from tagText, which is only filled
            // while isHandleTagText is on. Text comes back as stored, so with isDecodeHtml "&amp;"
            // returns as "&", and comments are absent.
            StringBuilder sb = new StringBuilder(100);
            for (int i = start; i <= end; i++)
            {
                MyHtmlElement elem = getElem(i);
                if (elem.isText)
                {
                    MyExtensions.append(sb, elem.text);
                }
                else
                {
                    MyExtensions.append(sb, elem.tagText);
                }
            }

            return MyExtensions.toString(sb);
        }


        // -----------------------------------------------------------------------------------------------------------------
        //
        //                   Here starts the HTML iterator code.
        //
        // -----------------------------------------------------------------------------------------------------------------
        //
        // Please use initStack() to re-initialize the iterator in case you wanna use it again.
        //
        public void initStack()
        {
            // The iterator restarts at elemV[0] with an empty stack. startEndTagArray is cleared
            // as well. pushPopV is not touched.
            stackV = new MyVector();
            stackIndex = -1;
            lastElem = null;
            startEndTagArray = null;
        }


        public String[] getStartEndTagArray()
        {
            return startEndTagArray;
        }


        public void setStartEndTagArray(String[] array)
        {
            // The caller's array is stored as is and lowercased in place, so the caller sees its
            // strings changed.
            startEndTagArray = array;
            if (startEndTagArray != null)
            {
                for (int i = 0; i < startEndTagArray.Length; i++)
                {
                    startEndTagArray[i] = MyExtensions.toLowerCase(startEndTagArray[i]);
                }
            }
        }


        public void setHTMLStartEndTagArray()
        {
            String[] arr = new String[]{
                                           "br",
                                           "meta",
                                           "link",
                                           "img" ,
                                       };

            // Replaces any earlier array. The names are already lowercase.
            startEndTagArray = arr;
        }


        private bool isStartEndTag(String elemName)
        {
            // A null array means no tag is forced to be self-closing. The comparison ignores case.
            if (startEndTagArray != null)
            {
                for (int i = 0; i < startEndTagArray.Length; i++)
                {
                    if (MyExtensions.equalsIgnoreCase(startEndTagArray[i], elemName))
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /*
         * The most important method.
         */

        // get next element, and maintain the stack of open tags
        // by the previously returned element
        public MyHtmlElement next()
        {
            // fills Stack elem
            if (lastElem != null && !lastElem.isText)
            {
                //
                // start tag is put on the Stack
                //
                if (lastElem.isStartTag && !lastElem.isEndTag)
                {
                    // put TAG to stack if only a normal TAG
                    stackV.push(lastElem);
                }
                    //
                    // self-closing tag: the Stack is not changed
                    //
                else if (lastElem.isStartTag && lastElem.isEndTag)
                {
                }
                    //
                    // end tag removes its start tag from the top of the Stack
                    //
                else if (!lastElem.isStartTag && lastElem.isEndTag)
                {
                    // An end tag pops only when its name equals the tag on top of the stack. For
                    // "<a><b></a>", the </a> does not match b, so a and b both stay on stackV.
                    // Names are compared after parse lowercased them.
                    if (stackV.empty() == false)
                    {
                        MyHtmlElement oldElem = (MyHtmlElement)stackV.peek();
                        // a non-matching end tag is ignored
                        if (MyExtensions.equals(lastElem.tagName, oldElem.tagName))
                        {
                            stackV.pop();
                        }
                    }
                }
            }

            // The stack update above applies to the element from the previous call. A start tag
            // being handled by the caller is therefore not yet on stackV, and it is pushed on the
            // next call. When elements run out, lastElem is reset, so later calls change nothing.
            if (hasNext() == false)
            {
                lastElem = null;
                return lastElem;
            }

            stackIndex++;
            // The element is modified in place in elemV below, so marking a tag self-closing lasts
            // beyond this call.
            lastElem = (MyHtmlElement)elemV.get(stackIndex);

            if (lastElem != null && !lastElem.isText)
            {
                // automatically mark the listed tags as "start_and_end", like:
                // <img height width> or <link>
                if (isStartEndTag(lastElem.tagName))
                {
                    // With isStartTag also set, this keeps listed tags such as img and link off
                    // stackV, whether or not they were written with "/>".
                    lastElem.isEndTag = true;
                }
                    // otherwise
                else
                {
                    // 
                    // STATIC CORRECTION!!!
                    //

                    if (needCorrectStartEnd)
                    {
                        correctStartEnd(lastElem);
                    }
                }
            }

            return lastElem;
        }


        // return next element, or null if at the end of the vector
        public MyHtmlElement getNextStackElem()
        {
            // Looks ahead without moving the iterator. With plus 1 it returns the element the next
            // next() call will return.
            return getNextStackElem(1);
        }


        public MyHtmlElement getNextStackElem(int plus)
        {
            // A plus that goes past the last element returns null instead of failing.
            if (stackIndex + plus > elemV.size() - 1)
            {
                return null;
            }

            return (MyHtmlElement)elemV.get(stackIndex + plus);
        }


        // a start tag without a later tag of the same name is treated as self-closing
        public void correctStartEnd(MyHtmlElement lastElem)
        {
            // This searches from stackIndex + 1, so it assumes that lastElem is the current
            // element. Any later element with the same name counts, even another start tag. In
            // "<li>a<li>b", the first li stays open and the last li becomes self-closing. Because
            // each start tag scans the rest of elemV, iterating can take time quadratic in the
            // element count.
            if (lastElem.isStartTag && !lastElem.isEndTag)
            {
                if (this.getNextElement(lastElem.tagName, stackIndex + 1) == null)
                {
                    lastElem.isEndTag = true;
                }
            }
        }


        public bool hasNext()
        {
            // This is true while at least one element follows stackIndex. With stackIndex at -1,
            // it is true exactly when elemV is not empty.
            if (stackIndex + 1 > elemV.size() - 1)
            {
                return false;
            }

            return true;
        }



        public void pushPop(MyHtmlElement elem)
        {

            // Keeps a list of open tags that is independent of next(). Self-closing tags are
            // ignored, start tags are appended, and an end tag removes the first matching entry
            // from the front. In "<b><b></b>", the outer b is removed.
            if (pushPopV == null)
            {
                pushPopV = new MyVector();
            }

            if ((elem.isStartTag && elem.isEndTag))
            {
            }
            else if (elem.isStartTag)
            {
                pushPopV.add(elem);
            }
            else if (elem.isEndTag)
            {
                for (int i = 0; i < pushPopV.size(); i++)
                {
                    MyHtmlElement elem2 = (MyHtmlElement)pushPopV.get(i);
                    if (MyExtensions.equals(elem.tagName, elem2.tagName))
                    {
                        pushPopV.removeAt(i);
                        break;
                    }
                }
            }
        }



        // Search backwards
        public MyHtmlElement getPrevElement(String tagName, int lastIndex)
        {
            // Searches this parser's own elemV.
            return getPrevElement(elemV, tagName, lastIndex);
        }


        // Search backwards
        public static MyHtmlElement getPrevElement(MyVector elemV, String tagName, int lastIndex)
        {
            // A null attrName makes any element with a matching tag name qualify.
            return getPrevElement(elemV, tagName, null, null, lastIndex);
        }


        // Search backwards
        public static MyHtmlElement getPrevElement(MyVector elemV, String tagName, String attrName, String attrValue, int lastIndex)
        {
            // Scans from lastIndex down to 0 inclusive, comparing tag names without case.
            // lastIndex must be below the list size. With an attrName, an element must also pass
            // containsAttribute(attrName, attrValue).
            for (int i = lastIndex; i >= 0; i--)
            {
                MyHtmlElement elem = (MyHtmlElement)elemV.get(i);
                if (MyExtensions.equalsIgnoreCase(elem.tagName, tagName))
                {
                    if (attrName == null)
                    {
                        return elem;
                    }
                    if (elem.containsAttribute(attrName, attrValue))
                    {
                        return elem;
                    }
                }
            }

            return null;
        }


        // Search forward
        public MyHtmlElement getNextElement(String tagName, int startIndex)
        {
            // Searches this parser's own elemV.
            return getNextElement(elemV, tagName, startIndex);
        }


        // Search forward
        // it will find "h1" element even though its name is "H1"
        public static MyHtmlElement getNextElement(MyVector elemV, String tagName, int startIndex)
        {
            // A null attrName makes any element with a matching tag name qualify.
            return getNextElement(elemV, tagName, null, null, startIndex);
        }


        // Search forward
        public static MyHtmlElement getNextElement(MyVector elemV, String tagName, String attrName, String attrValue, int startIndex)
        {
            int ie = elemV.size();

            // Scans from startIndex to the end and returns the first match, or null. A startIndex
            // at or past the end returns null at once.
            for (int i = startIndex; i < ie; i++)
            {
                MyHtmlElement elem = (MyHtmlElement)elemV.get(i);
                if (MyExtensions.equalsIgnoreCase(elem.tagName, tagName))
                {
                    if (attrName == null)
                    {
                        return elem;
                    }
                    if (elem.containsAttribute(attrName, attrValue))
                    {
                        return elem;
                    }
                }
            }

            return null;
        }


        public static String correctWhiteSpaces(String text)
        {
            // Prepares text for HTML output so that a browser keeps repeated spaces. Non-breaking
            // spaces first become plain spaces. A leading space becomes "&nbsp;". Runs of spaces
            // become &nbsp; sequences that end in one normal space, so "a   b" with three spaces
            // becomes "a&nbsp;&nbsp; b".
            if (MyExtensions.indexOf(text, "\u00A0") != -1)
            {
                text = MyUtilBase.replaceAll(text, "\u00A0", " ");
            }
            if (MyExtensions.startsWith(text, " "))
            {
                text = "&nbsp;" + MyExtensions.substring(text, 1);
            }
            if (MyExtensions.indexOf(text, @"  ") != -1)
            {
                // Longer runs are replaced first, so that each run turns into one unit rather than
                // into pieces.
                text = MyUtilBase.replaceAll(text, @"     ", "&nbsp;&nbsp;&nbsp;&nbsp; ");
                text = MyUtilBase.replaceAll(text, @"    ", "&nbsp;&nbsp;&nbsp; ");
                text = MyUtilBase.replaceAll(text, @"   ", "&nbsp;&nbsp; ");
                text = MyUtilBase.replaceAll(text, @"  ", "&nbsp; ");
                text = MyUtilBase.replaceAll(text, @"  ", "&nbsp; ");
            }
            return text;
        }


        public static String removeRemarks(String str)
        {
            // Works on the raw string before or without parsing, unlike parse, which drops
            // comments while tokenizing.
            return removeStartEndTags(str, "<!--", "-->");
        }


        public static String removeStartEndTags(String str, String startTag, String endTag)
        {
            // Each pass removes the text from startTag through the first endTag after it.
            // "a<!--x-->b" gives "ab". A startTag with no endTag after it stops the loop and
            // leaves the rest unchanged.
            int fromIndex = 0;
            StringBuilder sb = new StringBuilder(str);
            while (true)
            {
                int startTagIndex = MyExtensions.indexOf(sb, startTag, fromIndex);
                if (startTagIndex == -1)
                {
                    break;
                }
                int endTagIndex = MyExtensions.indexOf(sb, endTag, startTagIndex);
                if (endTagIndex == -1)
                {
                    break;
                }
                MyExtensions.replace(sb, startTagIndex, endTagIndex + MyExtensions.length(endTag), "");
                // The text after the removed span shifts into its place, so the next search
                // restarts at the same index.
                fromIndex = startTagIndex;
            }
            return MyExtensions.toString(sb);
        }


        public static MyVector tokenizeHtml(String htmlStr)
        {
            // Entity decoding is off, so "&amp;" stays in the text. Tag text is kept by default,
            // so buildString on the result gives back the input, except for comments, CDATA
            // delimiters and a trailing lone '<'.
            MyHTMLParser html = new MyHTMLParser();
            html.isDecodeHtml = false;
            html.parse(htmlStr);

            return html.elemV;
        }


        public static String buildString(MyVector elemV)
        {
            // Concatenates text elements and tagText in list order, the same way as getHtml but
            // over the whole list.
            StringBuilder sb = new StringBuilder(100);
            for (int i = 0; i < elemV.size(); i++)
            {
                MyHtmlElement elem = (MyHtmlElement)elemV.get(i);
                if (elem.isText)
                {
                    MyExtensions.append(sb, elem.text);
                }
                else
                {
                    MyExtensions.append(sb, elem.tagText);
                }
            }

            return MyExtensions.toString(sb);
        }


        public static MyHashMap<String, String> importToMap(String xmlStr)
        {
            // Flattens simple XML into one map. Each start tag's attributes go in under their own
            // names. Each non-empty text after a start tag goes in under that tag's name, until an
            // end tag clears the link. "<a x=\"1\">v</a>" gives x to 1 and a to v. Keys from
            // different elements share the map.
            MyHashMap<String, String> map = new MyHashMap<string, string>();

            MyHTMLParser html = new MyHTMLParser();
            html.isDecodeHtml = true;
            // Attribute values are entity-decoded too, so the map holds decoded strings in both
            // keys' values.
            html.isDecodeHtmlAttribute = true;
            html.parse(MyExtensions.toString(xmlStr));
            MyHtmlElement previousStartTag = null;
            for (int i = 0; i < html.elemV.size(); i++)
            {
                MyHtmlElement elem = html.getElem(i);
                if (elem.isText)
                {
                    if (previousStartTag != null)
                    {
                        if (MyUtilBase.isEmpty(elem.text))
                        {
                            // skip it
                        }
                        else
                        {
                            map.put(previousStartTag.tagName, elem.text);
                            // A CDATA text element ends the link to the tag, so later text is not
                            // stored under the same name.
                            if (MyExtensions.equals("cdata", elem.tagName))
                            {
                                previousStartTag = null;
                            }
                        }
                    }
                }
                else if (elem.isStartTag)
                {
                    previousStartTag = elem;
                    if (elem.getAttributeCount() > 0)
                    {
                        for (int ii = 0; ii < elem.getAttributeCount(); ii++)
                        {
                            MyHtmlElementAttribute attr = elem.getAttributeAtIndex(ii);
                            map.put(attr.attrName, attr.attrValue);
                        }
                    }
                }
                else if (elem.isEndTag)
                {
                    previousStartTag = null;
                }
            }

            return map;
        }


    } // class MyHTMLParser

}
