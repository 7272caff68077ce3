/*
 * Turns an expression string into a list of tokens, then evaluates it by collapsing that list in
 * place until one value token is left. setExpression must run first: it clears tokens and scans
 * the text character by character, adding value, operator, comma and function tokens. An
 * identifier that names a column of parentDataStore is replaced at once by that row's value.
 * calculate walks the list, letting bracketEvaluate fold bracketed groups and function calls and
 * mergeTokens fold one operator with its operands, both rewriting the shared tokens list.
 * myCalcMerge is asked before the built-in operator rules, and myCalcFunctions only after no
 * built-in function matched.
 */
using System;
using System.Linq;
using System.Text;

using static TormeNia.Main.MyUtilBase;

namespace TormeNia.Main
{
    public class MyCalc
    {
        /// <summary>
        /// One element of the token list: a single payload object plus flags that tell how to read
        /// it. Value setters also raise _isValue, which the evaluator tests when it looks for
        /// operands; the operator, comma and function setters leave it false.
        /// </summary>
        public class Token
        {
            /// <summary>
            /// Payload read by every getter. For operators, commas and functions it is the symbol
            /// or name text, for values the value itself, and null for the NULL literal or a
            /// missing data-store value.
            /// </summary>
            private Object obj;
            public Token()
            {

            }

            /// <summary>
            /// Marks any token that can be an operand (number, bool, string, date, timestamp, set
            /// or map); bracketEvaluate and the neighbour searches in MyCalc test only this flag,
            /// not the specific type.
            /// </summary>
            private bool _isValue;
            private bool _isNumber;

            private bool _isbool;
            private bool _isString;
            private bool _isDate;
            private bool _isTimestamp;
            private bool _isHashSet;
            private bool _isHashMap;
            private bool _isOperator;
            private bool _isComma;
            private bool _isFunction;
            /// <summary>
            /// Raised together with _isFunction for the text read by the tokenizer's HTML branch,
            /// so such a token is also treated as a callable name.
            /// </summary>
            private bool _isHtmlFunction;

            /**
             * A generic user value that is attached with the token. It can be used for any purpose. Contents of this object
             * is ignored by the expression parser. 
             */
            public Object tag;

            /// <summary>
            /// Clears every type flag but leaves obj and tag alone. The setters only raise their
            /// own flags and never clear others, so a Token reused for a different kind must be
            /// reset here first, or it would answer true for both kinds.
            /// </summary>
            public void init()
            {
                this._isValue = false;
                this._isNumber = false;
                this._isbool = false;
                this._isString = false;
                this._isDate = false;
                this._isTimestamp = false;
                this._isHashSet = false;
                this._isHashMap = false;
                this._isOperator = false;
                this._isComma = false;
                this._isFunction = false;
                this._isHtmlFunction = false;
            }

            /// <summary>
            /// Takes any boxed number, in practice an int, a double or null; null gives a number
            /// token whose isNull is true, which is how the NULL literal and null function results
            /// are represented.
            /// </summary>
            public void setNumber(Object obj2)
            {
                this._isValue = true;
                this._isNumber = true;
                obj = obj2;
            }
            /// <summary>
            /// Nullable so that a merge hook can produce a null boolean; getbool on such a token
            /// throws, because unboxing null to bool fails.
            /// </summary>
            public void setbool(bool? obj2)
            {
                this._isValue = true;
                this._isbool = true;
                obj = obj2;
            }
            public void setString(String obj2)
            {
                this._isValue = true;
                this._isString = true;
                obj = obj2;
            }
            /// <summary>
            /// Dates are stored boxed as DateTime and are read back by the date functions YEAR,
            /// MONTH, DAY and the rest in bracketEvaluate.
            /// </summary>
            public void setDate(DateTime obj2)
            {
                this._isValue = true;
                this._isDate = true;
                obj = obj2;
            }
            /// <summary>
            /// Holds a TimeSpan, not a calendar date; the NEXT/PREV branch passes null here for a D
            /// column read outside the row range.
            /// </summary>
            public void setTimestamp(TimeSpan? obj2)
            {
                this._isValue = true;
                this._isTimestamp = true;
                obj = obj2;
            }
            /// <summary>
            /// Sets and maps are values too, so they can be operands of &amp;, | and ! in
            /// mergeTokens.
            /// </summary>
            public void setHashSet(MyHashSet<Object> obj2)
            {
                this._isValue = true;
                this._isHashSet = true;
                obj = obj2;
            }
            public void setHashMap(MyHashMap<Object, Object> obj2)
            {
                this._isValue = true;
                this._isHashMap = true;
                obj = obj2;
            }
            /// <summary>
            /// Operator tokens keep their symbol text, such as "+", "&lt;=", "&lt;&gt;", "(" or
            /// ")". Brackets are operators as well, which is why the bracket tests below go through
            /// getOperator.
            /// </summary>
            public void setOperator(String obj2)
            {
                this._isOperator = true;
                obj = obj2;
            }
            /// <summary>
            /// Commas only separate function arguments; bracketEvaluate accepts one only directly
            /// after a value.
            /// </summary>
            public void setComma(String obj2)
            {
                this._isComma = true;
                obj = obj2;
            }
            /// <summary>
            /// Function tokens carry identifier text that matched no data-store column. One left
            /// alone in the list is what calculate returns, so an unknown bare name evaluates to
            /// its own text.
            /// </summary>
            public void setFunction(String obj2)
            {
                this._isFunction = true;
                obj = obj2;
            }
            /// <summary>
            /// Both flags are raised, so getFunction returns the HTML text and bracketEvaluate can
            /// treat it as a called name.
            /// </summary>
            public void setHtmlFunction(String obj2)
            {
                this._isFunction = true;
                this._isHtmlFunction = true;
                obj = obj2;
            }

            /// <summary>
            /// Raw payload, used by the comparison operators and by calculate for the final result,
            /// without any type check.
            /// </summary>
            public object getObject()
            {
                return obj;
            }
            /// <summary>
            /// Goes through Convert.ToDecimal, so int and double payloads both work; a null payload
            /// gives 0, so callers that care about NULL test isNull first.
            /// </summary>
            public Decimal getNumber()
            {
                return Convert.ToDecimal(obj);
            }
            /// <summary>
            /// Direct unboxing: a null or non-bool payload throws, so callers check isbool before
            /// calling.
            /// </summary>
            public bool getbool()
            {
                return (bool)obj;
            }
            /// <summary>
            /// Plain casts, like the getters below: a payload of another type throws
            /// InvalidCastException, so each one is called only after the matching is-method has
            /// returned true.
            /// </summary>
            public String getString()
            {
                return (String)obj;
            }
            public DateTime getDate()
            {
                return (DateTime)obj;
            }
            public TimeSpan getTimestamp()
            {
                return (TimeSpan)obj;
            }
            public MyHashSet<Object> getHashSet()
            {
                return (MyHashSet<Object>)obj;
            }
            public MyHashMap<Object, Object> getHashMap()
            {
                return (MyHashMap<Object, Object>)obj;
            }
            /// <summary>
            /// Returns empty text for non-operators, so a test such as getOperator() == "(" is
            /// simply false on value tokens instead of casting a non-string payload.
            /// </summary>
            public String getOperator()
            {
                if (_isOperator)
                {
                    return (String)obj;
                }
                return "";
            }
            /// <summary>
            /// An HTML function token also passes here, because setHtmlFunction raises _isFunction
            /// as well.
            /// </summary>
            public String getFunction()
            {
                if (_isFunction)
                {
                    return (String)obj;
                }
                return "";
            }

            /// <summary>
            /// True for the NULL literal, a null data-store value and a null-string token alike;
            /// mergeTokens uses it to pass NULL through binary operators.
            /// </summary>
            public bool isNull()
            {
                return obj == null;
            }
            /// <summary>
            /// The only test bracketEvaluate and the value searches use to tell operands from
            /// operators, commas and names.
            /// </summary>
            public bool isValue()
            {
                return _isValue;
            }
            public bool isNumber()
            {
                return _isNumber;
            }
            public bool isbool()
            {
                return _isbool;
            }
            public bool isString()
            {
                return _isString;
            }
            public bool isDate()
            {
                return _isDate;
            }
            public bool isTimestamp()
            {
                return _isTimestamp;
            }
            public bool isHashSet()
            {
                return _isHashSet;
            }
            public bool isHashMap()
            {
                return _isHashMap;
            }
            public bool isOperator()
            {
                return _isOperator;
            }
            public bool isComma()
            {
                return _isComma;
            }
            public bool isFunction()
            {
                return _isFunction;
            }
            public bool isHtmlFunction()
            {
                return _isHtmlFunction;
            }

            /// <summary>
            /// calculate never folds a bracket operator itself; brackets are removed only by
            /// bracketEvaluate.
            /// </summary>
            public bool isBracketOperator()
            {
                if (isOperator())
                {
                    String op = getOperator();
                    if (MyExtensions.equals(op, "(") || MyExtensions.equals(op, ")"))
                    {
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// Used by calculate to hold back an operator whose right side is still a bracketed
            /// group or a call.
            /// </summary>
            public bool isOpenBracketOperator()
            {
                if (isOperator() && MyExtensions.equals(getOperator(), "("))
                {
                    return true;
                }
                return false;
            }
            public bool isCloseBracketOperator()
            {
                if (isOperator() && MyExtensions.equals(getOperator(), ")"))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Debug text: a short type marker is appended only for numbers, bools, functions,
            /// operators and commas. Strings, dates and other values print bare, and tag follows
            /// when present. calculate prints tokens in this form when evaluation fails.
            /// </summary>
            public override string ToString()
            {
                String result;
                if (obj == null)
                {
                    result = "null";
                }
                else
                {
                    result = MyExtensions.toString(obj);
                    if (isNumber())
                    {
                        result += " NUM ";
                    }
                    else if (isbool())
                    {
                        result += " BOO ";
                    }
                    else if (isFunction())
                    {
                        result += " FN ";
                    }
                    else if (isOperator())
                    {
                        result += " OP ";
                    }
                    else if (isComma())
                    {
                        result += " COM ";
                    }
                }
                if (tag != null)
                {
                    result += " tag:" + tag;
                }
                return result;
            }
        }

        /*
            * A class that can be used to return more than one values when a function is invoked
            */
        public class MyParam
        {
            /// <summary>
            /// Receives the index found by the token search methods; it stays null when nothing was
            /// found, which isNull reports and calculate checks before using the index.
            /// </summary>
            private Object obj;
            public MyParam()
            {

            }
            public void setObject(Object obj2)
            {
                obj = obj2;
            }
            /// <summary>
            /// Stores the int boxed, which is the only form the two integer getters can unbox.
            /// </summary>
            public void setInt(int i)
            {
                obj = i;
            }
            public Object getObject()
            {
                return obj;
            }
            /// <summary>
            /// Both integer getters unbox, so calling either before setInt, while obj is still
            /// null, throws; callers check isNull or make sure the search succeeded first.
            /// </summary>
            public int getint()
            {
                return (int)obj;
            }
            public int getInt()
            {
                return (int)obj;
            }
            /// <summary>
            /// Shows the held value for debugging, or the text null when nothing was stored.
            /// </summary>
            public override string ToString()
            {
                if (obj != null)
                {
                    return MyExtensions.toString(obj);
                }
                return "null";
            }
            public bool isNull()
            {
                return obj == null;
            }
        }

        /// <summary>
        /// Trimmed text of the last expression, kept only for error messages, because tokens no
        /// longer shows the original text once evaluation has consumed it.
        /// </summary>
        public String oldExpStr;
        /// <summary>
        /// Shared working list: filled by setExpression, rewritten in place by bracketEvaluate and
        /// mergeTokens, and expected to hold exactly one token when calculate finishes.
        /// </summary>
        public MyVector /*<Token>*/ tokens = new MyVector/*<Token>*/();
        /// <summary>
        /// Optional row source. When set, identifiers matching its column names are replaced during
        /// tokenizing by the value in parentDataStoreRow, and the aggregate and NEXT/PREV functions
        /// read its rows.
        /// </summary>
        public MyDataStoreBase parentDataStore;
        /// <summary>
        /// Row used for column lookups; the one-argument setExpression sets it to -1, and NEXT and
        /// PREV step from it.
        /// </summary>
        public int parentDataStoreRow = -1;
        /// <summary>
        /// Characters allowed inside identifiers; they also count as name characters when the
        /// tokenizer decides whether TRUE, FALSE or NULL ends where the word does.
        /// </summary>
        public String extraNameCharacters = "";
        /// <summary>
        /// Consulted only after the built-in function table has left calcResult.known false.
        /// </summary>
        public MyCalcFunctions myCalcFunctions;
        /// <summary>
        /// Consulted before the built-in operator rules; if it sets known, the built-in rules are
        /// skipped and its result is used.
        /// </summary>
        public MyCalcMerge myCalcMerge;
        /// <summary>
        /// Single-character operators. The tokenizer reads these characters as operators, and
        /// mergeTokens sends any one-character operator found here to the arithmetic and logic
        /// branch; anything else, such as "=", "&lt;" or "&lt;=", goes to the comparison branch.
        /// </summary>
        public String operatorsStr = "!&|+-/*";
        /// <summary>
        /// Optional extra keywords for &amp;, | and !. Empty text disables each one; otherwise the
        /// word must start with its exact first character and be followed by a space in the
        /// expression.
        /// </summary>
        public String andPlusStr = "";
        public String orPlusStr = "";
        public String notPlusStr = "";
        /// <summary>
        /// When not -1, any character at or above this code may continue an identifier, on top of
        /// ASCII letters, digits, underscore and extraNameCharacters.
        /// </summary>
        public int fromExtraNameCharacterCode = -1;
        /// <summary>
        /// When true, '&lt;' starts an HTML function token read up to the next '&gt;'. That branch
        /// comes before the relational one, so '&lt;', '&lt;=' and '&lt;&gt;' are then no longer
        /// read as operators.
        /// </summary>
        public bool enableHtmlString;
        /// <summary>
        /// Each enable flag switches one tokenizer feature off; the affected characters fall
        /// through to later branches and usually end up as identifier text.
        /// </summary>
        public bool enableNumberToken = true;
        public bool enableCommaToken = true;
        /// <summary>
        /// When false, quoted text becomes a function token instead of a string value.
        /// </summary>
        public bool enableStringToken = true;
        /// <summary>
        /// When false, every call skips the built-in table and goes straight to myCalcFunctions.
        /// </summary>
        public bool enableInternalFunctionToken = true;
        /// <summary>
        /// Governs '=', '&lt;', '&gt;', '!=', '&lt;&gt;' and their two-character forms; when off,
        /// those characters are read as identifier text.
        /// </summary>
        public bool enableRelationalOperatorToken = true;
        public bool enableSingleApostropheString = true;
        public bool enableDoubleApostropheString = true;
        /// <summary>
        /// enableTrue, enableFalse and enableNull switch off the three literal keywords, which are
        /// then read as identifiers and may match data-store columns.
        /// </summary>
        public bool enableTrue = true;
        public bool enableFalse = true;
        public bool enableNull = true;
        /// <summary>
        /// When true, AND, OR, NOT, TRUE, FALSE, NULL and the extra keywords are recognised only in
        /// upper case; otherwise any letter case matches.
        /// </summary>
        public bool onlyBigLetters;

        /**
         * Initialize a MyCalc object.
         * 
         * Extra name characters are the characters that can be part of an identifier but cannot be at the begin position.
         * @param extraNameCharacters The characters that can be part of an identifier but cannot be at the begin position. Such as accented characters (in Hungarian language)
         */
        public MyCalc(String extraNameCharacters)
        {
            // A null argument is turned into empty text, so the indexOf checks during tokenizing
            // never receive null.
            this.extraNameCharacters = extraNameCharacters;
            if (this.extraNameCharacters == null)
            {
                this.extraNameCharacters = "";
            }
        }


        /**
         * Can be used in the cloneToRow method.
         * @param myCalc2
         */
        public MyCalc(MyCalc myCalc2, bool b)
        {
            // Copies only the data-store binding, the identifier characters and the two hooks.
            // operatorsStr, the extra keywords and every enable flag take their defaults in the
            // copy, so nested row evaluations use default tokenizer settings.
            parentDataStore = myCalc2.parentDataStore;
            parentDataStoreRow = myCalc2.parentDataStoreRow;
            extraNameCharacters = myCalc2.extraNameCharacters;
            if (extraNameCharacters == null)
            {
                extraNameCharacters = "";
            }
            myCalcFunctions = myCalc2.myCalcFunctions;
            myCalcMerge = myCalc2.myCalcMerge;
        }

        /**
         * Read an expression from a string. It becomes an internal representation that can be easily evaluated.
         * Before this method is called no evaluation is possible! But if it is already called the evaluation is fail fast: first the expression is read then the result is returned. 
         * 
         * @param expStr the expression to be evaluated.
         */
        public void setExpression(String expStr)
        {
            // Uses row -1, the same value the field starts with.
            setExpression(expStr, -1);
        }
        /// <summary>
        /// Tokenizer. It scans left to right with c as the current character and c2 as a
        /// one-character lookahead, and i already points past c when a branch runs. expectValue is
        /// true at the start and after operators, commas and '(', and decides whether '-' before a
        /// digit is a sign or a subtraction. Branches that take more text move i themselves; each
        /// branch that handles c sets parsingDone, and whatever is left unhandled is read as an
        /// identifier.
        /// </summary>
        public void setExpression(String expStr, int parentDataStoreRow)
        {
            char c;
            char c2;
            int i = 0;
            // True where an operand must come next; only the number branch reads it.
            bool expectValue;
            //readExpression
            expStr = MyUtilBase.textTrim(expStr);
            int expLength = expStr.Length;
            oldExpStr = expStr;
            this.parentDataStoreRow = parentDataStoreRow;
            // Clearing here lets one MyCalc be reused: each call starts from an empty list
            // whatever calculate left behind.
            tokens.removeAllElements();

            expectValue = true;

            while (i < expLength)
            {
                c = expStr[i];
                if (i + 1 < expLength)
                {
                    c2 = expStr[i + 1];
                }
                else
                {
                    // Past the end the lookahead reads as a space, which matches none of the
                    // two-character operators or doubled quotes.
                    c2 = (char)32;
                }
                // i moves past c before any branch runs, so i - 1 is the index of c in the
                // substring checks below.
                i++;
                // Set by every branch that handled c; the keyword, NULL and identifier fallbacks
                // below run only while it is false.
                bool parsingDone = false;
                // Only the ASCII space is skipped; other whitespace, such as a tab, reaches the
                // identifier branch.
                if (c == (char)32)
                {
                    //Nothing to do
                    parsingDone = true;
                }
                else if (enableCommaToken && c == (char)44)
                {
                    // A comma makes the next token an operand, so ',-2' reads -2 as a signed
                    // number.
                    addCommaToken("" + c);
                    expectValue = true;
                    parsingDone = true;
                }
                else
                {
                    if (enableNumberToken)
                    {
                        // By operator precedence this reads as: a digit, or a minus followed by a
                        // digit while a value is expected. A digit always starts a number, while
                        // '-' does so only at the start or after an operator, comma or '('. In 3-2
                        // the '-' follows a value and becomes an operator; in -2 or (-2 it is a
                        // sign.
                        if (isThisCharANumber(c) || (c == (char)45 && (isThisCharANumber(c2))) && expectValue)
                        {
                            bool decimalP = false;
                            StringBuilder numSb = new StringBuilder();
                            // The first character, a digit or the sign, is already consumed; the
                            // loop carries on from i.
                            numSb.append(c);
                            // Digits and dots are collected until any other character; i stops on
                            // that character, and the continue below lets the next pass of the
                            // outer loop read it.
                            for (; i < expLength; i++)
                            {
                                c = expStr[i];
                                if (isThisCharANumber(c))
                                {
                                    numSb.append(c);
                                    continue;
                                }
                                else if (c == (char)46)
                                {
                                    // Any dot switches to double parsing; a second dot, as in
                                    // 1.2.3, reaches double.Parse and makes it throw
                                    // FormatException.
                                    decimalP = true;
                                    numSb.append(c);
                                    continue;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            if (decimalP)
                            {
                                Double expNum;
                                // double.Parse reads the text with the current culture's number
                                // format.
                                expNum = double.Parse( numSb.toString());
                                addNumberToken(expNum);
                            }
                            else
                            {
                                Int32 expNum;
                                // Whole numbers beyond the Int32 range make int.Parse throw
                                // OverflowException.
                                expNum = int.Parse( numSb.toString());
                                addNumberToken(expNum);
                            }
                            // After a number a '-' means subtraction, so 5-1 gives three tokens.
                            expectValue = false;
                            parsingDone = true;
                            // Jumps straight to the next character, bypassing the keyword and
                            // identifier fallbacks below.
                            continue;
                        }
                    }

                    if (isThisCharAnOperator(c))
                    {
                        // '!=' becomes the same "<>" token as '<>', so both go through the
                        // not-equal comparison.
                        if (c == (char)33)
                        {
                            if (c2 == (char)61 && enableRelationalOperatorToken)
                            {
                                i++;
                                addOperatorToken("<>");
                            }
                            else
                            {
                                // A lone '!' is the unary not, folded by mergeTokens with only the
                                // operand to its right.
                                addOperatorToken("!");
                            }
                        }
                        else if (c == (char)38)
                        {
                            // '&&' and '&' give the same token; the second character is swallowed
                            // by advancing i.
                            if (c2 == (char)38)
                            {
                                i++;
                            }
                            addOperatorToken("&");
                        }
                        else if (c == (char)124)
                        {
                            // '||' collapses to "|" in the same way.
                            if (c2 == (char)124)
                            {
                                i++;
                            }
                            addOperatorToken("|");
                            expectValue = true;
                            parsingDone = true;
                        }
                        else
                        {
                            // The other characters of operatorsStr, such as + - * /, become
                            // one-character operator tokens.
                            addOperatorToken("" + c);
                        }
                        expectValue = true;
                        parsingDone = true;
                    }
                    else if (c == (char)40 || c == (char)41)
                    {
                        // Brackets are stored as operator tokens. A value is expected after '('
                        // but not after ')', so ')-1' subtracts.
                        addOperatorToken("" + c);
                        expectValue = c == (char)40;
                        parsingDone = true;
                    }
                    else if (c == (char)39 && enableSingleApostropheString)
                    {
                        // Reads up to the matching quote; a doubled quote inside is kept as one
                        // quote, so 'it''s' gives it's. A string with no closing quote runs to the
                        // end of the text without an error.
                        StringBuilder sb2 = new StringBuilder();
                        for (; i < expLength; i++)
                        {
                            c = expStr[i];
                            if (c == (char)39)
                            {
                                char tmp;
                                if (i + 1 < expLength)
                                {
                                    tmp = expStr[i + 1];
                                }
                                else
                                {
                                    tmp = (char)32;
                                }
                                if (tmp == (char)39)
                                {
                                    sb2.append(c);
                                    // Moves onto the second quote of the pair; the loop's
                                    // increment then moves past it.
                                    i++;
                                    continue;
                                }
                                // Moves past the closing quote so the next outer pass reads the
                                // character after it.
                                i++;
                                break;
                            }
                            else
                            {
                                sb2.append(c);
                            }
                        }
                        // With string tokens disabled, quoted text becomes a function token, so it
                        // can be followed by an argument list like any name.
                        if (enableStringToken)
                        {
                            addStringToken(sb2.toString());
                        }
                        else
                        {
                            addFunctionToken(sb2.toString());
                        }
                        expectValue = false;
                        parsingDone = true;
                    }
                    else if (c == (char)34 && enableDoubleApostropheString)
                    {
                        // Same rules as the single-quoted branch with double quotes: "a""b" gives
                        // a"b.
                        StringBuilder sb2 = new StringBuilder();
                        for (; i < expLength; i++)
                        {
                            c = expStr[i];
                            if (c == (char)34)
                            {
                                char tmp;
                                if (i + 1 < expLength)
                                {
                                    tmp = expStr[i + 1];
                                }
                                else
                                {
                                    tmp = (char)32;
                                }
                                if (tmp == (char)34)
                                {
                                    sb2.append(c);
                                    i++;
                                    continue;
                                }
                                i++;
                                break;
                            }
                            else
                            {
                                sb2.append(c);
                            }
                        }
                        if (enableStringToken)
                        {
                            addStringToken(sb2.toString());
                        }
                        else
                        {
                            addFunctionToken(sb2.toString());
                        }
                        expectValue = false;
                        parsingDone = true;
                    }
                    else if (c == (char)60 && enableHtmlString)
                    {
                        // Keeps the opening '<' and reads through the first '>' that is not
                        // followed by another '>'. A doubled '>' inside adds one '>' and scanning
                        // goes on, so <b>>x> gives the token text <b>x>.
                        StringBuilder htmlSb = new StringBuilder("" + c);
                        for (; i < expLength; i++)
                        {
                            c = expStr[i];
                            if (c == (char)62)
                            {
                                char tmp;
                                if (i + 1 < expLength)
                                {
                                    tmp = expStr[i + 1];
                                }
                                else
                                {
                                    tmp = (char)32;
                                }
                                if (tmp == (char)62)
                                {
                                    htmlSb.append(c);
                                    i++;
                                    continue;
                                }
                                // The closing '>' is kept in the text, unlike the closing quote of
                                // a string.
                                htmlSb.append(c);
                                i++;
                                break;
                            }
                            else
                            {
                                htmlSb.append(c);
                            }
                        }
                        addHtmlFunctionToken(htmlSb.toString());
                        expectValue = false;
                        parsingDone = true;
                    }
                    else if (c == (char)61 && enableRelationalOperatorToken)
                    {
                        // '==' is read as a single "=", so both spellings compare equal.
                        if (c2 == (char)61)
                        {
                            i++;
                        }
                        addOperatorToken("" + c);
                        expectValue = true;
                        parsingDone = true;
                    }
                    else if (c == (char)60 && enableRelationalOperatorToken)
                    {
                        // The lookahead picks '<=' or '<>' and swallows the second character;
                        // otherwise a plain '<'.
                        if (c2 == (char)61)
                        {
                            addOperatorToken("" + c + c2);
                            i++;
                        }
                        else if (c2 == (char)62)
                        {
                            addOperatorToken("" + c + c2);
                            i++;
                        }
                        else
                        {
                            addOperatorToken("" + c);
                        }
                        expectValue = true;
                        parsingDone = true;
                    }
                    else if (c == (char)62 && enableRelationalOperatorToken)
                    {
                        // '>=' or a plain '>'; there is no '>>' operator.
                        if (c2 == (char)61)
                        {
                            addOperatorToken("" + c + c2);
                            i++;
                        }
                        else
                        {
                            addOperatorToken("" + c);
                        }
                        expectValue = true;
                        parsingDone = true;
                    }
                    else if (c == (char)97 || c == (char)65)
                    {
                        // Needs the four characters 'AND ' starting at c and at least one
                        // character after them (i + 3 < expLength), so ANDY or AND( is left to the
                        // identifier branch. On a match i skips the remaining 'ND ' and the result
                        // is the same "&" token as '&'.
                        int offset = 3;
                        if (i + offset < expLength)
                        {
                            String tmpStr = MyExtensions.substring(expStr, i - 1, i + offset);
                            if (MyExtensions.equals(MyExtensions.toUpperCase(tmpStr), "AND ") && (!onlyBigLetters || (onlyBigLetters && MyExtensions.equals(tmpStr, "AND "))))
                            {
                                addOperatorToken("&");
                                expectValue = true;
                                parsingDone = true;
                                i += offset;
                            }
                        }
                    }
                    else if (c == (char)110 || c == (char)78)
                    {
                        // Same pattern for 'NOT '. When it fails on an 'n', the NULL check further
                        // down still runs, because that check sits outside this else-if chain.
                        int offset = 3;
                        if (i + offset < expLength)
                        {
                            String tmpStr = MyExtensions.substring(expStr, i - 1, i + offset);
                            if (MyExtensions.equals(MyExtensions.toUpperCase(tmpStr), "NOT ") && (!onlyBigLetters || (onlyBigLetters && MyExtensions.equals(tmpStr, "NOT "))))
                            {
                                addOperatorToken("!");
                                expectValue = true;
                                parsingDone = true;
                                i += offset;
                            }
                        }
                    }
                    else if (c == (char)111 || c == (char)79)
                    {
                        // 'OR ' needs three characters, hence offset 2; on a match i skips 'R '.
                        int offset = 2;
                        if (i + offset < expLength)
                        {
                            String tmpStr = MyExtensions.substring(expStr, i - 1, i + offset);
                            if (MyExtensions.equals(MyExtensions.toUpperCase(tmpStr), "OR ") && (!onlyBigLetters || (onlyBigLetters && MyExtensions.equals(tmpStr, "OR "))))
                            {
                                addOperatorToken("|");
                                expectValue = true;
                                parsingDone = true;
                                i += offset;
                            }
                        }
                    }
                    else if (c == (char)102 || c == (char)70)
                    {
                        // The bound only requires the five letters to fit (last letter index
                        // within the text), since a literal may end the expression. The word is
                        // taken only if the next character is not a letter, underscore or extra
                        // name character, so falsehood stays an identifier.
                        if (enableFalse)
                        {
                            int offset = 5;
                            if (i - 1 + offset - 1 < expLength)
                            {
                                String tmpStr = MyExtensions.substring(expStr, i - 1, i - 1 + offset);
                                if (MyExtensions.equals(MyExtensions.toUpperCase(tmpStr), "FALSE") && (!onlyBigLetters || (onlyBigLetters && MyExtensions.equals(tmpStr, "FALSE"))))
                                {
                                    bool endOfFunctionName = false;
                                    if (i - 1 + offset >= expLength)
                                    {
                                        endOfFunctionName = true;
                                    }
                                    else
                                    {
                                        char cTmp = expStr[i - 1 + offset];
                                        if ((cTmp >= ((char)'a') && cTmp <= ((char)'z')) || (cTmp >= ((char)'A') && cTmp <= ((char)'Z')) || (cTmp == ((char)'_')) || (MyExtensions.indexOf(extraNameCharacters, cTmp) != -1))
                                        {
                                            //func name
                                        }
                                        else
                                        {
                                            endOfFunctionName = true;
                                        }
                                    }
                                    if (endOfFunctionName)
                                    {
                                        addboolToken(false);
                                        expectValue = false;
                                        parsingDone = true;
                                        // i was one past the 'f'; adding 4 lands right after the
                                        // literal.
                                        i += offset - 1;
                                    }
                                }
                            }
                        }
                    }
                    else if (c == (char)116 || c == (char)84)
                    {
                        if (enableTrue)
                        {
                            // TRUE follows the FALSE rules with a four-letter window: in TRUE) the
                            // ')' ends the word and a bool token is added, while TRUEVALUE stays
                            // an identifier.
                            int offset = 4;
                            if (i - 1 + offset - 1 < expLength)
                            {
                                String tmpStr = MyExtensions.substring(expStr, i - 1, i - 1 + offset);
                                if (MyExtensions.equals(MyExtensions.toUpperCase(tmpStr), "TRUE"))
                                {
                                    if (!onlyBigLetters || (onlyBigLetters && MyExtensions.equals(tmpStr, "TRUE")))
                                    {
                                        bool endOfFunctionName = false;
                                        if (i - 1 + offset >= expLength)
                                        {
                                            endOfFunctionName = true;
                                        }
                                        else
                                        {
                                            char cTmp = expStr[i - 1 + offset];
                                            if ((cTmp >= ((char)'a') && cTmp <= ((char)'z')) || (cTmp >= ((char)'A') && cTmp <= ((char)'Z')) || (cTmp == ((char)'_')) || (MyExtensions.indexOf(extraNameCharacters, cTmp) != -1))
                                            {
                                                //func name
                                            }
                                            else
                                            {
                                                endOfFunctionName = true;
                                            }
                                        }
                                        if (endOfFunctionName)
                                        {
                                            addboolToken(true);
                                            expectValue = false;
                                            parsingDone = true;
                                            i += offset - 1;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Extra keywords are tried only when nothing above handled c. The first character
                // must match exactly; then the word plus the following character is compared, in
                // upper case, with the keyword and a space. With andPlusStr "ES", the text "ES x"
                // takes offset 2, compares "ES " and produces "&", and i skips past the space.
                if (!parsingDone && !("".Equals(andPlusStr)) && c == (char)andPlusStr[0])
                {
                    int offset = andPlusStr.Length;
                    if (i + offset < expLength)
                    {
                        String tmpStr = MyExtensions.substring(expStr, i - 1, i + offset);
                        if (MyExtensions.equals(MyExtensions.toUpperCase(tmpStr), (MyExtensions.toUpperCase(andPlusStr) + " ")))
                        {
                            if (!onlyBigLetters || (onlyBigLetters && MyExtensions.equals(tmpStr, (MyExtensions.toUpperCase(andPlusStr) + " ")))) 
                            {
                                addOperatorToken("&");
                                expectValue = true;
                                parsingDone = true;
                                i += offset;
                            }
                        }
                    }
                }
                // The extra OR keyword is tried only if the extra AND keyword did not match this
                // position.
                if (!parsingDone && !("".Equals(orPlusStr)) && c == (char)orPlusStr[0])
                {
                    int offset = orPlusStr.Length;
                    if (i + offset < expLength)
                    {
                        String tmpStr = MyExtensions.substring(expStr, i - 1, i + offset);
                        if (MyExtensions.equals(MyExtensions.toUpperCase(tmpStr), (MyExtensions.toUpperCase(orPlusStr) + " ")))
                        {
                            if (!onlyBigLetters || (onlyBigLetters && MyExtensions.equals(tmpStr, (MyExtensions.toUpperCase(orPlusStr) + " ")))) 
                            {
                                addOperatorToken("|");
                                expectValue = true;
                                parsingDone = true;
                                i += offset;
                            }
                        }
                    }
                }
                // The extra NOT keyword comes last of the three and gives the unary "!".
                if (!parsingDone && !("".Equals(notPlusStr)) && c == (char)notPlusStr[0])
                {
                    int offset = notPlusStr.Length;
                    if (i + offset < expLength)
                    {
                        String tmpStr = MyExtensions.substring(expStr, i - 1, i + offset);
                        if (MyExtensions.equals(MyExtensions.toUpperCase(tmpStr), (MyExtensions.toUpperCase(notPlusStr) + " ")))
                        {
                            if (!onlyBigLetters || (onlyBigLetters && MyExtensions.equals(tmpStr, (MyExtensions.toUpperCase(notPlusStr) + " ")))) 
                            {
                                addOperatorToken("!");
                                expectValue = true;
                                parsingDone = true;
                                i += offset;
                            }
                        }
                    }
                }

                // NULL is checked after NOT and the extra keywords, outside the letter chain,
                // because NOT and NULL both begin with n. It follows the TRUE/FALSE rules and
                // gives a number token with a null payload, which mergeTokens passes on: NULL + 3
                // gives NULL.
                if (!parsingDone)
                {
                    //Try to parse null
                    if (c == (char)110 || c == (char)78)
                    {
                        if (enableNull)
                        {
                            int offset = 4;
                            if (i - 1 + offset - 1 < expLength)
                            {
                                String tmpStr = MyExtensions.substring(expStr, i - 1, i - 1 + offset);
                                if (MyExtensions.equals(MyExtensions.toUpperCase(tmpStr), "NULL"))
                                {
                                    if (!onlyBigLetters || (onlyBigLetters && MyExtensions.equals(tmpStr, "NULL")))
                                    {
                                        bool endOfFunctionName = false;
                                        if (i - 1 + offset >= expLength)
                                        {
                                            endOfFunctionName = true;
                                        }
                                        else
                                        {
                                            char cTmp = expStr[i - 1 + offset];
                                            if ((cTmp >= ((char)'a') && cTmp <= ((char)'z')) || (cTmp >= ((char)'A') && cTmp <= ((char)'Z')) || (cTmp == ((char)'_')) || (MyExtensions.indexOf(extraNameCharacters, cTmp) != -1))
                                            {
                                                //func name
                                            }
                                            else
                                            {
                                                endOfFunctionName = true;
                                            }
                                        }
                                        if (endOfFunctionName)
                                        {
                                            addNumberToken(null);
                                            expectValue = false;
                                            parsingDone = true;
                                            i += offset - 1;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Anything still unhandled starts an identifier, whatever c is, so a stray symbol
                // such as '$' becomes the first character of a name. Later characters are taken
                // while they are ASCII letters, digits, underscore, extra name characters or at or
                // above fromExtraNameCharacterCode.
                if (!parsingDone)
                {
                    StringBuilder functionStrSb = new StringBuilder();
                    functionStrSb.append(c);
                    for (; i < expLength; i++)
                    {
                        c = expStr[i];
                        if ((c >= ((char)'a') && c <= ((char)'z')) ||
                                (c >= ((char)'A') && c <= ((char)'Z')) ||
                                (c >= ((char)'0') && c <= ((char)'9')) ||
                                (c == ((char)'_')) ||
                                (MyExtensions.indexOf(extraNameCharacters, c) != -1) ||
                                (fromExtraNameCharacterCode != -1 && c >= fromExtraNameCharacterCode)
                          )
                                {
                                    functionStrSb.append(c);
                                    continue;
                                }
                                else
                                {
                                    break;
                                }
                            }
                    String functionStr = functionStrSb.toString();
                    int fieldNumber = -1;
                    // A name that is a column of parentDataStore is resolved at once to the value
                    // at parentDataStoreRow, so the list holds data, not a reference. Other names
                    // become function tokens that bracketEvaluate may call or, if left alone, that
                    // calculate returns as text.
                    if (parentDataStore != null)
                    {
                        fieldNumber = parentDataStore.getColumnNumber(functionStr);
                    }
                    if (fieldNumber != -1)
                    {
                        object tmp = parentDataStore.getValueAt(this.parentDataStoreRow, functionStr);
                        addObjectToken(tmp);
                    }
                    else
                    {
                        addFunctionToken(functionStr);
                    }
                    // After an identifier a '-' is subtraction, so price-1 gives three tokens.
                    expectValue = false;
                }
            }
        }
        /**
         * The character parser method that is acceptable if the character is part of a number.
         * Can be overridden to handle additional numeric characters (such as 'e' or 'E' for exponential numbers).
         * @param c
         * @return
         */
        public bool isThisCharANumber(char c)
        {
            // ASCII '0' to '9' only; the decimal point is handled inside the number loop and a
            // leading '-' by the caller.
            if (c >= (char)48 && c <= (char)57)
            {
                return true;
            }
            return false;
        }

        /**
         * Method to check if a character is an operator.
         * @param c
         * @return
         */
        public bool isThisCharAnOperator(char c)
        {
            // Membership test in operatorsStr; removing a character from that string sends it to
            // the later tokenizer branches.
            if (MyExtensions.indexOf(operatorsStr, c) == -1)
            {
                return false;
            }
            return true;
        }
        /**
         * Method to check if a character is an operator.
         * This method is using the operators String that can be given in a call to the constructor.
         * @param str
         * @return
         */
        public bool isThisStringAnOperator(String str)
        {
            // Only one-character strings can match, so "<=" and "<>", and also "=", "<" and ">",
            // which operatorsStr lacks, fail here, and mergeTokens handles them as comparisons.
            if (str.Length != 1 || MyExtensions.indexOf(operatorsStr, str) == -1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compares how strongly two operator tokens bind: 0 means the same level, 2 means the
        /// second binds tighter, 1 means the first binds at least as tightly or the pair is not
        /// listed. From tightest: '(' and '!', then * /, + -, &lt; &gt; &lt;= &gt;=, = &lt;&gt;,
        /// &amp;, |. Examples: (+, *) gives 2, (*, +) gives 1, (+, -) gives 0.
        /// </summary>
        public int getPriority(Token operatorToken1, Token operatorToken2)
        {
            if (operatorToken1 == null && operatorToken2 == null)
            {
                // Two missing neighbours count as the same level.
                return 0;
            }
            //priorityLeft : kisebb szám ==> erõsebb "hatalom"
            if (operatorToken1 == null)
            {
                // A missing left neighbour counts as weakest, so the right-hand operator is
                // reported as tighter.
                return 2;
            }
            //nem null
            if (operatorToken2 == null)
            {
                // A missing right neighbour likewise counts as weakest, reported as the first
                // binding tighter.
                return 1;
            }
            //nem null
            String operator1 = operatorToken1.getOperator();
            // Neither argument is null here; ')' appears in no row below, so any pair that
            // includes it falls through to 1.
            String operator2 = operatorToken2.getOperator();

            if (MyExtensions.equals(operator1, "("))
            {
                if (MyExtensions.equals(operator2 , "("))
                {
                    return 0;
                }
                if (MyExtensions.equals(operator2 , "!"))
                {
                    return 2;
                }
                //other cases
            }
            else if (MyExtensions.equals(operator1 , "!"))
            {
                if (MyExtensions.equals(operator2 , "("))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2 , "!"))
                {
                    return 0;
                }
                //other cases
            }
            else if (MyExtensions.equals(operator1 , "*") || MyExtensions.equals(operator1,"/"))
            {
                if (MyExtensions.equals(operator2,"("))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"!"))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"*") || MyExtensions.equals(operator2,"/"))
                {
                    return 0;
                }
            }
            else if (MyExtensions.equals(operator1,"+") || MyExtensions.equals(operator1,"-"))
            {
                if (MyExtensions.equals(operator2,"("))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"!"))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"*") || MyExtensions.equals(operator2,"/"))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"+") || MyExtensions.equals(operator2,"-"))
                {
                    return 0;
                }
            }
            else if (MyExtensions.equals(operator1,"<") || MyExtensions.equals(operator1,">") || MyExtensions.equals(operator1,"<=") || MyExtensions.equals(operator1,">="))
            {
                if (MyExtensions.equals(operator2,"("))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"!"))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"*") || MyExtensions.equals(operator2,"/"))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"+") || MyExtensions.equals(operator2,"-"))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"<") || MyExtensions.equals(operator2,">") || MyExtensions.equals(operator2,"<=") || MyExtensions.equals(operator2,">="))
                {
                    return 0;
                }
            }
            else if (MyExtensions.equals(operator1,"=") || MyExtensions.equals(operator1,"<>"))
            {
                if (MyExtensions.equals(operator2,"("))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"!"))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"*") || MyExtensions.equals(operator2,"/"))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"+") || MyExtensions.equals(operator2,"-"))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"<") || MyExtensions.equals(operator2,">") || MyExtensions.equals(operator2,"<=") || MyExtensions.equals(operator2,">="))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"=") || MyExtensions.equals(operator2,"<>"))
                {
                    return 0;
                }
            }
            else if (MyExtensions.equals(operator1,"&"))
            {
                if (MyExtensions.equals(operator2,"("))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"!"))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"*") || MyExtensions.equals(operator2,"/"))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"+") || MyExtensions.equals(operator2,"-"))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"<") || MyExtensions.equals(operator2,">") || MyExtensions.equals(operator2,"<=") || MyExtensions.equals(operator2,">="))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"=") || MyExtensions.equals(operator2,"<>"))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"&"))
                {
                    return 0;
                }
            }
            else if (MyExtensions.equals(operator1,"|"))
            {
                if (MyExtensions.equals(operator2,"("))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"!"))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"*") || MyExtensions.equals(operator2,"/"))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"+") || MyExtensions.equals(operator2,"-"))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"<") || MyExtensions.equals(operator2,">") || MyExtensions.equals(operator2,"<=") || MyExtensions.equals(operator2,">="))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"=") || MyExtensions.equals(operator2,"<>"))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"&"))
                {
                    return 2;
                }
                if (MyExtensions.equals(operator2,"|"))
                {
                    return 0;
                }
            }
            // Reached for ')' on either side and for pairs where the first operator binds tighter,
            // such as (*, +) or (=, &).
            return 1;
        }

        /*
            * Evaluate the supplied expression.
            * @return
            */
        public object calculate()
        {
            // snakeCount is the token count at the start of a pass; passes repeat until one leaves
            // the count unchanged, so a pass that folds nothing ends the loop.
            int snakeCount = 0;
            int evaluateResult;
            int curr = 0;
            do
            {
                snakeCount = tokens.Count;
                curr = 0;
                // Inner scan over the list. curr moves backwards after folds, so the new token can
                // combine with what comes before it.
                while (curr < tokens.Count)
                {
                    // bracketEvaluate returns how far to step back after folding a group or call.
                    // Stepping back puts curr on the new result token or just before it, and the
                    // clamp keeps curr from going negative at the start of the list.
                    evaluateResult = bracketEvaluate(curr);
                    curr -= evaluateResult;
                    if (evaluateResult != 0)
                    {
                        if (curr < 0)
                        {
                            curr = 0;
                        }
                        continue;
                    }
                    Token currToken = getToken(curr);
                    // Only operator tokens drive folding; values and names are passed over.
                    if (currToken != null && currToken.isOperator())
                    {
                        MyParam operatorToken1Pos = new MyParam();
                        MyParam operatorToken2Pos = new MyParam();
                        // The nearest operators on each side bound the operation; their positions
                        // come back through the MyParam holders.
                        Token operatorToken1 = getPreviousOperatorToken(curr, operatorToken1Pos);
                        Token operatorToken2 = getNextOperatorToken(curr, operatorToken2Pos);

                        MyParam valueToken1Pos = new MyParam();
                        MyParam trash2 = new MyParam();   //nem kell
                        Token valueToken1 = getPreviousValueToken(curr, valueToken1Pos);
                        Token valueToken2 = getNextValueToken(curr, trash2);    //nem kell

                        // If the left operand sits after a '(' the bracket closes off the left
                        // side, so the '(' is dropped and the operator has no left neighbour. In
                        // (3+5)*7 this lets + fold even though '(' would outrank it.
                        if (valueToken1 != null && operatorToken1 != null && (valueToken1Pos.getInt() >= operatorToken1Pos.getInt()) && (MyExtensions.equals("(", operatorToken1.getOperator())))
                        {
                            operatorToken1 = null;
                        }
                        if (valueToken2 != null)
                        {
                            if (operatorToken2 == null)
                            {
                                valueToken2 = null;
                            }
                            else
                            {
                                if (trash2.getInt() > operatorToken2Pos.getInt())
                                {
                                    valueToken2 = null;
                                }
                            }
                        }
                        // skip true means the operator may fold. Brackets never fold here, and an
                        // operator whose next operator is '(' waits because its right operand is
                        // still a bracketed group or call, as in 2*(3+4) or 2*MAX('x').
                        bool skip = true;
                        if (currToken.isBracketOperator())
                        {
                            skip = false;
                        }
                        else if (operatorToken2 != null && (operatorToken2.isOpenBracketOperator()))
                        {
                            skip = false;
                        }
                        if (skip)
                        {
                            //case "BracketEvaluate evaluated begin=..." expression part1 - beginning of bracketed expression:
                            //EX.	(3+5)*7
                            //		here concerned operator is +5)
                            //		(3+$
                            int priorityLeft = getPriority(operatorToken1, currToken);
                            //case "BracketEvaluate evaluated begin=..." expression part2 - end of bracketed expression:
                            //EX.	(3+5)*7
                            //		here concerned operator is +5)
                            //		$*7
                            int priorityRight = getPriority(currToken, operatorToken2);

                            // b decides whether currToken folds now: it must bind at least as
                            // tightly as both neighbours, that is priorityLeft 0 or 2 and
                            // priorityRight 0 or 1. Equal levels fold left to right: in 8-3-2 the
                            // first '-' sees (-, -) = 0 on its right and folds to 5-2.
                            bool b = false;
                            //case "BracketEvaluate evaluated begin=..." expression:
                            //EX.	+$*			- 1. status: (valueToken1=null,valueToken2!=null)
                            //EX.	+$			- 2. status: (valueToken1=null,valueToken2=null)
                            //EX.	$*			- 3. status: (valueToken1!=null,valueToken2!=null)
                            //EX.	$			- 4. status: (valueToken1!=null,valueToken2=null)
                            if (operatorToken1 == null && operatorToken2 != null)
                            {
                                // With nothing on the left, fold unless the right neighbour is
                                // tighter: in 3*4+5, (*, +) gives 1 and 3*4 folds; in 3+4*5, (+,
                                // *) gives 2 and + waits.
                                if (priorityRight == 0 || priorityRight == 1)
                                {
                                    b = true;
                                }
                            }
                            else if (operatorToken1 != null && operatorToken2 != null)
                            {
                                // An operator directly enclosed by '(' and ')' with no value to
                                // its left, as in (!TRUE), folds at once.
                                if ((operatorToken1.isOpenBracketOperator()) && (operatorToken2.isCloseBracketOperator()))
                                {
                                    b = true;
                                }
                                if (priorityLeft == 0 && priorityRight == 0)
                                {
                                    b = true;
                                }
                                else if (priorityLeft == 2 && priorityRight == 1)
                                {
                                    b = true;
                                }
                                else if (priorityLeft == 2 && priorityRight == 0)
                                {
                                    b = true;
                                }
                                else if (priorityLeft == 0 && priorityRight == 1)
                                {
                                    b = true;
                                }
                                else if (priorityLeft == 0 && priorityRight == 0)
                                {
                                    b = true;
                                }
                            }
                            else if (operatorToken1 != null && operatorToken2 == null)
                            {
                                // With nothing on the right, fold unless the left neighbour is
                                // tighter: in 1+2*3 the '*' sees (+, *) = 2 and 2*3 folds to 6.
                                if (priorityLeft == 0 || priorityLeft == 2)
                                {
                                    b = true;
                                }
                            }
                            else
                            {
                                // A lone operation with no other operator around it, as in 2+3,
                                // folds at once.
                                b = true;
                            }
                            if (b)
                            {
                                // '!' is unary: passing curr - 1 puts its operand at pos + 2
                                // inside mergeTokens, even when curr is 0 and pos becomes -1.
                                if (MyExtensions.equals(currToken.getOperator(), "!"))
                                {
                                    evaluateResult = mergeTokens(curr - 1);
                                }
                                else
                                {
                                    // A binary operator with no value anywhere to its left, as in
                                    // *3, cannot fold and is reported as a syntax error. Otherwise
                                    // the fold starts at that value's position, normally curr - 1.
                                    if (valueToken1Pos == null || valueToken1Pos.isNull())
                                    {
                                        throw new MyCalcException(MyUtil.fordit("Syntax error") + ":\n      " + oldExpStr);
                                    }
                                    else
                                    {
                                        evaluateResult = mergeTokens(valueToken1Pos.getInt());
                                    }
                                }
                                // An operation no rule understood, such as a bool added to a
                                // number, ends this pass. The outer loop then stops too once a
                                // pass changes nothing, and the leftover tokens raise the error
                                // below.
                                if (evaluateResult == 0)
                                {
                                    break;
                                }
                                else
                                {
                                    // After a fold, brackets are re-checked from just before the
                                    // new value, so a group now reduced to one value, like (8),
                                    // collapses before scanning goes on.
                                    curr--;
                                    do
                                    {
                                        evaluateResult = bracketEvaluate(curr);
                                        curr -= evaluateResult;
                                    } while (evaluateResult != 0);
                                }
                            }
                        }

                    }
                    // Moves on; after a fold this also undoes the extra step back taken above.
                    curr++;
                }
            } while (snakeCount != tokens.Count);

            // Success leaves exactly one token. Anything else, including an empty expression, is
            // printed token by token and raised as MyCalcException.
            if (tokens.Count != 1)
            {
                string errorStr = "";
                for (int i = 0; i < tokens.Count; i++)
                {
                    // Tokens print in their debug form with type markers.
                    errorStr += MyExtensions.toString(tokens.elementAt(i)) + " ";
                }
                MyUtil.println("An error occurred during the processing of the following expression:" + errorStr);
                throw new MyCalcException(getErrorOccurredString());
            }
            // The payload comes back as stored: an int for integral numbers, a double otherwise,
            // or a string, bool, DateTime, TimeSpan, set, map, null, or the text of a lone unknown
            // name. Because the list now holds only this token, a second call returns the same
            // value without recomputing.
            return ((Token)tokens.elementAt(0)).getObject();
        }

        /// <summary>
        /// Built from oldExpStr because the list no longer shows the original text; each fixed
        /// phrase goes through MyUtil.fordit.
        /// </summary>
        public string getErrorOccurredString()
        {
            return MyUtil.fordit("An error occurred during the processing of the following expression") + ":\n" +
                    "     " + MyUtil.fordit("Expression:") + " " + oldExpStr + "\n";
        }
        /**
         * Evaluate a bracketed expression beginning on the pos position.
         * If no brackets found it returns 0.
         * Otherwise it returns (index of the "(" token - pos).
         * The return value can be used as a jump in Snake count method.
         * @param pos Position of the begin of the expression. This can be the open bracket: "(" or the begin of the function call.
         * @return The size of the evaluation in tokens.
         */
        public int bracketEvaluate(int pos)
        {
            // result keeps the starting position. The return value result - pos is 0 when nothing
            // folded, and otherwise the distance back to the token just before the removed '('.
            int result = pos;
            Token beginToken = getToken(pos);
            int openBracketPos = -1;
            if (beginToken != null)
            {
                // A value directly after '(' also starts the check at that bracket, which is how
                // calculate reaches a group right after folding inside it.
                if (beginToken.isValue())
                {
                    //check if previous token is open bracket
                    Token tmpToken = getToken(pos - 1);
                    if (tmpToken != null && tmpToken.isOpenBracketOperator())
                    {
                        beginToken = tmpToken;
                        openBracketPos = pos - 1;
                    }
                    else
                    {
                        // Any other value leaves beginToken null, so nothing folds.
                        beginToken = null;
                    }
                }
                else if (beginToken.isOpenBracketOperator())
                {
                    openBracketPos = pos;
                }
            }
            // parameterCount stays -1 unless the tokens after '(' form exactly '(' [value (,
            // value)*] ')'; endPos then counts the tokens after '(' up to and including ')'. For
            // f(1,2) the tokens are f ( 1 , 2 ), giving 2 parameters and endPos 4.
            int parameterCount = -1;
            int endPos = 0;
            Token functionToken = null;
            Token param1 = null;
            Token param2 = null;
            Token param3 = null;
            Token[] @params = null;
            if (beginToken != null && beginToken.isOpenBracketOperator())
            {
                // A function token just before the '(' makes the group a call; otherwise it is
                // plain grouping.
                Token tmpToken = getToken(openBracketPos - 1);
                if (tmpToken != null && tmpToken.isFunction())
                {
                    functionToken = tmpToken;
                }
                int tmpParameterCount = 0;
                int tmpEndPos = 0;
                MyVector/*<Token>*/ tmpParamList = new MyVector/*<Token>*/();
                // Any operator, name or misplaced comma inside stops the scan with parameterCount
                // still -1, so a group like (3+5) waits until calculate has folded its contents.
                for (int i = openBracketPos + 1; i < tokens.Count; i++)
                {
                    Token prevToken = getToken(i - 1);
                    Token thisToken = getToken(i);
                    // Counts every token looked at, so on a ')' it holds the distance from '(' to
                    // ')'.
                    tmpEndPos++;
                    if (thisToken == null)
                    {
                        break;
                    }
                    if (thisToken.isCloseBracketOperator())
                    {
                        // ')' is accepted only after '(' or a value, so f(1,) is rejected while
                        // f() gives zero parameters.
                        if (prevToken == null || (!prevToken.isOpenBracketOperator() && !prevToken.isValue()))
                        {
                            break;
                        }
                        parameterCount = tmpParameterCount;
                        endPos = tmpEndPos;
                        break;
                    }
                    // Argument values are collected in order; they are already evaluated, since
                    // any operator inside would have stopped the scan.
                    if (thisToken.isValue())
                    {
                        if (prevToken == null)
                        {
                            break;
                        }
                        // A value must follow '(' or a comma, so two values side by side are
                        // rejected.
                        if (!prevToken.isOpenBracketOperator() && !prevToken.isComma())
                        {
                            break;
                        }
                        tmpParameterCount++;
                        tmpParamList.Add(thisToken);
                    }
                    else if (thisToken.isComma())
                    {
                        // A comma must follow a value, which rejects f(,1) and f(1,,2).
                        if (prevToken == null)
                        {
                            break;
                        }
                        if (!prevToken.isValue())
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                // A failed scan still gets an empty array, but parameterCount -1 keeps everything
                // below from running.
                if (parameterCount < 0)
                {
                    @params = new Token[0];
                }
                else
                {
                    // Sized by the count from the successful scan, which matches the number of
                    // collected values.
                    @params = new Token[parameterCount];
                }
                if (parameterCount > 0)
                {
                    for (int i = 0; i < tmpParamList.Count; i++)
                    {
                        @params[i] = (Token)tmpParamList[i];
                    }
                    if (parameterCount >= 1)
                    {
                        param1 = @params[0];
                    }
                    if (parameterCount >= 2)
                    {
                        param2 = @params[1];
                    }
                    if (parameterCount >= 3)
                    {
                        param3 = @params[2];
                    }
                }
            }
            // Only a well-formed group reaches this point; otherwise the list stays untouched and
            // 0 is returned.
            if (parameterCount != -1)
            {
                if (functionToken != null && functionToken.isFunction())
                {
                    // Names match without regard to case because they are upper-cased; the same
                    // upper-cased name is passed to myCalcFunctions.
                    String function = MyExtensions.toUpperCase(functionToken.getFunction());
                    MyCalcResult calcResult = new MyCalcResult();
                    // calcResult is loaded from the first argument by type, so the built-ins below
                    // read newNumber, newString, newDate or newBoolean as their input and
                    // overwrite them as output. A NULL first argument is not loaded.
                    if (parameterCount != 0 && !param1.isNull())
                    {
                        if (param1.isNumber())
                        {
                            // Numbers are handled as double in the function table whatever the
                            // token held.
                            calcResult.newNumber = (double)param1.getNumber();
                        }
                        else if (param1.isString())
                        {
                            calcResult.newString = param1.getString();
                        }
                        else if (param1.isDate())
                        {
                            calcResult.newDate = param1.getDate();
                        }
                        else if (param1.isTimestamp())
                        {
                            calcResult.newTimestamp = param1.getTimestamp();
                        }
                        else if (param1.isbool())
                        {
                            calcResult.newBoolean = param1.getbool();
                        }
                    }
                    // known starts true and each unmatched name or argument shape sets it false;
                    // with enableInternalFunctionToken off every call goes to myCalcFunctions.
                    calcResult.known = true;
                    if (!enableInternalFunctionToken)
                    {
                        calcResult.known = false;
                    }
                    else if (parameterCount == 0)
                    {
                        if (MyExtensions.equals(function, "RANDOM"))
                        {
                            // A new Random is created for each call; NextDouble gives a value in
                            // [0, 1).
                            Random rand = new Random();
                            calcResult.newNumber = rand.NextDouble();
                        }
                        else if (MyExtensions.equals(function, "COUNT"))
                        {
                            // Row count of parentDataStore, or 0 when no data store is bound.
                            calcResult.newNumber = 0.0;
                            if (parentDataStore != null)
                            {
                                calcResult.newNumber = parentDataStore.getRowCount();
                            }
                        }
                        else
                        {
                            // Unmatched zero-argument names fall to the hook.
                            calcResult.known = false;
                        }
                    }
                    else if (parameterCount == 1)
                    {
                        // Math functions work on the loaded double: angles are in radians and LOG
                        // is the natural logarithm. A whole-number result such as SQRT(16) = 4
                        // later becomes an int token.
                        if (param1.isNumber())
                        {
                            if (MyExtensions.equals(function , "SQRT"))
                            {
                                calcResult.newNumber = Math.Sqrt(calcResult.newNumber);
                            }
                            else if (MyExtensions.equals(function,"SIN"))
                            {
                                calcResult.newNumber = Math.Sin(calcResult.newNumber);
                            }
                            else if (MyExtensions.equals(function , "COS"))
                            {
                                calcResult.newNumber = Math.Cos(calcResult.newNumber);
                            }
                            else if (MyExtensions.equals(function , "TAN"))
                            {
                                calcResult.newNumber = Math.Tan(calcResult.newNumber);
                            }
                            else if (MyExtensions.equals(function , "ASIN"))
                            {
                                calcResult.newNumber = Math.Asin(calcResult.newNumber);
                            }
                            else if (MyExtensions.equals(function , "ACOS"))
                            {
                                calcResult.newNumber = Math.Acos(calcResult.newNumber);
                            }
                            else if (MyExtensions.equals(function,"ATAN"))
                            {
                                calcResult.newNumber = Math.Atan(calcResult.newNumber);
                            }
                            else if (MyExtensions.equals(function , "EXP"))
                            {
                                calcResult.newNumber = Math.Exp(calcResult.newNumber);
                            }
                            else if (MyExtensions.equals(function , "LOG"))
                            {
                                calcResult.newNumber = Math.Log(calcResult.newNumber);
                            }
                            else if (MyExtensions.equals(function , "CEIL"))
                            {
                                calcResult.newNumber = Math.Ceiling(calcResult.newNumber);
                            }
                            else if (MyExtensions.equals(function , "FLOOR"))
                            {
                                calcResult.newNumber = Math.Floor(calcResult.newNumber);
                            }
                            else if (MyExtensions.equals(function , "RINT"))
                            {
                                // RINT rounds halves away from zero, while ROUND uses Math.Round's
                                // default of rounding halves to even: RINT(2.5) gives 3 and
                                // ROUND(2.5) gives 2.
                                calcResult.newNumber = Math.Round(calcResult.newNumber, MidpointRounding.AwayFromZero);
                            }
                            else if (MyExtensions.equals(function , "ROUND"))
                            {
                                calcResult.newNumber = Math.Round(calcResult.newNumber);
                            }
                            else if (MyExtensions.equals(function,"ABS"))
                            {
                                calcResult.newNumber = Math.Abs(calcResult.newNumber);
                            }
                            else if (MyExtensions.equals(function , "TOSTRING") || MyExtensions.equals(function , "STRING"))
                            {
                                // Uses the decimal form of the argument rather than the loaded
                                // double.
                                calcResult.newString = MyExtensions.toString(param1.getNumber());
                                calcResult.resultIsString = true;
                            }
                            else if (MyExtensions.equals(function , "CHAR") || MyExtensions.equals(function , "CHARACTER"))
                            {
                                // The number is truncated to an int and then taken as one UTF-16
                                // code unit.
                                char chrKar = ((char)((int)param1.getNumber()));
                                calcResult.newString = "" + chrKar;
                                calcResult.resultIsString = true;
                            }
                            else
                            {
                                // A number argument with any other name falls to the hook.
                                calcResult.known = false;
                            }
                        }
                        else if (param1.isString())
                        {
                            if (MyExtensions.equals(function , "LEN"))
                            {
                                // LEN and LENGTH both count UTF-16 code units of the loaded
                                // string.
                                calcResult.newNumber = (double)calcResult.newString.Length;
                            }
                            else if (MyExtensions.equals(function , "LENGTH"))
                            {
                                calcResult.newNumber = (double)calcResult.newString.Length;
                            }
                            else if (MyExtensions.equals(function , "UPPER") || MyExtensions.equals(function , "TOUPPERCASE"))
                            {
                                calcResult.newString = MyExtensions.toUpperCase(calcResult.newString);
                                calcResult.resultIsString = true;
                            }
                            else if (MyExtensions.equals(function , "LOWER") || MyExtensions.equals(function , "TOLOWERCASE"))
                            {
                                // Lower-casing uses string.ToLower with the current culture.
                                calcResult.newString = calcResult.newString.ToLower();
                                calcResult.resultIsString = true;
                            }
                            else if (MyExtensions.equals(function , "TRIM") || MyExtensions.equals(function , "ALLTRIM"))
                            {
                                // Trim removes leading and trailing whitespace only.
                                calcResult.newString = calcResult.newString.Trim();
                                calcResult.resultIsString = true;
                            }
                            else if (MyExtensions.equals(function , "INT") || MyExtensions.equals(function , "TOINT"))
                            {
                                calcResult.newNumber = MyUtilBase.stringToInt(calcResult.newString);
                            }
                            else if (MyExtensions.equals(function , "DOUBLE") || MyExtensions.equals(function , "TODOUBLE") || MyExtensions.equals(function , "DEC"))
                            {
                                calcResult.newNumber = MyUtilBase.stringToDouble(calcResult.newString);
                            }
                            else if (MyExtensions.equals(function , "DATE") || MyExtensions.equals(function , "TODATE") || MyExtensions.equals(function , "TO_DATE"))
                            {
                                // DateTime.Parse uses the current culture and throws
                                // FormatException on text it cannot read.
                                calcResult.newDate = DateTime.Parse(calcResult.newString);
                                calcResult.resultIsDate = true;
                            }
                            else if (MyExtensions.equals(function , "DATETIME") || MyExtensions.equals(function , "TODATETIME") || MyExtensions.equals(function , "TO_DATETIME") || MyExtensions.equals(function , "TIMESTAMP") || MyExtensions.equals(function , "TOTIMESTAMP") || MyExtensions.equals(function , "TO_TIMESTAMP"))
                            {
                                // All six timestamp names parse the text as a TimeSpan, such as
                                // 01:30:00, not as a calendar date.
                                calcResult.newTimestamp = TimeSpan.Parse(calcResult.newString);
                                calcResult.resultIsTimestamp = true;
                            }


                            else if (MyExtensions.equals(function , "SUM") || MyExtensions.equals(function , "AVG"))
                            {
                                // The argument is itself an expression, evaluated once for each
                                // row of parentDataStore by a child MyCalc bound to that row, so a
                                // data store must be set. Only int results are added; a null
                                // result adds nothing but still counts for AVG, and any other type
                                // throws. Rows giving 2, null and 4 produce SUM 6 and AVG 2.
                                MyCalc tmpMyCalc = new MyCalc(this, true);
                                String str = calcResult.newString;
                                decimal rowValue;
                                double result2 = 0.0;
                                int count = 0;
                                for (int i = 0; i < parentDataStore.getRowCount(); i++)
                                {
                                    tmpMyCalc.setExpression(str, i);
                                    // Each row gets a fresh setExpression, since calculate
                                    // consumes the child's token list.
                                    object tmpObj = tmpMyCalc.calculate();
                                    if (tmpObj != null)
                                    {
                                        // A double row result, such as 2.5, is not accepted here,
                                        // while a whole-number result arrives as an int.
                                        if (tmpObj is int)
                                        {
                                            rowValue = (decimal)((int)tmpObj);
                                            result2 += (double)rowValue;
                                        }
                                        else
                                        {
                                            throw new MyCalcException(MyUtil.fordit("This is not a numeric expression") + ":\n   " + str + "\n" + MyUtil.fordit("Result:") + tmpObj + "\n" + MyUtil.fordit("Type:") + tmpObj.GetType());
                                        }
                                    }
                                    // Counted for every row, null results included, which sets the
                                    // AVG divisor.
                                    count++;
                                }
                                tmpMyCalc = null;
                                // AVG over zero rows gives 0 instead of dividing.
                                if (MyExtensions.equals(function , "SUM"))
                                {
                                    calcResult.newNumber = result2;
                                }
                                else if (MyExtensions.equals(function , "AVG"))
                                {
                                    if (count == 0)
                                    {
                                        calcResult.newNumber = 0.0;
                                    }
                                    else
                                    {
                                        calcResult.newNumber = result2 / (double)count;
                                    }
                                }
                            }
                            else if (MyExtensions.equals(function , "MAX") || MyExtensions.equals(function , "MIN"))
                            {
                                // Keeps the first non-null row value and replaces it only when
                                // MyUtilBase.compare finds a strictly larger (MAX) or smaller
                                // (MIN) one, so ties keep the earliest row.
                                MyCalc tmpMyCalc = new MyCalc(this, true);
                                String str = calcResult.newString;
                                Object extremeValue = null;
                                for (int i = 0; i < parentDataStore.getRowCount(); i++)
                                {
                                    tmpMyCalc.setExpression(str, i);
                                    Object tmpObj = tmpMyCalc.calculate();
                                    if (tmpObj != null)
                                    {
                                        if (extremeValue == null)
                                        {
                                            extremeValue = tmpObj;
                                        }
                                        else
                                        {
                                            // Compares the new row value against the current
                                            // extreme; null row values never reach this point.
                                            int compareResult = MyUtilBase.compare(tmpObj, extremeValue);
                                            if (MyExtensions.equals(function , "MAX"))
                                            {
                                                if (compareResult > 0)
                                                {
                                                    extremeValue = tmpObj;
                                                }
                                            }
                                            else if (MyExtensions.equals(function , "MIN"))
                                            {
                                                if (compareResult < 0)
                                                {
                                                    extremeValue = tmpObj;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (extremeValue != null)
                                {
                                    // The result token's type follows the winning value; types not
                                    // listed here come back as their string form.
                                    if (extremeValue is decimal)
                                    {
                                        calcResult.newNumber = (double)(decimal)extremeValue;
                                    }
                                    else if (extremeValue is bool)
                                    {
                                        calcResult.newBoolean = (bool)extremeValue;
                                        calcResult.resultIsBoolean = true;
                                    }
                                    else if (extremeValue is DateTime)
                                    {
                                        calcResult.newDate = (DateTime)extremeValue;
                                        calcResult.resultIsDate = true;
                                    }
                                    else if (extremeValue is TimeSpan)
                                    {
                                        calcResult.newTimestamp = (TimeSpan)extremeValue;
                                        calcResult.resultIsTimestamp = true;
                                    }
                                    else
                                    {
                                        calcResult.newString = MyExtensions.toString(extremeValue);
                                        calcResult.resultIsString = true;
                                    }
                                }
                            }



                            else if (MyExtensions.equals(function , "NEXT") || MyExtensions.equals(function , "PREV") || MyExtensions.equals(function , "PREVIOUS"))
                            {
                                // The argument names a column, and the value comes from the row
                                // after or before parentDataStoreRow. Past either end a default by
                                // column type is used: "" for S, 0 for N, a null timestamp for D.
                                // An unknown column or an unlisted type leaves the call unknown.
                                int columnNumberToQuery = -1;
                                if (parentDataStore != null)
                                {
                                    columnNumberToQuery = parentDataStore.getColumnNumber(calcResult.newString);
                                }
                                if (columnNumberToQuery != -1)
                                {
                                    // Starts from the row this calculator was bound to by
                                    // setExpression.
                                    int rowNumberToQuery = this.parentDataStoreRow;
                                    if (MyExtensions.equals(function , "NEXT"))
                                    {
                                        rowNumberToQuery++;
                                    }
                                    else
                                    {
                                        rowNumberToQuery--;
                                    }
                                    // Reduces the column's database type to the short codes tested
                                    // below.
                                    String columnTypeCh = MyDataStoreBase.getShortColumnType(parentDataStore.getColumnDbType(columnNumberToQuery));
                                    if (rowNumberToQuery < 0 || rowNumberToQuery >= parentDataStore.getRowCount())
                                    {
                                        if ("S".Equals(columnTypeCh))
                                        {
                                            calcResult.newString = "";
                                            calcResult.resultIsString = true;
                                        }
                                        else if ("N".Equals(columnTypeCh))
                                        {
                                            calcResult.newNumber = 0.0;
                                        }
                                        else if ("D".Equals(columnTypeCh))
                                        {
                                            calcResult.newTimestamp = null;
                                            calcResult.resultIsTimestamp = true;
                                        }
                                        else
                                        {
                                            calcResult.known = false;
                                        }
                                    }
                                    else
                                    {
                                        // Inside the range the stored value is read and converted
                                        // by the same column type.
                                        object newValue = parentDataStore.getValueAt(rowNumberToQuery, columnNumberToQuery);
                                        if ("S".Equals(columnTypeCh))
                                        {
                                            calcResult.newString = "" + newValue;
                                            calcResult.resultIsString = true;
                                        }
                                        else if ("N".Equals(columnTypeCh))
                                        {
                                            calcResult.newNumber = (double)newValue;
                                        }
                                        else if ("D".Equals(columnTypeCh))
                                        {
                                            calcResult.newTimestamp = (TimeSpan)newValue;
                                            calcResult.resultIsTimestamp = true;
                                        }
                                        else
                                        {
                                            calcResult.known = false;
                                        }
                                    }
                                }
                                else
                                {
                                    calcResult.known = false;
                                }
                            }
                            else
                            {
                                calcResult.known = false;
                            }
                        }
                        else if (param1.isDate())
                        {
                            // Date parts come from the loaded DateTime.
                            if (MyExtensions.equals(function , "YEAR"))
                            {
                                calcResult.newNumber = (double)calcResult.newDate.Year;
                            }
                            else if (MyExtensions.equals(function , "MONTH"))
                            {
                                calcResult.newNumber = (double)calcResult.newDate.Month;
                            }
                            else if (MyExtensions.equals(function , "DAY"))
                            {
                                calcResult.newNumber = (double)calcResult.newDate.Day;
                            }
                            else if (MyExtensions.equals(function , "HOURS"))
                            {
                                calcResult.newNumber = (double)calcResult.newDate.Hour;
                            }
                            else if (MyExtensions.equals(function , "MINUTES"))
                            {
                                calcResult.newNumber = (double)calcResult.newDate.Minute;
                            }
                            else if (MyExtensions.equals(function , "SECONDS"))
                            {
                                calcResult.newNumber = (double)calcResult.newDate.Second;
                            }
                            else if (MyExtensions.equals(function , "TIME"))
                            {
                                // TIME returns the DateTime's Ticks count as a number.
                                calcResult.newNumber = (double)(calcResult.newDate.Ticks);
                            }
                            else if (MyExtensions.equals(function , "TOSTRING") || MyExtensions.equals(function , "STRING"))
                            {
                                // Formats from the token itself rather than the loaded copy; both
                                // hold the same date.
                                calcResult.newString = MyExtensions.toString(param1.getDate());
                                calcResult.resultIsString = true;
                            }
                            else
                            {
                                calcResult.known = false;
                            }
                        }
                        else
                        {
                            calcResult.known = false;
                        }
                    }
                    else if (parameterCount == 2)
                    {
                        if (param1.isString() && param2.isString())
                        {
                            // INDEXOF, CHARINDEX and POS are synonyms that search the second
                            // string inside the first.
                            if (MyExtensions.equals(function , "INDEXOF") || MyExtensions.equals(function , "CHARINDEX") || MyExtensions.equals(function , "POS"))
                            {
                                calcResult.newNumber = MyExtensions.indexOf(calcResult.newString, param2.getString());
                            }
                            else if (MyExtensions.equals(function , "LASTINDEXOF"))
                            {
                                // string.LastIndexOf with a string argument compares using the
                                // current culture.
                                calcResult.newNumber = (double)calcResult.newString.LastIndexOf(param2.getString());
                            }
                            else if (MyExtensions.equals(function , "SUMWHERE") || MyExtensions.equals(function , "AVGWHERE"))
                            {
                                // Uses two child calculators. The second argument is a condition
                                // evaluated per row, with null read as false and any non-bool
                                // skipping the row. For rows where it is true, the first argument
                                // is evaluated and summed under the SUM rules. AVGWHERE divides by
                                // the number of matching rows, or gives 0 when none match.
                                MyCalc tmpMyCalcCalc = new MyCalc(this, true);
                                MyCalc tmpMyCalcWhere = new MyCalc(this, true);
                                String calcStr = calcResult.newString;
                                String whereStr = param2.getString();
                                decimal rowValue;
                                double result2 = 0.0;
                                int count = 0;
                                for (int i = 0; i < parentDataStore.getRowCount(); i++)
                                {
                                    tmpMyCalcWhere.setExpression(whereStr, i);
                                    object tmpObj = tmpMyCalcWhere.calculate();
                                    // A null condition is read as false, so rows where the
                                    // condition cannot be decided are left out.
                                    if (tmpObj == null)
                                    {
                                        tmpObj = false;
                                    }
                                    // The condition must produce an actual true bool; anything
                                    // else skips the row.
                                    if ((tmpObj is bool) && (bool)tmpObj)
                                    {
                                        tmpMyCalcCalc.setExpression(calcStr, i);
                                        tmpObj = tmpMyCalcCalc.calculate();
                                        if (tmpObj != null)
                                        {
                                            if (tmpObj is int)
                                            {
                                                rowValue = (decimal)((int)tmpObj);
                                                result2 += (double)rowValue;
                                            }
                                            else
                                            {
                                                throw new MyCalcException(MyUtil.fordit("This is not a numeric expression") + ":\n   " + calcStr + "\n" + MyUtil.fordit("Result:") + tmpObj + "\n" + MyUtil.fordit("Type:") + tmpObj.GetType());
                                            }
                                        }
                                        // Counts matching rows only, even when their value was
                                        // null.
                                        count++;
                                    }
                                }
                                tmpMyCalcCalc = null;
                                tmpMyCalcWhere = null;
                                if (MyExtensions.equals(function , "SUMWHERE"))
                                {
                                    calcResult.newNumber = result2;
                                }
                                else if (MyExtensions.equals(function , "AVGWHERE"))
                                {
                                    if (count == 0)
                                    {
                                        calcResult.newNumber = 0.0;
                                    }
                                    else
                                    {
                                        calcResult.newNumber = result2 / (double)count;
                                    }
                                }
                            }
                            else if (MyExtensions.equals(function , "COUNTRANGE"))
                            {
                                calcResult.newNumber = 0.0;

                                if (parentDataStore != null)
                                {
                                    int fromRow = (int)param1.getNumber();
                                    if (fromRow < 0)
                                    {
                                        fromRow = 0;
                                    }
                                    int toRow = (int)param2.getNumber();
                                    if (toRow > parentDataStore.getRowCount() - 1)
                                    {
                                        toRow = parentDataStore.getRowCount() - 1;
                                    }
                                    rangeCalc(function, "", fromRow, toRow, calcResult);
                                }
                            }
                            else
                            {
                                calcResult.known = false;
                            }
                        }
                        else if (param1.isNumber() && param2.isNumber())
                        {
                            // Second argument is the number of decimal places, passed to
                            // MyUtilBase.round after truncation to int.
                            if (MyExtensions.equals(function , "ROUND"))
                            {
                                calcResult.newNumber = MyUtilBase.round(calcResult.newNumber, (int)param2.getNumber());
                            }
                            else if (MyExtensions.equals(function , "COUNTRANGE"))
                            {
                                // Clamps the row range to the data store, from at least 0 to at
                                // most the last row, before counting; with 10 rows, COUNTRANGE(-3,
                                // 100) counts rows 0 to 9 and gives 10.
                                calcResult.newNumber = 0.0;
                                if (parentDataStore != null)
                                {
                                    int fromRow = Math.Max((int)param1.getNumber(), 0);
                                    int toRow = Math.Min((int)param2.getNumber(), parentDataStore.getRowCount() - 1);
                                    rangeCalc(function, "", fromRow, toRow, calcResult);
                                }
                            }
                            else
                            {
                                calcResult.known = false;
                            }
                        }
                        else if (param1.isString() && param2.isNumber())
                        {
                            // LEFT and RIGHT take a character count, truncated to int, and go
                            // through the MyUtilBase helpers.
                            if (MyExtensions.equals(function , "LEFT"))
                            {
                                calcResult.newString = MyUtilBase.left(calcResult.newString, (int)param2.getNumber());
                                calcResult.resultIsString = true;
                            }
                            else if (MyExtensions.equals(function , "RIGHT"))
                            {
                                calcResult.newString = MyUtilBase.right(calcResult.newString, (int)param2.getNumber());
                                calcResult.resultIsString = true;
                            }
                            else
                            {
                                calcResult.known = false;
                            }
                        }
                        else
                        {
                            calcResult.known = false;
                        }
                    }
                    else if (parameterCount == 3)
                    {
                        if (param1.isString() && param2.isNumber() && param3.isNumber())
                        {
                            // MID takes a start and a length and turns them into an end index:
                            // start 1 and length 3 give substring(1, 4). SUBSTRING takes the start
                            // and end index directly.
                            if (MyExtensions.equals(function , "MID"))
                            {
                                calcResult.newString = MyExtensions.substring(calcResult.newString, (int)param2.getNumber(), (int)param2.getNumber() + (int)param3.getNumber());
                                calcResult.resultIsString = true;
                            }
                            else if (MyExtensions.equals(function , "SUBSTRING"))
                            {
                                calcResult.newString = MyExtensions.substring(calcResult.newString, (int)param2.getNumber(), (int)param3.getNumber());
                                calcResult.resultIsString = true;
                            }
                            else if (MyExtensions.equals(function , "SUMRANGE") || MyExtensions.equals(function , "AVGRANGE"))
                            {
                                // The range is clamped the same way as COUNTRANGE, then rangeCalc
                                // evaluates the first argument on each row.
                                int fromRow = (int)param2.getNumber();
                                if (fromRow < 0)
                                {
                                    fromRow = 0;
                                }
                                int toRow = (int)param3.getNumber();
                                if (toRow > parentDataStore.getRowCount() - 1)
                                {
                                    toRow = parentDataStore.getRowCount() - 1;
                                }
                                rangeCalc(function, calcResult.newString, fromRow, toRow, calcResult);
                            }
                            else
                            {
                                calcResult.known = false;
                            }
                        }
                        else if (param1.isString() && param2.isString() && param3.isString())
                        {
                            // REPLACEFIRST changes only the first occurrence, through replaceFirst
                            // below.
                            if (MyExtensions.equals(function , "REPLACEFIRST"))
                            {
                                calcResult.newString = replaceFirst(calcResult.newString, param2.getString(), param3.getString());
                                calcResult.resultIsString = true;
                            }
                            else if (MyExtensions.equals(function , "REPLACEALL"))
                            {
                                // string.Replace changes every occurrence, using ordinal
                                // comparison.
                                calcResult.newString = calcResult.newString.Replace(param2.getString(), param3.getString());
                                calcResult.resultIsString = true;
                            }
                            else
                            {
                                calcResult.known = false;
                            }
                        }
                        else if (param1.isbool() && param2.isNumber() && param3.isNumber())
                        {
                            // IF needs both branch values to have one of the type pairs listed in
                            // these branches. The branches are already evaluated values and the
                            // condition only picks one, so mixed types such as IF(cond, 1, 'a')
                            // fall through as unknown.
                            if (MyExtensions.equals(function , "IF"))
                            {
                                if (calcResult.newBoolean)
                                {
                                    calcResult.newNumber = (double)param2.getNumber();
                                }
                                else
                                {
                                    calcResult.newNumber = (double)param3.getNumber();
                                }
                            }
                            else
                            {
                                calcResult.known = false;
                            }
                        }
                        else if (param1.isbool() && param2.isString() && param3.isString())
                        {
                            if (MyExtensions.equals(function , "IF"))
                            {
                                if (calcResult.newBoolean)
                                {
                                    calcResult.newString = param2.getString();
                                }
                                else
                                {
                                    calcResult.newString = param3.getString();
                                }
                                calcResult.resultIsString = true;
                            }
                            else
                            {
                                calcResult.known = false;
                            }
                        }
                        else if (param1.isbool() && param2.isDate() && param3.isDate())
                        {
                            if (MyExtensions.equals(function , "IF"))
                            {
                                if (calcResult.newBoolean)
                                {
                                    calcResult.newDate = param2.getDate();
                                }
                                else
                                {
                                    calcResult.newDate = param3.getDate();
                                }
                                calcResult.resultIsDate = true;
                            }
                            else
                            {
                                calcResult.known = false;
                            }
                        }
                        else if (param1.isbool() && param2.isTimestamp() && param3.isTimestamp())
                        {
                            if (MyExtensions.equals(function , "IF"))
                            {
                                if (calcResult.newBoolean)
                                {
                                    calcResult.newTimestamp = param2.getTimestamp();
                                }
                                else
                                {
                                    calcResult.newTimestamp = param3.getTimestamp();
                                }
                                calcResult.resultIsTimestamp = true;
                            }
                            else
                            {
                                calcResult.known = false;
                            }
                        }
                        else if (param1.isbool() && param2.isbool() && param3.isbool())
                        {
                            if (MyExtensions.equals(function , "IF"))
                            {
                                if (calcResult.newBoolean)
                                {
                                    calcResult.newBoolean = param2.getbool();
                                }
                                else
                                {
                                    calcResult.newBoolean = param3.getbool();
                                }
                                calcResult.resultIsBoolean = true;
                            }
                            else
                            {
                                calcResult.known = false;
                            }
                        }
                        else
                        {
                            calcResult.known = false;
                        }
                    }
                    // Only names and argument shapes the built-in table did not match reach the
                    // hook.
                    if (!calcResult.known && myCalcFunctions != null)
                    {
                        myCalcFunctions.evaluateFunction(this, function, parameterCount, @params, calcResult);
                    }
                    // On success the call's '(' and everything up to ')' are removed, and the
                    // result token overwrites the function name at openBracketPos - 1.
                    if (calcResult.known)
                    {
                        // Removing at openBracketPos + 1 repeatedly works because each removal
                        // shifts the next token into that index.
                        for (int i = 1; i <= endPos; i++)
                        {
                            tokens.removeElementAt(openBracketPos + 1);
                        }
                        tokens.removeElementAt(openBracketPos);
                        // The result sits where the name was, and calculate steps back to this
                        // index.
                        pos = openBracketPos - 1;
                        Token newToken = new Token();
                        // The null flags win over the result type flags; with no type flag set the
                        // result is numeric.
                        if (calcResult.newNumberIsNull)
                        {
                            newToken.setNumber(null);
                        }
                        else if (calcResult.newBooleanIsNull)
                        {
                            newToken.setbool(null);
                        }
                        else if (calcResult.resultIsString)
                        {
                            newToken.setString(calcResult.newString);
                        }
                        else if (calcResult.resultIsDate)
                        {
                            newToken.setDate(calcResult.newDate);
                        }
                        else if (calcResult.resultIsTimestamp)
                        {
                            newToken.setTimestamp(calcResult.newTimestamp);
                        }
                        else if (calcResult.resultIsBoolean)
                        {
                            newToken.setbool(calcResult.newBoolean);
                        }
                        else if (calcResult.resultIsHashSet)
                        {
                            newToken.setHashSet(calcResult.newHashSet);
                        }
                        else if (calcResult.resultIsHashMap)
                        {
                            newToken.setHashMap(calcResult.newHashMap);
                        }
                        else
                        {
                            // Integral results are stored as int and others as double; the
                            // aggregate functions add only int row results, so a row value of 2.0
                            // counts while 2.5 makes them throw.
                            if (isintDouble(calcResult.newNumber))
                            {
                                newToken.setNumber((int)calcResult.newNumber);
                            }
                            else
                            {
                                newToken.setNumber(calcResult.newNumber);
                            }
                        }
                        tokens.setElementAt(newToken, openBracketPos - 1);
                    }
                }
                else
                {
                    // Plain grouping without a function: () vanishes entirely, and a single value
                    // (v) becomes v by removing the ')' and then the '('.
                    if (parameterCount == 0)
                    {
                        tokens.removeElementAt(openBracketPos + 1);
                        tokens.removeElementAt(openBracketPos);
                    }
                    else
                    {
                        tokens.removeElementAt(openBracketPos + 2);
                        tokens.removeElementAt(openBracketPos);
                    }
                    // Points one before the group, so calculate's step back lands just before the
                    // value left behind.
                    pos = openBracketPos - 1;
                }
            }
            // 0 when nothing folded, because pos is unchanged in that case.
            return result - pos;
        }
        /**
         * Count, sum or average an expression over a range of rows of the parent data store.
         * @param function COUNTRANGE, SUMRANGE or AVGRANGE
         */
        public void rangeCalc(String function, String expStr, int from, int to, MyCalcResult calcResult)
        {
            // COUNTRANGE needs no evaluation and gives to - from + 1, so rows 2 to 5 count as 4.
            // The other two evaluate expStr on each row from to to inclusive through a child
            // MyCalc, with the SUM rules: ints are added, nulls are skipped but counted, anything
            // else throws.
            calcResult.known = true;
            if (MyExtensions.equals(function,"COUNTRANGE"))
            {
                calcResult.newNumber = to - from + 1;
                return;
            }
            MyCalc tmpMyCalc = new MyCalc(this, true);
            decimal result;
            double result2 = 0.0;
            int count = 0;
            for (int i = from; i <= to; i++)
            {
                tmpMyCalc.setExpression(expStr, i);
                object tmpObj = tmpMyCalc.calculate();
                if (tmpObj != null)
                {
                    if (tmpObj is int)
                    {
                        result = (decimal)((int)tmpObj);
                        result2 += (double)result;
                    }
                    else
                    {
                        throw new MyCalcException(MyUtil.fordit("This is not a numeric expression") + ":\n   " + expStr + "\n" + MyUtil.fordit("Result:") + tmpObj + "\n" + MyUtil.fordit("Type:") + tmpObj.GetType());
                    }
                }
                // Counts every visited row, so AVGRANGE divides by the size of the range, null
                // rows included, and gives 0 when the range is empty.
                count++;
            }
            tmpMyCalc = null;
            if (MyExtensions.equals(function , "SUMRANGE"))
            {
                calcResult.newNumber = result2;
            }
            else if (MyExtensions.equals(function , "AVGRANGE"))
            {
                if (count == 0)
                {
                    calcResult.newNumber = 0.0;
                }
                else
                {
                    calcResult.newNumber = result2 / (double)count;
                }
            }
        }
        /**
         * Merge Tokens togerther 
         * @param pos Position of the first token of the operation
         */
        public int mergeTokens(int pos)
        {
            // Folds the operation whose left operand is at pos: token1 at pos, the operator at pos
            // + 1, token2 at pos + 2. Returns 1 when the list was rewritten and 0 when no rule
            // applied, leaving the list untouched. deletionSize is how many tokens the operation
            // spans: 3 when binary, 2 for '!', whose pos is the slot before the operator.
            int deletionSize = 3;
            Token token1 = getToken(pos);
            Token operatorToken = getToken(pos + 1);
            Token token2 = getToken(pos + 2);

            string operator1 = operatorToken.getOperator();
            MyCalcResult calcResult = new MyCalcResult();

            // Operators listed in operatorsStr take the arithmetic and logic path; multi-character
            // and relational symbols take the comparison path further down.
            if (isThisStringAnOperator(operator1))
            {
                // The hook sees the operation first; if it sets known, the built-in rules are
                // skipped and its result is used.
                if (myCalcMerge != null)
                {
                    myCalcMerge.evaluateMerge(this, token1, operatorToken, token2, calcResult);
                }
                if (!calcResult.known)
                {
                    calcResult.known = true;

                    if (MyExtensions.equals(operator1,"!"))
                    {
                        deletionSize = 2;
                    }
                    // Unary '!' reads only token2: bools are negated, and sets or maps are passed
                    // to their not method; other operand types leave the operation unknown.
                    if (deletionSize == 2)
                    {
                        if (token2 == null)
                        {
                            calcResult.known = false;
                        }
                        else if (token2.isbool())
                        {
                            calcResult.resultIsBoolean = true;
                            bool b = token2.getbool();
                            if (MyExtensions.equals(operator1 , "!"))
                            {
                                calcResult.newBoolean = !b;
                            }
                            else
                            {
                                calcResult.known = false;
                            }
                        }
                        else if (token2.isHashSet())
                        {
                            calcResult.resultIsHashSet = true;
                            MyHashSet<Object> hashSet = null;
                            if (token2.isHashSet())
                            {
                                hashSet = token2.getHashSet();
                            }
                            if (MyExtensions.equals(operator1 , "!"))
                            {
                                calcResult.newHashSet = hashSet.not();
                            }
                            else
                            {
                                calcResult.known = false;
                            }
                        }
                        else if (token2.isHashMap())
                        {
                            calcResult.resultIsHashMap = true;
                            MyHashMap<Object, Object> hashMap = null;
                            if (token2.isHashMap())
                            {
                                hashMap = token2.getHashMap();
                            }
                            if (MyExtensions.equals(operator1 , "!"))
                            {
                                calcResult.newHashMap = hashMap.not();
                            }
                            else
                            {
                                calcResult.known = false;
                            }
                        }
                        else
                        {
                            calcResult.known = false;
                        }
                    }
                    else
                    {
                        // NULL on either side makes the result NULL before any type check, so NULL
                        // + 'a' and NULL & TRUE both give a null number token.
                        if (token1.isNull() || (token2 != null && token2.isNull()))
                        {
                            calcResult.newNumberIsNull = true;
                        }
                        else
                        {
                            if (token2 == null)
                            {
                                calcResult.known = false;
                            }
                            else if (token1.isbool() && token2.isbool())
                            {
                                calcResult.resultIsBoolean = true;
                                bool b1 = false;
                                bool b2 = false;
                                b1 = token1.getbool();
                                b2 = token2.getbool();
                                // & and | here evaluate both operands, since both are already
                                // values.
                                if (MyExtensions.equals(operator1 , "&"))
                                {
                                    calcResult.newBoolean = b1 && b2;
                                }
                                else if (MyExtensions.equals(operator1 , "|"))
                                {
                                    calcResult.newBoolean = b1 || b2;
                                }
                                else
                                {
                                    calcResult.known = false;
                                }
                            }
                            else if (token1.isNumber() && token2.isNumber())
                            {
                                // Both numbers go through decimal to double, so int and double mix
                                // freely; 6/3 comes back as the int 2 and 7/2 as the double 3.5.
                                // Division by zero follows double rules and yields infinity or NaN
                                // instead of throwing.
                                double i1 = (double)token1.getNumber();
                                double i2 = (double)token2.getNumber();
                                if (MyExtensions.equals(operator1 , "*"))
                                {
                                    calcResult.newNumber = i1 * i2;
                                }
                                else if (MyExtensions.equals(operator1 , "/"))
                                {
                                    calcResult.newNumber = i1 / i2;
                                }
                                else if (MyExtensions.equals(operator1 , "+"))
                                {
                                    calcResult.newNumber = i1 + i2;
                                }
                                else if (MyExtensions.equals(operator1 , "-"))
                                {
                                    calcResult.newNumber = i1 - i2;
                                }
                                else
                                {
                                    calcResult.known = false;
                                }
                            }
                            else if (token1.isString() && token2.isString())
                            {
                                // Two strings support only '+', which concatenates.
                                calcResult.resultIsString = true;
                                string s1 = token1.getString();
                                string s2 = token2.getString();
                                if (MyExtensions.equals(operator1 , "+"))
                                {
                                    calcResult.newString = s1 + s2;
                                }
                                else
                                {
                                    calcResult.known = false;
                                }
                            }
                            else if (token1.isNumber() && token2.isString())
                            {
                                // A number beside a string with '+' concatenates using the decimal
                                // text of the number, so 2 + 'x' gives 2x.
                                calcResult.resultIsString = true;
                                string s1 = "" + token1.getNumber();
                                string s2 = token2.getString();
                                if (MyExtensions.equals(operator1 , "+"))
                                {
                                    calcResult.newString = s1 + s2;
                                }
                                else
                                {
                                    calcResult.known = false;
                                }
                            }
                            else if (token1.isString() && token2.isNumber())
                            {
                                calcResult.resultIsString = true;
                                string s1 = token1.getString();
                                string s2 = "" + token2.getNumber();
                                if (MyExtensions.equals(operator1 , "+"))
                                {
                                    calcResult.newString = s1 + s2;
                                }
                                else
                                {
                                    calcResult.known = false;
                                }
                            }
                            else if (token1.isHashSet() && token2.isHashSet())
                            {
                                // Sets combine with & and | through their and and or methods.
                                calcResult.resultIsHashSet = true;
                                MyHashSet<Object> hashSet1 = null;
                                MyHashSet<Object> hashSet2 = null;
                                if (token1.isHashSet() || token2.isHashSet())
                                {
                                    hashSet1 = token1.getHashSet();
                                    hashSet2 = token2.getHashSet();
                                }
                                if (MyExtensions.equals(operator1 , "&"))
                                {
                                    calcResult.newHashSet = hashSet1.and(hashSet2);
                                }
                                else if (MyExtensions.equals(operator1 , "|"))
                                {
                                    calcResult.newHashSet = hashSet1.or(hashSet2);
                                }
                                else
                                {
                                    calcResult.known = false;
                                }
                            }
                            else if (token1.isHashMap() && token2.isHashMap())
                            {
                                // Maps combine with & and | through their and and or methods.
                                calcResult.resultIsHashMap = true;
                                MyHashMap<Object, Object> hashMap1 = null;
                                MyHashMap<Object, Object> hashMap2 = null;
                                if (token1.isHashMap() || token2.isHashMap())
                                {
                                    hashMap1 = token1.getHashMap();
                                    hashMap2 = token2.getHashMap();
                                }
                                if (MyExtensions.equals(operator1 , "&"))
                                {
                                    calcResult.newHashMap = hashMap1.and(hashMap2);
                                }
                                else if (MyExtensions.equals(operator1 , "|"))
                                {
                                    calcResult.newHashMap = hashMap1.or(hashMap2);
                                }
                                else
                                {
                                    calcResult.known = false;
                                }
                            }
                            else
                            {
                                calcResult.known = false;
                            }
                        }
                    }
                }
                // Removes from the higher index first, so the lower index still points at the
                // operator. For '!' the operator is removed and the result written to pos + 1,
                // where the operand now sits: [!, TRUE] with pos -1 becomes [FALSE].
                if (calcResult.known)
                {
                    if (deletionSize == 3)
                    {
                        tokens.removeElementAt(pos + 2);
                        tokens.removeElementAt(pos + 1);
                    }
                    else if (deletionSize == 2)
                    {
                        tokens.removeElementAt(pos + 1);
                    }
                    Token newToken = new Token();
                    // newNumberIsNull is checked first, so a NULL operand overrides every type
                    // flag.
                    if (calcResult.newNumberIsNull)
                    {
                        newToken.setNumber(null);
                    }
                    else if (calcResult.resultIsString)
                    {
                        newToken.setString(calcResult.newString);
                    }
                    else if (calcResult.resultIsBoolean)
                    {
                        newToken.setbool(calcResult.newBoolean);
                    }
                    else if (calcResult.resultIsHashSet)
                    {
                        newToken.setHashSet(calcResult.newHashSet);
                    }
                    else if (calcResult.resultIsHashMap)
                    {
                        newToken.setHashMap(calcResult.newHashMap);
                    }
                    else
                    {
                        // Integral numeric results are stored as int, like function results in
                        // bracketEvaluate.
                        if (isintDouble(calcResult.newNumber))
                        {
                            newToken.setNumber((int)calcResult.newNumber);
                        }
                        else
                        {
                            newToken.setNumber(calcResult.newNumber);
                        }
                    }
                    if (deletionSize == 3)
                    {
                        tokens.setElementAt(newToken, pos);
                    }
                    else
                    {
                        tokens.setElementAt(newToken, pos + 1);
                    }
                    // Tells calculate a fold happened so it steps back and re-checks brackets.
                    return 1;
                }
            }
            else
            {
                // Relational operators compare the raw payloads through MyUtilBase.compare after
                // the hook has had its turn, so their meaning across mixed types depends on that
                // helper. The built-in rules produce a bool token.
                if (myCalcMerge != null)
                {
                    myCalcMerge.evaluateMerge(this, token1, operatorToken, token2, calcResult);
                }
                if (!calcResult.known)
                {
                    calcResult.known = true;
                    Object o1 = token1.getObject();
                    Object o2 = token2.getObject();
                    if (MyExtensions.equals(operator1,"<"))
                    {
                        calcResult.resultIsBoolean = true;
                        calcResult.newBoolean = MyUtilBase.compare(o1, o2) < 0;
                    }
                    else if (MyExtensions.equals(operator1 , ">"))
                    {
                        calcResult.resultIsBoolean = true;
                        calcResult.newBoolean = MyUtilBase.compare(o1, o2) > 0;
                    }
                    else if (MyExtensions.equals(operator1 , "<="))
                    {
                        calcResult.resultIsBoolean = true;
                        calcResult.newBoolean = MyUtilBase.compare(o1, o2) <= 0;
                    }
                    else if (MyExtensions.equals(operator1 , ">="))
                    {
                        calcResult.resultIsBoolean = true;
                        calcResult.newBoolean = MyUtilBase.compare(o1, o2) >= 0;
                    }
                    else if (MyExtensions.equals(operator1 , "="))
                    {
                        calcResult.resultIsBoolean = true;
                        calcResult.newBoolean = MyUtilBase.compare(o1, o2) == 0;
                    }
                    else if (MyExtensions.equals(operator1,"<>"))
                    {
                        calcResult.resultIsBoolean = true;
                        calcResult.newBoolean = MyUtilBase.compare(o1, o2) != 0;
                    }
                    else
                    {
                        calcResult.known = false;
                    }
                }
                if (calcResult.known)
                {
                    // Same removal order as above: the right operand first, then the operator.
                    tokens.removeElementAt(pos + 2);
                    tokens.removeElementAt(pos + 1);
                    Token newToken = new Token();
                    if (calcResult.resultIsBoolean)
                    {
                        if (calcResult.newBooleanIsNull)
                        {
                            newToken.setbool(null);
                        }
                        else
                        {
                            newToken.setbool(calcResult.newBoolean);
                        }
                    }
                    tokens.setElementAt(newToken, pos);
                    return 1;
                }
            }
            // 0 tells calculate to end the current pass.
            return 0;
        }
        /**
         * Get the previous operator Token in the expression.
         * @param fromPos The position to begin the search
         * @param resultPos Receives the position of the found token
         * @return null if no operator token found
         */
        public Token getPreviousOperatorToken(int fromPos, MyParam resultPos)
        {
            // Linear scan leftwards from fromPos - 1; resultPos is written only on a hit, so its
            // isNull tells callers the search failed.
            int i;
            Token result = null;
            for (i = fromPos - 1; i >= 0; i--)
            {
                Token tmpToken = getToken(i);
                if (tmpToken.isOperator())
                {
                    result = tmpToken;
                    resultPos.setInt(i);
                    break;
                }
            }
            return result;
        }
        /**
         * Get the next operator Token in the expression.
         * @param fromPos The position to begin the search
         * @param resultPos Receives the position of the found token
         * @return null if no operator token found
         */
        public Token getNextOperatorToken(int fromPos, MyParam resultPos)
        {
            int i;
            Token result = null;
            // Scans rightwards to the end of the list with the same contract for resultPos.
            for (i = fromPos + 1; i < tokens.Count; i++)
            {
                Token tmpToken = getToken(i);
                if (tmpToken.isOperator())
                {
                    result = tmpToken;
                    resultPos.setInt(i);
                    break;
                }
            }
            return result;
        }
        /**
         * Get the previous value Token in the expression.
         * @param fromPos The position to begin the search
         * @param resultPos Receives the position of the found token
         * @return null if no value token found
         */
        public Token getPreviousValueToken(int fromPos, MyParam resultPos)
        {
            // Stops at the nearest value token of any type, a null number included; calculate
            // folds at this position.
            int i;
            Token result = null;
            for (i = fromPos - 1; i >= 0; i--)
            {
                Token tmpToken = getToken(i);
                if (tmpToken.isValue())
                {
                    result = tmpToken;
                    resultPos.setInt(i);
                    break;
                }
            }
            return result;
        }
        /**
         * Get the next value Token in the expression.
         * @param fromPos The position to begin the search
         * @param resultPos Receives the position of the found token
         * @return null if no value token found
         */
        public Token getNextValueToken(int fromPos, MyParam resultPos)
        {
            // Rightward counterpart; resultPos stays null when no value follows.
            int i;
            Token result = null;
            for (i = fromPos + 1; i < tokens.Count; i++)
            {
                Token tmpToken = getToken(i);
                if (tmpToken.isValue())
                {
                    result = tmpToken;
                    resultPos.setInt(i);
                    break;
                }
            }
            return result;
        }
        /**
         * 
         * @param pos
         * @return null if not found
         */
        public Token getToken(int pos)
        {
            // Out-of-range positions return null instead of throwing; bracketEvaluate and
            // mergeTokens rely on this when they look before the first token or past the last.
            if (pos < 0)
            {
                return null;
            }
            if (pos >= tokens.Count)
            {
                return null;
            }
            return ((Token)tokens.elementAt(pos));
        }

        public void addToken(Token token)
        {
            tokens.addElement(token);
        }
        public void addNumberToken(object obj2)
        {
            // Accepts null, which is how the NULL literal enters the list.
            Token token = new Token();
            token.setNumber(obj2);
            addToken(token);
        }
        public void addStringToken(String obj2)
        {
            Token token = new Token();
            token.setString(obj2);
            addToken(token);
        }
        public void addboolToken(bool obj2)
        {
            Token token = new Token();
            token.setbool(obj2);
            addToken(token);
        }
        public void addOperatorToken(String obj2)
        {
            Token token = new Token();
            token.setOperator(obj2);
            addToken(token);
        }
        public void addCommaToken(String obj2)
        {
            Token token = new Token();
            token.setComma(obj2);
            addToken(token);
        }
        public void addFunctionToken(String obj2)
        {
            Token token = new Token();
            token.setFunction(obj2);
            addToken(token);
        }
        public void addHtmlFunctionToken(String obj2)
        {
            Token token = new Token();
            token.setHtmlFunction(obj2);
            addToken(token);
        }
        public void addObjectToken(object obj2)
        {
            // Maps a data-store value to a token. bool, int, DateTime and TimeSpan keep their
            // types; null becomes a string token with a null payload; any other type, non-int
            // numbers included, is stored as its string form, so such a column takes part in
            // string concatenation rather than arithmetic.
            if (obj2 is bool)
            {
                Token token = new Token();
                token.setbool((bool)obj2);
                addToken(token);
            }
            else if (obj2 is int)
            {
                Token token = new Token();
                token.setNumber((int)obj2);
                addToken(token);
            }
            else if (obj2 is DateTime)
            {
                Token token = new Token();
                token.setDate((DateTime)obj2);
                addToken(token);
            }
            else if (obj2 is TimeSpan)
            {
                Token token = new Token();
                token.setTimestamp((TimeSpan)obj2);
                addToken(token);
            }
            else if (obj2 == null)
            {
                Token token = new Token();
                // A null payload still counts as a value, and its isNull makes mergeTokens
                // propagate it.
                token.setString(null);
                addToken(token);
            }
            else
            {
                Token token = new Token();
                token.setString(MyExtensions.toString(obj2));
                addToken(token);
            }
        }
        public static bool isintDouble(double d)
        {
            // Casts to int and compares back: 4.0 gives true and 4.5 false. NaN, infinities and
            // values outside the int range never equal the cast result, so they stay doubles.
            double d2 = (int)d;
            if (d == d2)
            {
                return true;
            }
            return false;
        }

        /*
	 * Check if the expression is empty.
	 * @return true if no calculation created yet
	 */
        public bool isEmpty()
        {
            // True before any expression is read or after an empty one; after calculate the list
            // holds the single result token, so it returns false.
            if (tokens.Count == 0)
            {
                return true;
            }
            return false;
        }

        private string replaceFirst(string text, string search, string replace)
        {
            // Finds the first occurrence through MyExtensions.indexOf and returns the text
            // unchanged when there is none.
            int start = MyExtensions.indexOf(text, search);
            if (start < 0)
            {
                return text;
            }
            // Joins the text before the match, the replacement and everything after the matched
            // part.
            return MyExtensions.substring(text, 0, start) + replace + MyExtensions.substring(text, start + search.Length);
        }
    }
}
