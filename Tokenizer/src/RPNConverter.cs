/*
 * Turns an infix expression string into a postfix (Reverse Polish) list of Symbol objects.
 * ConvertToRPN calls Parse, which strips line breaks and passes the text, one token at a time, to
 * ConsumeNumber, ConsumeIdentifier, ConsumeString or ConsumeOperator; each one appends to
 * m_aExpression and cuts its characters off the ref string. Operators arrive one character at a
 * time, and SetExpressionType joins a second character such as "=" or "&" with the last entry of
 * m_aExpression. ConvertToRPN then orders the symbols with an operator stack ranked by Precedence
 * and removes placeholder symbols, leaving the result in RPNElements. Both lists are cleared at
 * the start of every conversion, so a new call discards the previous result.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace Tokenizer
{
    public class RPNConverter
    {
        /// <summary>
        /// One token of the expression: its text, its role in the operator-stack pass
        /// (m_eSymbolType) and the kind of expression it becomes (m_eExpType). The fields are
        /// public and are rewritten in place when operators merge.
        /// </summary>
        public class Symbol
        {
            public string m_strSymbol;
            public Type m_eSymbolType;
            public TagEnums.Expression m_eExpType;

            public Symbol(string strSymbol, Type symType, TagEnums.Expression expType)
            {
                this.m_strSymbol = strSymbol;
                this.m_eSymbolType = symType;
                this.m_eExpType = expType;
            }
        }
        /// <summary>
        /// Unused marks symbols, such as the "?" of a conditional, that ConvertToRPN removes after
        /// ordering; ConditionalOperator is the ":" renamed to "?:".
        /// </summary>
        public enum Type { Reference, Value, UnaryOperator, BinaryOperator, Function, Parentheses, ConditionalOperator, Unused };

        /// <summary>
        /// Infix symbols in text order, filled by Parse; SetExpressionType reads, and may remove,
        /// the last entry when it joins two-character operators.
        /// </summary>
        List<Symbol> m_aExpression = new List<Symbol>();
        /// <summary>
        /// Postfix output of ConvertToRPN; RPNElements returns this same list, so its contents
        /// change when the next conversion runs.
        /// </summary>
        List<Symbol> m_aRPNElements = new List<Symbol>();

        // the Symbol list in RPN
        public List<Symbol> RPNElements
        {
            get { return m_aRPNElements; }
        }

        // Parse method takes in a string expression and calls specialized consume methods to
        // convert the given expression string into a list of atomic symbols
        private void Parse(string expression)
        {
            m_aExpression.Clear();
            m_aRPNElements.Clear();

            /// remove all the new line characters
            expression = expression.Trim();
            int index = 0;
            // Each "\r\n" pair is deleted rather than replaced with a space, so text split only by
            // a line break is joined; for example, "a\r\nb" becomes the single identifier "ab".
            while ((index = expression.IndexOf("\r\n")) != -1)
            {
                expression = expression.Remove(index, 2);
            }
   
            while (expression.Length > 0)
            {
                // Whitespace between tokens is skipped here, so operator characters separated by
                // spaces still end up next to each other in m_aExpression; "a < < b" therefore
                // yields "<<" just as "a << b" does.
                expression = expression.Trim();
                // The first remaining character picks the consumer: a digit or '.' starts a
                // number, a letter starts an identifier, a quote or '[' starts a string or
                // bracketed reference, and anything else is taken as a one-character operator or
                // parenthesis.
                if (Char.IsDigit(expression[0]) || expression[0] == '.')
                    ConsumeNumber(ref expression);
                else if (Char.IsLetter(expression[0]))
                    ConsumeIdentifier(ref expression);
                else if (expression[0] == '"' || expression[0] == '[')
                    ConsumeString(ref expression);
                else
                    ConsumeOperator(ref expression);
            }
        }

        // Given an identifier string - check if it matches any of the built-in enums else
        // assign value_ref or expression accordingly
        private TagEnums.Expression GetExpressionTypeForIdentifier(string identifier)
        {
            // Any identifier not named below is a variable reference unless its last dotted
            // segment is a selector. Matching is exact and case-sensitive, so "pi" stays
            // VarValueRef.
            TagEnums.Expression eExpr = TagEnums.Expression.VarValueRef;
            switch (identifier)
            {
                case "PI":
                    eExpr = TagEnums.Expression.PIConst;
                    break;
                case "LINEAR":
                    eExpr = TagEnums.Expression.LinearConstant;
                    break;
                case "LOGARITHMIC":
                    eExpr = TagEnums.Expression.LogarithmicConst;
                    break;
                case "CURRENT_ROLE":
                    eExpr = TagEnums.Expression.CURRENT_ROLE;
                    break;
                default:
                    {
                        // For "x.y.z" the split gives three segments and only "z" is tested with
                        // Utility.IsSelector; an identifier without a dot is never a selector
                        // expression.
                        string[] pathTokens = identifier.Split('.');
                        if (pathTokens.Length > 1 && Utility.IsSelector(pathTokens[pathTokens.Length - 1]))
                        {
                            eExpr = TagEnums.Expression.SelectorExpr;
                        }
                    }
                    break;
            }
            return eExpr;
        }

        /// <summary>
        /// Creates a list of symbols in Reverse Polish Notation
        /// </summary>
        public void ConvertToRPN(string expression)
        {
            // Holds pending operators and open parentheses; operands skip it and go straight to
            // the output.
            Stack opstack = new Stack();

            // Get the expression as a list of atomic symbols
            Parse(expression);

            // convert the infix to postfix expressions
            foreach (Symbol sym in m_aExpression)
            {
                switch (sym.m_eSymbolType)
                {
                    // Operands are emitted at once, so they keep their infix order in the output.
                    case Type.Reference:
                    case Type.Value:
                        m_aRPNElements.Add(sym);
                        break;

                    // An open parenthesis is pushed and then acts as a floor: its type is not an
                    // operator type, so the popping loops below stop at it.
                    case Type.Parentheses:
                        if (sym.m_strSymbol == "(")
                            opstack.Push(sym);
                        else if (sym.m_strSymbol == ")")
                        {
                            // A ")" with an empty stack is ignored, so unbalanced closers do not
                            // throw. The inner loop pops until it finds "(", so a ")" without a
                            // matching "(" emits the pending operators and stops at the empty stack.
                            if (opstack.Count > 0)
                            {
                                Symbol topSym = (Symbol)opstack.Pop();

                                // The "(" that ends this loop is dropped, so parentheses never
                                // reach the output from here. A stray "(" left on the stack at the
                                // end is drained out and then removed by the final cleanup,
                                // because its expression type is UNDEFINED.
                                while (topSym.m_strSymbol != "(")
                                {
                                    m_aRPNElements.Add(topSym);
                                    if (opstack.Count == 0)
                                        break;
                                    topSym = (Symbol)opstack.Pop();
                                }
                            }
                        }
                        break;

                    // A prefix operator is pushed without popping anything, so consecutive
                    // prefixes apply right to left once drained; for example, "!~a" gives a ~ !.
                    case Type.UnaryOperator:
                        opstack.Push(sym);
                        break;

                    // Binary, conditional, comma and Unused symbols land here. Operators already
                    // on the stack with equal or higher precedence are emitted first, which makes
                    // equal-precedence operators left-associative: "a - b - c" gives a b - c -.
                    default:
                        {
                            if (opstack.Count > 0)
                            {
                                Symbol topSym = (Symbol)opstack.Pop();

                                // The loop only runs while something is still below the popped
                                // symbol, so the last popped symbol is always judged by the checks
                                // after the loop instead of being popped again from an empty
                                // stack.
                                while (opstack.Count > 0 && (topSym.m_eSymbolType == Type.UnaryOperator
                                    || topSym.m_eSymbolType == Type.BinaryOperator
                                    || topSym.m_eSymbolType == Type.Function)
                                    && Precedence(topSym) >= Precedence(sym))
                                {
                                    m_aRPNElements.Add(topSym);
                                    topSym = (Symbol)opstack.Pop();
                                }

                                // Example "a + b * c": at "*" the popped "+" has precedence 11,
                                // below 12, so it is pushed back and "*" goes on top; draining
                                // then gives a b c * +. For "a * b + c" the popped "*" (12 >= 11)
                                // is emitted, giving a b * c +.
                                if (topSym.m_eSymbolType == Type.UnaryOperator
                                    || topSym.m_eSymbolType == Type.BinaryOperator
                                    || topSym.m_eSymbolType == Type.Function)
                                {
                                    if (Precedence(topSym) >= Precedence(sym))
                                    {
                                        m_aRPNElements.Add(topSym);
                                    }
                                    else
                                        opstack.Push(topSym);
                                }
                                else
                                    opstack.Push(topSym);
                            }
                            opstack.Push(sym);	// now push the current operator we encountered
                        }
                        break;
                }
            }

            // Whatever is left is emitted from the top down, so the most recently pushed operator
            // comes out first.
            while (opstack.Count > 0)
            {
                m_aRPNElements.Add((Symbol)opstack.Pop());
            }

            // remove all the unwanted symbols
            for(int i = 0; i < m_aRPNElements.Count; i++)
            {
                Symbol aSym = m_aRPNElements[i];
                // This drops the "?" of a conditional (Unused) along with any symbol whose
                // expression type stayed UNDEFINED, such as a leftover "(", a lone "=" or an
                // unrecognized operator character. For example, "c ? a : b" comes out of the stack
                // pass as c a b ?: ? and leaves here as c a b ?:.
                if (aSym.m_eSymbolType == Type.Unused || aSym.m_eExpType == TagEnums.Expression.UNDEFINED)
                {
                    m_aRPNElements.RemoveAt(i); 
                    i--; /// once removed - need to step back since indexes would have shifted
                }
            }
        }

        /// <summary>
        /// Determines the precedence of the symbol based on BNF
        /// </summary>
        protected int Precedence(Symbol sym)
        {
            // Higher numbers bind tighter. Symbols not listed, including "?:", Unused symbols and
            // an unmerged "=", fall through to -1, the lowest rank, so ConvertToRPN emits pending
            // operators down to the nearest "(" or non-operator symbol before pushing them.
            switch (sym.m_eSymbolType)
            {
                // Parentheses, functions and unary operators are ranked by type before the
                // operator text is looked at, so a "-" typed as unary gets 13, not the 11 of
                // subtraction.
                case Type.Parentheses:
                    return 15;
                case Type.Function:
                    return 14;
                case Type.UnaryOperator:
                    return 13;
                default:
                    switch (sym.m_strSymbol)
                    {
                        case "/":
                        case "*":
                        case "%":
                            return 12; /// multiplication, division, modulo
                        case "+":
                        case "-":
                            return 11; /// addition, subtraction
                        case "<<":
                        case ">>":
                            return 10; /// bitwise left shift and right shift
                        case "<":
                        case ">":
                        case "<=":
                        case ">=":
                            return 9;  /// relational operators
                        case "==":
                        case "!=":
                            return 8;  /// equality operators == and !=
                        case "&":
                            return 7;  /// bitwise AND
                        case "^":
                            return 6;  /// bitwise exclusive OR
                        case "|":
                            return 5;  /// bitwise inclusive OR
                        case "&&":
                            return 4;  /// logical AND
                        case "||":
                            return 3;  /// logical OR
                        case ",":
                            return 0;  /// comma
                    }
                    break;
            }
            return -1;
        }

        /// <summary>
        /// To check if the character is a binary operator
        /// </summary>
        private bool IsBinaryOperator(string strSymName)
        {
            // The previous symbol is read without a guard, so m_aExpression must not be empty;
            // ConsumeOperator checks the count before calling.
            bool isBinaryOp = false;
            // A character after an operand or a closing ")", "]" or "}" is binary. "=", ">", "<",
            // "&", "|" and "," are binary anywhere, so that a second one can merge with the first.
            // For example, in "a - -b" the second "-" follows a binary operator, so it is unary
            // and becomes Negation.
            if (m_aExpression[m_aExpression.Count - 1].m_eSymbolType == Type.Value ||
                m_aExpression[m_aExpression.Count - 1].m_eSymbolType == Type.Reference ||
                m_aExpression[m_aExpression.Count - 1].m_strSymbol == ")" ||
                m_aExpression[m_aExpression.Count - 1].m_strSymbol == "]" ||
                m_aExpression[m_aExpression.Count - 1].m_strSymbol == "}" ||
                strSymName == "=" || strSymName == ">" || strSymName == "<" ||
                strSymName == "&" || strSymName == "|" || strSymName == ",")
            {
                isBinaryOp = true;
            }
            return isBinaryOp;
        }

        // Sets the symbol type by combining the previous symbol with current one
        // wherever necessary
        private void SetExpressionType(ref Symbol tmpSymbol)
        {
            // Called before the symbol is added, so the last entry of m_aExpression is still the
            // symbol just before it; a merge folds that entry into this one and removes it from
            // the list.
            if (tmpSymbol.m_eSymbolType == Type.UnaryOperator)
            {
                switch (tmpSymbol.m_strSymbol)
                {
                    case "!":
                        tmpSymbol.m_eExpType = TagEnums.Expression.LogicalNot;
                        break;
                    case "-":
                        tmpSymbol.m_eExpType = TagEnums.Expression.Negation;
                        break;
                    case "~":
                        tmpSymbol.m_eExpType = TagEnums.Expression.Complement;
                        break;
                    default:
                        tmpSymbol.m_eExpType = TagEnums.Expression.UNDEFINED;
                        break;
                }
            }
            else if (tmpSymbol.m_eSymbolType == Type.BinaryOperator)
            {
                switch (tmpSymbol.m_strSymbol)
                {
                    case "+":
                        tmpSymbol.m_eExpType = TagEnums.Expression.Addition;
                        break;
                    case "-":
                        tmpSymbol.m_eExpType = TagEnums.Expression.Subtraction;
                        break;
                    case "*":
                        tmpSymbol.m_eExpType = TagEnums.Expression.Multiplication;
                        break;
                    case "/":
                        tmpSymbol.m_eExpType = TagEnums.Expression.Division;
                        break;
                    case "%":
                        tmpSymbol.m_eExpType = TagEnums.Expression.Modulus;
                        break;
                    case "&":
                        // Example "a && b": the first "&" follows "a" and becomes BitwiseAND; the
                        // second finds "&" as the last entry, turns into "&&" with LogicalAnd and
                        // removes the first, so only one symbol remains.
                        if (m_aExpression[m_aExpression.Count - 1].m_strSymbol == "&")
                        {
                            tmpSymbol.m_eExpType = TagEnums.Expression.LogicalAnd;
                            tmpSymbol.m_strSymbol = m_aExpression[m_aExpression.Count - 1].m_strSymbol + tmpSymbol.m_strSymbol;
                            m_aExpression.RemoveAt(m_aExpression.Count - 1);
                        }
                        else
                            tmpSymbol.m_eExpType = TagEnums.Expression.BitwiseAND;
                        break;
                    case "^":
                        tmpSymbol.m_eExpType = TagEnums.Expression.BitwiseXOR;
                        break;
                    case "|":
                        if (m_aExpression[m_aExpression.Count - 1].m_strSymbol == "|")
                        {
                            tmpSymbol.m_eExpType = TagEnums.Expression.LogicalOR;
                            tmpSymbol.m_strSymbol = m_aExpression[m_aExpression.Count - 1].m_strSymbol + tmpSymbol.m_strSymbol;
                            m_aExpression.RemoveAt(m_aExpression.Count - 1);
                        }
                        else
                            tmpSymbol.m_eExpType = TagEnums.Expression.BitwiseOR;
                        break;
                    case "<":
                        if (m_aExpression[m_aExpression.Count - 1].m_strSymbol == "<")
                        {
                            tmpSymbol.m_eExpType = TagEnums.Expression.LeftShift;
                            tmpSymbol.m_strSymbol = m_aExpression[m_aExpression.Count - 1].m_strSymbol + tmpSymbol.m_strSymbol;
                            m_aExpression.RemoveAt(m_aExpression.Count - 1);
                        }
                        else
                            tmpSymbol.m_eExpType = TagEnums.Expression.LessThan;
                        break;
                    case ">":
                        if (m_aExpression[m_aExpression.Count - 1].m_strSymbol == ">")
                        {
                            tmpSymbol.m_eExpType = TagEnums.Expression.RightShift;
                            tmpSymbol.m_strSymbol = m_aExpression[m_aExpression.Count - 1].m_strSymbol + tmpSymbol.m_strSymbol;
                            m_aExpression.RemoveAt(m_aExpression.Count - 1);
                        }
                        else
                            tmpSymbol.m_eExpType = TagEnums.Expression.GreaterThan;
                        break;
                    // A "=" gets its type only from the symbol before it. ">", "<", "=" or "!"
                    // make >=, <=, == or != and are merged, overwriting any type the first
                    // character already had, such as LessThan. Otherwise the "=" stays UNDEFINED
                    // and is later removed from the output.
                    case "=":
                        {
                            TagEnums.Expression compareOp = TagEnums.Expression.UNDEFINED;
                            switch (m_aExpression[m_aExpression.Count - 1].m_strSymbol)
                            {
                                case ">":
                                    compareOp = TagEnums.Expression.GreaterOrEqual;
                                    break;
                                case "<":
                                    compareOp = TagEnums.Expression.LessOrEqual;
                                    break;
                                case "=":
                                    compareOp = TagEnums.Expression.Equal;
                                    break;
                                case "!":
                                    compareOp = TagEnums.Expression.NotEqual;
                                    break;
                                default:
                                    tmpSymbol.m_eExpType = compareOp;
                                    break;
                            }
                            if (compareOp != TagEnums.Expression.UNDEFINED)
                            {
                                tmpSymbol.m_eExpType = compareOp;
                                tmpSymbol.m_strSymbol = m_aExpression[m_aExpression.Count - 1].m_strSymbol + tmpSymbol.m_strSymbol;
                                m_aExpression.RemoveAt(m_aExpression.Count - 1);
                            }
                        }
                        break;
                    // The ":" alone stands for the whole conditional. It is renamed "?:" and
                    // retyped so ConvertToRPN treats it as a non-operator on the stack, while the
                    // "?" is marked Unused and dropped after ordering.
                    case ":":
                        tmpSymbol.m_eExpType = TagEnums.Expression.ConditionalOp;
                        tmpSymbol.m_eSymbolType = Type.ConditionalOperator;
                        tmpSymbol.m_strSymbol = "?:";
                        break;
                    case "?":
                        tmpSymbol.m_eSymbolType = Type.Unused;
                        break;
                    default:
                        tmpSymbol.m_eExpType = TagEnums.Expression.UNDEFINED;
                        break;
                }
            }
        }

        /// <summary>
        /// To check if the passed char is a valid alpha numeric or underscore char
        /// </summary>
        private bool IsIdentifierChar(char charToCheck)
        {
            // Besides letters, digits and '_', the characters '[', ']' and '.' count, so a path
            // with indexes such as "x.y[2].z" stays one identifier token.
            if (Char.IsLetterOrDigit(charToCheck) || charToCheck == '_' || charToCheck == '[' || charToCheck == ']' || charToCheck == '.')
                return true;
            else
                return false;
        }

        /// <summary>
        /// To check if the passed char is a hex digit
        /// </summary>
        private bool IsHexDigit(char digit)
        {
            // Digits count directly; letters A to F match in either case because the character is
            // upper-cased first.
            bool isHexDigit = false;
            if (!Char.IsDigit(digit))
            {
                switch (digit.ToString().ToUpper())
                {
                    case "A":
                    case "B":
                    case "C":
                    case "D":
                    case "E":
                    case "F":
                        isHexDigit = true;
                        break;
                }
            }
            else
                isHexDigit = true;
            return isHexDigit;
        }

        /// <summary>
        /// Converts the string to a positive number constant - called only when digit is encountered
        /// </summary>
        private Error ConsumeNumber(ref string exprString)
        {
            // Any exception is turned into Fail, and the text is left as it was, because the ref
            // string is only reassigned at the end of the try block.
            Error eError = Error.Ok;
            try
            {
                StringBuilder strBuilder = new StringBuilder();
                int currIndex = 0;
                TagEnums.Expression constType = TagEnums.Expression.IntegerConstant;    /// default is integer
                // The "0b" test runs before "0x" and both ignore case, so "0B101" and "0X1f" are
                // recognized. The prefix stays in the symbol text: "0x1F+2" gives the symbol
                // "0x1F" and leaves "+2".
                if (exprString.StartsWith("0b", StringComparison.OrdinalIgnoreCase))  /// binary digit
                {
                    strBuilder.Append(exprString.Substring(0, 2));
                    currIndex = 2;
                    while (currIndex < exprString.Length &&
                        (exprString[currIndex] == '0' || exprString[currIndex] == '1'))
                    {
                        strBuilder.Append(exprString[currIndex++]);
                    }
                }
                else if (exprString.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) /// hex code
                {
                    strBuilder.Append(exprString.Substring(0, 2));
                    currIndex = 2;
                    while (currIndex < exprString.Length && IsHexDigit(exprString[currIndex]))
                    {
                        strBuilder.Append(exprString[currIndex++]);
                    }
                }
                else if (Char.IsDigit(exprString[0]) || exprString[0] == '.')   /// regular number
                {
                    // Example "1.5e-3*x": '.' and 'e' switch the type to FloatingConstant, '-' is
                    // taken because it follows 'e', and '*' ends the number, giving the symbol
                    // "1.5e-3" with "*x" left over.
                    currIndex = 0;
                    for (; currIndex < exprString.Length; currIndex++)
                    {
                        char currChar = exprString[currIndex];
                        // The type switch happens before the character is checked, so once any
                        // '.', 'e' or 'E' is seen the whole token is a FloatingConstant.
                        switch (currChar)
                        {
                            case '.':
                            case 'e':
                            case 'E':
                                constType = TagEnums.Expression.FloatingConstant;
                                break;
                        }

                        // '+' and '-' are accepted only right after the exponent's 'e', so "1e-3"
                        // is one token, while "1.5-2" is the value 1.5 followed by a subtraction.
                        if (Char.IsDigit(currChar))
                            strBuilder.Append(currChar);
                        else if (constType == TagEnums.Expression.FloatingConstant
                            && (currChar == '.' || currChar == 'e' || currChar == 'E'
                            || ((currChar == '-' || currChar == '+') && Char.ToUpper(exprString[currIndex - 1]) == 'E')))
                        {
                            strBuilder.Append(currChar);
                        }
                        else
                            break;
                    }
                }
                else
                    throw new FormatException();

                // create a new symbol with the accumulated number and add to the symbol list
                m_aExpression.Add(new Symbol(strBuilder.ToString(), Type.Value, constType));
                // currIndex never exceeds the length here, so this always cuts the consumed
                // characters off the front; a number at the very end leaves an empty string.
                if (exprString.Length >= currIndex)
                    exprString = exprString.Substring(currIndex);
            }
            catch
            {
                eError = Error.Fail;
            }
            return eError;
        }

        /// <summary>
        /// Converts the string as an identifier - called only when a letter is encountered
        /// </summary>
        private Error ConsumeIdentifier(ref string exprString)
        {
            Error eError = Error.Ok;
            try
            {
                StringBuilder strBuilder = new StringBuilder();
                int currIndex = 0;

                strBuilder.Append(exprString[currIndex++]); /// first char is always a letter

                // The token ends at the first character IsIdentifierChar rejects, such as a space,
                // an operator or a quote.
                while (currIndex < exprString.Length && IsIdentifierChar(exprString[currIndex]))
                {
                    strBuilder.Append(exprString[currIndex++]);
                }
                string strIdentifier = strBuilder.ToString();

                // create a new symbol with the accumulated identifier and add to the symbol list
                m_aExpression.Add(new Symbol(strIdentifier, Type.Reference, GetExpressionTypeForIdentifier(strIdentifier)));
                if (exprString.Length >= currIndex)
                    exprString = exprString.Substring(currIndex);
            }
            catch
            {
                eError = Error.Fail;
            }
            return eError;
        }

        /// <summary>
        /// Given the expression string - find the next string - called only when '"'- double quotes or '[' are there 
        /// </summary>
        private Error ConsumeString(ref string exprString)
        {
            Error eError = Error.Ok;
            try
            {
                StringBuilder strBuilder = new StringBuilder();
                int currIndex = 0;

                Type symType = Type.Unused;
                // sets the type to either VALUE for normal string or REFERENCE for references
                if (exprString[0] == '"')
                {
                    symType = Type.Value;
                    currIndex = 1;
                    // A quote preceded by a backslash does not end the string, and the backslash
                    // is kept in the symbol text. For the text "ab"+c the symbol text is ab and +c
                    // is left.
                    while((currIndex < exprString.Length && exprString[currIndex] != '"') ||
                        (currIndex < exprString.Length && exprString[currIndex] == '"' && exprString[currIndex-1] == '\\'))
                    {
                        strBuilder.Append(exprString[currIndex++]);
                    }
                    // Steps past the closing quote or ']'. On unterminated input currIndex goes
                    // past the length, and the guard below then takes the whole text.
                    currIndex++;
                }
                else if (exprString[0] == '[') 
                {
                    // A bracketed name becomes a Reference whose text excludes both brackets, yet
                    // its expression type is StringConstant, like a quoted string.
                    symType = Type.Reference;
                    currIndex = 1;
                    while (currIndex < exprString.Length && exprString[currIndex] != ']')
                    {
                        strBuilder.Append(exprString[currIndex++]);
                    }
                    currIndex++;
                }
                else
                    eError = Error.InvalidXML;

                if (eError == Error.Ok)
                {
                    // create a new symbol with the accumulated string and add to the symbol list
                    m_aExpression.Add(new Symbol(strBuilder.ToString(), symType, TagEnums.Expression.StringConstant));
                }
                // If currIndex is past the end, the string or reference ran to the end of the
                // text, so nothing is left.
                if (exprString.Length >= currIndex)
                    exprString = exprString.Substring(currIndex);
                else
                    exprString = "";
            }
            catch
            {
                eError = Error.Fail;
            }
            return eError;
        }

        /// <summary>
        /// Converts the operator/parentheses to a symbol - called when none of the above cases are true
        /// </summary>
        private Error ConsumeOperator(ref string exprString)
        {
            Error eError = Error.Ok;
            try
            {
                Symbol tmpSymbol;
                // Each call takes exactly one character, so two-character operators are built
                // across two calls by SetExpressionType.
                tmpSymbol = new Symbol(exprString[0].ToString(), Type.Unused, TagEnums.Expression.UNDEFINED);

                // check if the given char matches one of the below
                switch (tmpSymbol.m_strSymbol)
                {
                    // A comma is always binary, whatever precedes it, and it ranks lowest among
                    // the operators Precedence lists.
                    case ",":
                        tmpSymbol.m_eSymbolType = Type.BinaryOperator;
                        tmpSymbol.m_eExpType = TagEnums.Expression.CommaOp;
                        break;
                    case "(":
                    case ")":
                        tmpSymbol.m_eSymbolType = Type.Parentheses;
                        break;
                    default:
                        {
                            // With no earlier symbol the operator must be a prefix one; this check
                            // also keeps IsBinaryOperator from reading an empty list.
                            if (m_aExpression.Count == 0)
                            {
                                tmpSymbol.m_eSymbolType = Type.UnaryOperator;
                                SetExpressionType(ref tmpSymbol);
                            }
                            else if (IsBinaryOperator(tmpSymbol.m_strSymbol))
                            {
                                tmpSymbol.m_eSymbolType = Type.BinaryOperator;
                                SetExpressionType(ref tmpSymbol);
                            }
                            else
                            {
                                tmpSymbol.m_eSymbolType = Type.UnaryOperator;
                                SetExpressionType(ref tmpSymbol);
                            }
                        }
                        break;
                }
                // Added only after SetExpressionType, so any merge has already removed the symbol
                // it absorbed.
                m_aExpression.Add(tmpSymbol);
                if (exprString.Length >= 1)
                    exprString = exprString.Substring(1);
            }
            catch
            {
                eError = Error.Fail;
            }
            return eError;
        }
    }
}
