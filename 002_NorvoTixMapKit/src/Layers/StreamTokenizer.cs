/*
 * Splits text from a TextReader into Number, Word, Symbol, Whitespace, Eol or Eof tokens, counting
 * lines and columns as it reads. A caller advances with NextToken, then reads that token through
 * GetStringValue, GetTokenType or GetNumericValue, which only report what the last advance left.
 * The constructor's whitespace flag is the default for the parameterless NextToken.
 */
using System.Globalization;
using System.IO;
using System.Text;

namespace NorvoTix.MapKit.Layers
{
    internal class StreamTokenizer
    {
        private TokenType currentTokenType;
        private readonly TextReader reader;
        private string currentToken;
        private readonly bool ignoreWhitespace;
        /// <summary>
        /// Both counters start at 1; each newline consumed adds one line and resets the column to
        /// 1.
        /// </summary>
        private int lineNumber;
        private int columnNumber;
        
        public int LineNumber
        {
            get
            {
                return lineNumber;
            }
        }
        
        public int Column
        {
            get
            {
                return columnNumber;
            }
        }
        
        public StreamTokenizer(TextReader reader, bool ignoreWhitespace)
        {
            lineNumber = 1;
            columnNumber = 1;
            if (reader == null)
            {
                throw new System.ArgumentNullException("reader");
            }
            this.reader = reader;
            this.ignoreWhitespace = ignoreWhitespace;
        }
        
        /// <summary>
        /// Parses with invariant formatting, so '3.14' reads with a dot under any culture; a
        /// non-Number token raises ArgumentException giving the position reached after that token.
        /// </summary>
        public double GetNumericValue()
        {
            string a = GetStringValue();
            if (GetTokenType() == TokenType.Number)
            {
                return double.Parse(a, NumberFormatInfo.InvariantInfo);
            }
            throw new System.ArgumentException(string.Format(CultureInfo.InvariantCulture.NumberFormat, "The token '{0}' is not a number at line {1} column {2}.", new object[]
            {
                a,
                LineNumber,
                Column
            }));
        }
        
        public string GetStringValue()
        {
            return currentToken;
        }
        
        public TokenType GetTokenType()
        {
            return currentTokenType;
        }
        
        public TokenType NextToken(bool ignoreWhitespace)
        {
            TokenType result;
            if (ignoreWhitespace)
            {
                result = NextNonWhitespaceToken();
            }
            else
            {
                result = NextTokenAny();
            }
            return result;
        }
        
        public TokenType NextToken()
        {
            return NextToken(ignoreWhitespace);
        }
        
        /// <summary>
        /// Consumes characters while the current character's class matches that of the peeked next
        /// one; the character ending a token is only peeked, so it begins the next call. At end of
        /// input the token is empty and the type Eof.
        /// </summary>
        private TokenType NextTokenAny()
        {
            TokenType tokenType = TokenType.Eof;
            char[] arrayChar = new char[1];
            currentToken = "";
            currentTokenType = TokenType.Eof;
            int readCount = reader.Read(arrayChar, 0, 1);
            bool isNumber = false;
            bool isWord = false;
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            while (readCount != 0)
            {
                byte[] arrayByte = new byte[]
                {
                    (byte)reader.Peek()
                };
                char[] arrayChar2 = asciiEncoding.GetChars(arrayByte);
                char currentChar = arrayChar[0];
                char nextChar = arrayChar2[0];
                currentTokenType = GetCharacterType(currentChar);
                tokenType = GetCharacterType(nextChar);
                // Inside a word, underscores and digits are reclassed as Word, so 'a_1' is one
                // Word token.
                if (isWord && currentChar == '_')
                {
                    currentTokenType = TokenType.Word;
                }
                if (isWord && currentTokenType == TokenType.Number)
                {
                    currentTokenType = TokenType.Word;
                }
                if (currentTokenType == TokenType.Word && nextChar == '_')
                {
                    tokenType = TokenType.Word;
                    isWord = true;
                }
                if (currentTokenType == TokenType.Word && tokenType == TokenType.Number)
                {
                    tokenType = TokenType.Word;
                    isWord = true;
                }
                // A minus followed by a digit starts a negative number unless a number is already
                // under way, so '-5' is one Number token.
                if (currentChar == '-' && tokenType == TokenType.Number && !isNumber)
                {
                    currentTokenType = TokenType.Number;
                    tokenType = TokenType.Number;
                }
                if (isNumber && tokenType == TokenType.Number && currentChar == '.')
                {
                    currentTokenType = TokenType.Number;
                }
                // The first dot after a digit keeps the number going, and the check above lets
                // that dot join once a digit follows. Trace '3.14,': '3' sees '.', isNumber
                // becomes true; '.' sees '1' and turns Number; '1' and '4' continue; ',' ends the
                // token as '3.14'.
                if (currentTokenType == TokenType.Number && nextChar == '.' && !isNumber)
                {
                    tokenType = TokenType.Number;
                    isNumber = true;
                }
                columnNumber++;
                if (currentTokenType == TokenType.Eol)
                {
                    lineNumber++;
                    columnNumber = 1;
                }
                currentToken += currentChar;
                // A class change ends the token; symbols other than minus stop after one
                // character, so '((' gives two tokens while a run of '-' stays together.
                if (currentTokenType != tokenType)
                {
                    readCount = 0;
                }
                else
                {
                    if (currentTokenType == TokenType.Symbol && currentChar != '-')
                    {
                        readCount = 0;
                    }
                    else
                    {
                        readCount = reader.Read(arrayChar, 0, 1);
                    }
                }
            }
            return currentTokenType;
        }
        
        /// <summary>
        /// Digits are tested before letters and newline before whitespace, so '\n' is Eol while
        /// '\r' and control characters are Whitespace; '_', '.' and '-' fall to Symbol.
        /// </summary>
        private static TokenType GetCharacterType(char character)
        {
            if (char.IsDigit(character))
            {
                return TokenType.Number;
            }
            if (char.IsLetter(character))
            {
                return TokenType.Word;
            }
            if (character == '\n')
            {
                return TokenType.Eol;
            }
            if (char.IsWhiteSpace(character) || char.IsControl(character))
            {
                return TokenType.Whitespace;
            }
            return TokenType.Symbol;
        }
        
        /// <summary>
        /// Skips Whitespace and Eol tokens; Eof is not skipped, so the loop ends at end of input.
        /// </summary>
        private TokenType NextNonWhitespaceToken()
        {
            TokenType tokenType;
            for (tokenType = NextTokenAny(); tokenType == TokenType.Whitespace || tokenType == TokenType.Eol; tokenType = NextTokenAny())
            {
            }
            return tokenType;
        }
    }
}
