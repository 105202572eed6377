namespace NativeInterop
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using Zennetia.SyraLor;
    
    
    internal class WktScanner
    {
        
        private const char Eol = '\n';
        
        /// <summary>
        /// Kind given to the end-of-input token, which is reached through start-table state -1.
        /// </summary>
        private const int EofSymbol = 0;
        
        /// <summary>
        /// Kind 12 marks text that matched no token; Scan begins each token with recKind at this
        /// value, and ReadAheadToken passes over kinds above MaxSymbol.
        /// </summary>
        private const int MaxSymbol = 12;
        
        private const int NoSymbol = 12;
        
        /// <summary>
        /// Case-preserved copy of the current character; ch itself is lowercased, so keywords match
        /// in any case while token text keeps the input's spelling.
        /// </summary>
        private char originalChar;
        
        public CharSource Source;
        
        private Token token;
        
        /// <summary>
        /// Current character, lowercased, or 65536, which the scanner treats as end of input; that
        /// value lies outside the char range, so it can't clash with real text.
        /// </summary>
        private int ch;
        
        /// <summary>
        /// Source position taken before the current character was read, so it marks where ch
        /// starts; tokens record it and rewinds seek back to it.
        /// </summary>
        private int pos;
        
        /// <summary>
        /// Zero-based index of the current character; it starts at -1 so the first NextCh makes it
        /// 0.
        /// </summary>
        private int charPos;
        
        private int col;
        
        private int line;
        
        /// <summary>
        /// Number of line breaks crossed by the last block comment, which NextCh replays as that
        /// many '\n' characters.
        /// </summary>
        private int oldEols;
        
        /// <summary>
        /// Maps a lowercased first character to the state Scan starts in; characters missing from
        /// the table start in state 0.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<int, int> start;
        
        /// <summary>
        /// Last token handed out through the buffer (a blank token at first); its Next chain holds
        /// the tokens that lookahead has already scanned.
        /// </summary>
        private Token tokens;
        
        /// <summary>
        /// Lookahead cursor in the tokens chain, advanced by ReadAheadToken and reset to tokens.
        /// </summary>
        private Token peekToken;
        
        private int tokenLength;
        
        /// <summary>
        /// Digits start an unsigned number (state 2), '+' and '-' a signed one (state 1), 'p' and
        /// 'l' the keyword paths, 'z', '(', ')' and ',' one-character tokens, and the end marker
        /// 65536 the end state -1.
        /// </summary>
        static WktScanner()
        {
            start = new System.Collections.Generic.Dictionary<int, int>(128);
            // Digits
            for (int i = 48; (i <= 57); i = (i + 1))
            {
                start[i] = 2;
            }
            for (int i = 43; (i <= 43); i = (i + 1))
            {
                start[i] = 1;
            }
            for (int i = 45; (i <= 45); i = (i + 1))
            {
                start[i] = 1;
            }
            start[112] = 12;
            start[122] = 5;
            start[40] = 6;
            start[41] = 7;
            start[108] = 13;
            start[44] = 11;
            start[65536] = -1;
        }
        
        /// <summary>
        /// AddCh doubles this buffer when it is full, so a token may be longer than 128 characters.
        /// </summary>
        private char[] tokenText = new char[128];
        
        /// <summary>
        /// Opens the file read-only while letting other readers share it; an IOException, which
        /// includes a missing file, is rethrown as a WktParseException naming the file.
        /// </summary>
        public WktScanner(string fileName)
        {
            try
            {
                System.IO.Stream stream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                Source = new CharSource(stream, false);
                Init();
            }
            catch (System.IO.IOException)
            {
                throw new WktParseException(("Cannot open file " + fileName));
            }
        }
        
        /// <summary>
        /// Reads from a caller-supplied stream; unlike the file constructor it passes true as
        /// CharSource's flag.
        /// </summary>
        public WktScanner(System.IO.Stream stream)
        {
            Source = new CharSource(stream, true);
            Init();
        }
        
        /// <summary>
        /// Must run before any scanning: it primes ch with the first real character and sets up the
        /// token list.
        /// </summary>
        private void Init()
        {
            // Starting at -1 lets the first NextCh move pos and charPos onto the first character.
            pos = -1;
            line = 1;
            col = 0;
            charPos = -1;
            oldEols = 0;
            NextCh();
            // A leading 0xEF must be followed by 0xBB 0xBF (the UTF-8 byte order mark); any other
            // pair aborts with both bytes shown in hex.
            if ((ch == 239))
            {
                NextCh();
                int second = ch;
                NextCh();
                int third = ch;
                if (((second != 187) 
                            || (third != 191)))
                {
                    throw new WktParseException(string.Format("illegal byte order mark: EF {0,2:X} {1,2:X}", second, third));
                }
                // After the mark, reading goes through Utf8BomSource, and col and charPos restart
                // so the mark's three bytes don't count as characters.
                Source = new Utf8BomSource(Source);
                col = 0;
                charPos = -1;
                NextCh();
            }
            // Both list pointers start at one blank token that acts as the head of the lookahead
            // chain.
            peekToken = (tokens = new Token());
        }
        
        /// <summary>
        /// Advances ch by one character; pending comment line breaks are served first, without
        /// reading the source or touching line, which already advanced while the comment was read.
        /// </summary>
        private void NextCh()
        {
            if ((this.oldEols > 0))
            {
                this.ch = 10;
                this.oldEols = (this.oldEols - 1);
            }
            else
            {
                this.pos = this.Source.Pos;
                this.ch = this.Source.Read();
                this.col = (this.col + 1);
                this.charPos = (this.charPos + 1);
                // A lone CR becomes LF so it counts as a line break; in a CR LF pair the CR stays
                // 13, Scan skips it as a blank, and the following LF counts the line.
                if (((this.ch == 13) 
                            && (this.Source.Peek() != 10)))
                {
                    this.ch = 10;
                }
                if ((this.ch == 10))
                {
                    this.line = (this.line + 1);
                    this.col = 0;
                }
            }
            // The end marker is left unchanged, because casting 65536 to char would truncate it to
            // 0.
            if ((this.ch != 65536))
            {
                this.originalChar = ((char)(this.ch));
                this.ch = char.ToLower(((char)(this.ch)), System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        
        /// <summary>
        /// Appends the current character to tokenText and advances; at end of input nothing is
        /// appended and ch stays at the end marker.
        /// </summary>
        private void AddCh()
        {
            // Growing before the store keeps the index in range: a full buffer of 128 becomes 256.
            if ((this.tokenLength == this.tokenText.Length))
            {
                char[] larger = new char[(2 * this.tokenText.Length)];
                System.Array.Copy(this.tokenText, 0, larger, 0, this.tokenText.Length);
                this.tokenText = larger;
            }
            if ((this.ch != 65536))
            {
                this.tokenText[this.tokenLength] = this.originalChar;
                this.NextCh();
                this.tokenLength = (this.tokenLength + 1);
            }
        }
        
        private bool SkipComment()
        {
            int level = 1;
            int pos0 = pos;
            int line0 = line;
            int col0 = col;
            int charPos0 = charPos;
            NextCh();
            if ((this.ch == 42))
            {
                NextCh();
                for (;;)
                {
                    if ((this.ch == 42))
                    {
                        NextCh();
                        if ((this.ch == 47))
                        {
                            level = (level - 1);
                            if ((level == 0))
                            {
                                // The count of lines crossed by the comment is kept so that NextCh
                                // can pass them on as '\n' characters.
                                oldEols = (this.line - line0);
                                NextCh();
                                return true;
                            }
                            NextCh();
                        }
                    }
                    else
                    {
                        if ((ch == 47))
                        {
                            NextCh();
                            if ((ch == 42))
                            {
                                level = (level + 1);
                                NextCh();
                            }
                        }
                        else
                        {
                            if ((ch == 65536))
                            {
                                return false;
                            }
                            this.NextCh();
                        }
                    }
                }
            }
            // Not a comment: seek back to the '/', re-read it, then restore the counters that the
            // extra NextCh calls advanced.
            this.Source.Pos = pos0;
            NextCh();
            this.line = line0;
            this.col = col0;
            this.charPos = charPos0;
            return false;
        }
        
        /// <summary>
        /// Returns the next token: skips spaces, tabs and CRs (LF is not among them), then
        /// comments, records where the token starts, and lets the state loop consume characters
        /// until a state sets Kind.
        /// </summary>
        private Token Scan()
        {
            while (((this.ch == 32) 
                        || ((this.ch == 9) 
                        || (this.ch == 13))))
            {
                this.NextCh();
            }
            if (((this.ch == 47) 
                        && this.SkipComment()))
            {
                // Recursing handles several comments in a row and any blanks between them.
                return this.Scan();
            }
            // recKind and recEnd remember the longest prefix accepted so far; 12 means none yet.
            int recKind = 12;
            int recEnd = pos;
            token = new Token();
            token.Position = pos;
            token.Column = col;
            token.Line = line;
            // Length holds the starting charPos here rather than a length; ResetToTokenEnd
            // restores charPos from it.
            token.Length = charPos;
            int state;
            if (start.ContainsKey(ch))
            {
                state = start[ch];
            }
            else
            {
                state = 0;
            }
            tokenLength = 0;
            // The first character is consumed before the loop, so each state looks at the
            // character after it; an unknown first character therefore becomes a one-character
            // no-symbol token.
            this.AddCh();
            for (;;)
            {
                switch (state)
                {
                    // End of input: kind 0 with empty text, because AddCh appends nothing at the
                    // end marker.
                    case -1:
                        this.token.Kind = 0;
                        break;
                    // Dead end. If a shorter token was accepted earlier, the text is cut back to
                    // it and the source rewound: for "12.x", recEnd is the position of '.',
                    // tokenLength becomes 2, the token is the number "12", and the next scan
                    // starts at '.'.
                    case 0:
                        if ((recKind != 12))
                        {
                            tokenLength = (recEnd - this.token.Position);
                            this.ResetToTokenEnd();
                        }
                        this.token.Kind = recKind;
                        break;
                    // A sign must be followed by a digit; "+x" ends as a no-symbol token holding
                    // just '+'.
                    case 1:
                        if (((this.ch < 48) 
                                    || (this.ch > 57)))
                        {
                            state = 0;
                            continue;
                        }
                        this.AddCh();
                        state = 2;
                        continue;
                    // Integer digits: each pass moves the accepted end, so a failed fraction can
                    // fall back to the integer part.
                    case 2:
                        for (;;)
                        {
                            recEnd = pos;
                            recKind = 1;
                            if (((this.ch < 48) 
                                        || (this.ch > 57)))
                            {
                                break;
                            }
                            this.AddCh();
                        }
                        // A '.' needs at least one digit after it (state 3); otherwise state 0
                        // falls back to the integer.
                        if ((this.ch == 46))
                        {
                            this.AddCh();
                            state = 3;
                            continue;
                        }
                        this.token.Kind = 1;
                        break;
                    case 3:
                        if (((this.ch < 48) 
                                    || (this.ch > 57)))
                        {
                            state = 0;
                            continue;
                        }
                        this.AddCh();
                        state = 4;
                        continue;
                    case 4:
                        for (;;)
                        {
                            recEnd = pos;
                            recKind = 1;
                            if (((this.ch < 48) 
                                        || (this.ch > 57)))
                            {
                                break;
                            }
                            this.AddCh();
                        }
                        if ((this.ch == 46))
                        {
                            this.AddCh();
                            state = 3;
                            continue;
                        }
                        this.token.Kind = 1;
                        break;
                    // States 5 to 11 are final: z, '(', ')', pointz, linestringz, polygonz and ','
                    // give kinds 3, 4, 5, 6, 8, 10 and 11.
                    case 5:
                        this.token.Kind = 3;
                        break;
                    case 6:
                        this.token.Kind = 4;
                        break;
                    case 7:
                        this.token.Kind = 5;
                        break;
                    case 8:
                        this.token.Kind = 6;
                        break;
                    case 9:
                        this.token.Kind = 8;
                        break;
                    case 10:
                        this.token.Kind = 10;
                        break;
                    case 11:
                        this.token.Kind = 11;
                        break;
                    // States 12 to 31 match the keywords one letter at a time: 'p' leads to point
                    // or polygon, 'l' to linestring. A wrong letter drops to state 0 and gives a
                    // no-symbol token of the letters read, such as "poi" for "poix", leaving the
                    // 'x' for the next scan.
                    case 12:
                        if ((this.ch == 111))
                        {
                            this.AddCh();
                            state = 14;
                            continue;
                        }
                        state = 0;
                        continue;
                    case 13:
                        if ((this.ch == 105))
                        {
                            this.AddCh();
                            state = 15;
                            continue;
                        }
                        state = 0;
                        continue;
                    case 14:
                        if ((this.ch == 105))
                        {
                            this.AddCh();
                            state = 16;
                            continue;
                        }
                        if ((this.ch == 108))
                        {
                            this.AddCh();
                            state = 17;
                            continue;
                        }
                        state = 0;
                        continue;
                    case 15:
                        if ((this.ch == 110))
                        {
                            this.AddCh();
                            state = 18;
                            continue;
                        }
                        state = 0;
                        continue;
                    case 16:
                        if ((this.ch == 110))
                        {
                            this.AddCh();
                            state = 19;
                            continue;
                        }
                        state = 0;
                        continue;
                    case 17:
                        if ((this.ch == 121))
                        {
                            this.AddCh();
                            state = 20;
                            continue;
                        }
                        state = 0;
                        continue;
                    case 18:
                        if ((this.ch == 101))
                        {
                            this.AddCh();
                            state = 21;
                            continue;
                        }
                        state = 0;
                        continue;
                    case 19:
                        if ((this.ch == 116))
                        {
                            this.AddCh();
                            state = 22;
                            continue;
                        }
                        state = 0;
                        continue;
                    case 20:
                        if ((this.ch == 103))
                        {
                            this.AddCh();
                            state = 23;
                            continue;
                        }
                        state = 0;
                        continue;
                    case 21:
                        if ((this.ch == 115))
                        {
                            this.AddCh();
                            state = 24;
                            continue;
                        }
                        state = 0;
                        continue;
                    // "point" is complete: it is accepted as kind 2 unless a 'z' follows directly,
                    // which gives kind 6; so "points" yields "point" and leaves 's' for the next
                    // token.
                    case 22:
                        recEnd = pos;
                        recKind = 2;
                        if ((this.ch == 122))
                        {
                            this.AddCh();
                            state = 8;
                            continue;
                        }
                        this.token.Kind = 2;
                        break;
                    case 23:
                        if ((this.ch == 111))
                        {
                            this.AddCh();
                            state = 25;
                            continue;
                        }
                        state = 0;
                        continue;
                    case 24:
                        if ((this.ch == 116))
                        {
                            this.AddCh();
                            state = 26;
                            continue;
                        }
                        state = 0;
                        continue;
                    case 25:
                        if ((this.ch == 110))
                        {
                            this.AddCh();
                            state = 27;
                            continue;
                        }
                        state = 0;
                        continue;
                    case 26:
                        if ((this.ch == 114))
                        {
                            this.AddCh();
                            state = 28;
                            continue;
                        }
                        state = 0;
                        continue;
                    // "polygon" is accepted as kind 9, or as kind 10 when a 'z' follows directly.
                    case 27:
                        recEnd = pos;
                        recKind = 9;
                        if ((this.ch == 122))
                        {
                            this.AddCh();
                            state = 10;
                            continue;
                        }
                        this.token.Kind = 9;
                        break;
                    case 28:
                        if ((this.ch == 105))
                        {
                            this.AddCh();
                            state = 29;
                            continue;
                        }
                        state = 0;
                        continue;
                    case 29:
                        if ((this.ch == 110))
                        {
                            this.AddCh();
                            state = 30;
                            continue;
                        }
                        state = 0;
                        continue;
                    case 30:
                        if ((this.ch == 103))
                        {
                            this.AddCh();
                            state = 31;
                            continue;
                        }
                        state = 0;
                        continue;
                    // "linestring" is accepted as kind 7, or as kind 8 when a 'z' follows
                    // directly.
                    case 31:
                        recEnd = pos;
                        recKind = 7;
                        if ((this.ch == 122))
                        {
                            this.AddCh();
                            state = 9;
                            continue;
                        }
                        this.token.Kind = 7;
                        break;
                    default:
                        break;
                }
                break;
            }
            // Text comes from the case-preserved characters, so "POINT" keeps its capitals even
            // though it matched the lowercase path.
            this.token.Text = new string(this.tokenText, 0, this.tokenLength);
            return this.token;
        }
        
        /// <summary>
        /// Seeks back to the token start, re-reads its first character, restores the counters saved
        /// in the token, then reads tokenLength more characters so ch lands just past the accepted
        /// text.
        /// </summary>
        private void ResetToTokenEnd()
        {
            this.Source.Pos = this.token.Position;
            this.NextCh();
            this.line = this.token.Line;
            this.col = this.token.Column;
            this.charPos = this.token.Length;
            for (int i = 0; (i < this.tokenLength); i = (i + 1))
            {
                this.NextCh();
            }
        }
        
        /// <summary>
        /// Consumes a token. A token already buffered by lookahead is returned first and also
        /// becomes the new peek start; with nothing buffered, it scans directly without linking, so
        /// a later peek extends the chain from the previous token, which still has no successor.
        /// </summary>
        public Token NextToken()
        {
            if ((this.tokens.Next == null))
            {
                return this.Scan();
            }
            this.peekToken = (this.tokens = this.tokens.Next);
            return this.tokens;
        }
        
        /// <summary>
        /// Peeks without consuming: each call moves one token further down the chain, scanning and
        /// linking a new token when the chain ends, so NextToken later returns the same tokens in
        /// order.
        /// </summary>
        public Token ReadAheadToken()
        {
            do
            {
                if ((this.peekToken.Next == null))
                {
                    this.peekToken.Next = this.Scan();
                }
                this.peekToken = this.peekToken.Next;
            }
            while ((this.peekToken.Kind > 12));
            return this.peekToken;
        }
        
        /// <summary>
        /// Moves the peek cursor back so that the next ReadAheadToken returns the token NextToken
        /// will return next.
        /// </summary>
        public void ResetPeek()
        {
            this.peekToken = this.tokens;
        }
    }
}
