using System;
using System.Text;
using System.Text.RegularExpressions;

namespace WelroRa.URIResource
{
    /// <summary>
    /// JSON词法分析器: a state machine over the characters of a JSON text. Each state is a handler
    /// that is given the next character (-1 at the end of the text) and says whether it took it;
    /// the handlers move between states through the FsmContext.
    /// </summary>
    class Lexer
    {
        //  记号: the characters { } [ ] , : stand for themselves
        public const int End = -1;
        public const int Text = 1;
        public const int Number = 2;
        //  true, false or null
        public const int Literal = 3;

        //  状态
        private const int StateStart = 0;
        private const int StateNumber = 1;
        private const int StateLiteral = 2;
        private const int StateString = 3;
        private const int StateEscape = 4;
        private const int StateUnicode = 5;

        private delegate bool StateHandler(FsmContext ctx, int c);

        private static readonly StateHandler[] handlers = { HandleStart, HandleNumber, HandleLiteral, HandleString, HandleEscape, HandleUnicode };

        private static readonly Regex number_format = new Regex(@"^-?(0|[1-9][0-9]*)(\.[0-9]+)?([eE][+-]?[0-9]+)?$");

        private readonly FsmContext context;
        private readonly string json;
        private int position;
        private readonly StringBuilder buffer = new StringBuilder();
        //  \uXXXX: the hex digits still to come and the value so far
        private int unicode_digits;
        private int unicode_value;

        public Lexer(string json)
        {
            this.json = json;
            context = new FsmContext();
            context.L = this;
        }

        /// <summary>
        /// The kind of the last token read: End, Text, Number, Literal or a punctuation character.
        /// </summary>
        public int Token;

        /// <summary>
        /// The text of the last string, number or literal, escapes resolved.
        /// </summary>
        public string StringValue;

        /// <summary>
        /// Reads the next token; false at the end of the text. Invalid text throws FormatException.
        /// </summary>
        public bool NextToken()
        {
            buffer.Length = 0;
            context.NextState = StateStart;
            context.Return = false;
            while (!context.Return)
            {
                int c = position < json.Length ? json[position] : -1;
                if (handlers[context.NextState](context, c)) position++;
            }
            StringValue = buffer.ToString();
            return Token != End;
        }

        public FormatException Error(string message)
        {
            return new FormatException(string.Format("{0} at position {1} of the JSON text", message, position));
        }

        private void Emit(int token)
        {
            Token = token;
            context.Return = true;
        }

        private static bool HandleStart(FsmContext ctx, int c)
        {
            switch (c)
            {
                case ' ': case '\t': case '\n': case '\r':
                    return true;
                case '{': case '}': case '[': case ']': case ',': case ':':
                    ctx.L.Emit(c);
                    return true;
                case '"':
                    ctx.NextState = StateString;
                    return true;
                case -1:
                    ctx.L.Emit(End);
                    return false;
            }
            if (c == '-' || (c >= '0' && c <= '9')) ctx.NextState = StateNumber;
            else if (c >= 'a' && c <= 'z') ctx.NextState = StateLiteral;
            else throw ctx.L.Error("Unexpected character");
            return false;
        }

        private static bool HandleNumber(FsmContext ctx, int c)
        {
            if (c >= 0 && "0123456789+-.eE".IndexOf((char)c) >= 0)
            {
                ctx.L.buffer.Append((char)c);
                return true;
            }
            if (!number_format.IsMatch(ctx.L.buffer.ToString())) throw ctx.L.Error("Invalid number");
            ctx.L.Emit(Number);
            return false;
        }

        private static bool HandleLiteral(FsmContext ctx, int c)
        {
            if (c >= 'a' && c <= 'z')
            {
                ctx.L.buffer.Append((char)c);
                return true;
            }
            string word = ctx.L.buffer.ToString();
            if (word != "true" && word != "false" && word != "null") throw ctx.L.Error("Invalid literal");
            ctx.L.Emit(Literal);
            return false;
        }

        private static bool HandleString(FsmContext ctx, int c)
        {
            if (c == '"') ctx.L.Emit(Text);
            else if (c == '\\')
            {
                // The escape states come back here when the escape is done.
                ctx.StateStack = StateString;
                ctx.NextState = StateEscape;
            }
            else if (c < 0) throw ctx.L.Error("Unterminated string");
            else if (c < ' ') throw ctx.L.Error("Control character in string");
            else ctx.L.buffer.Append((char)c);
            return true;
        }

        private static bool HandleEscape(FsmContext ctx, int c)
        {
            int index = c < 0 ? -1 : "\"\\/bfnrt".IndexOf((char)c);
            if (c == 'u')
            {
                ctx.L.unicode_digits = 4;
                ctx.L.unicode_value = 0;
                ctx.NextState = StateUnicode;
                return true;
            }
            if (index < 0) throw ctx.L.Error("Invalid escape");
            ctx.L.buffer.Append("\"\\/\b\f\n\r\t"[index]);
            ctx.NextState = ctx.StateStack;
            return true;
        }

        private static bool HandleUnicode(FsmContext ctx, int c)
        {
            int digit = c < 0 ? -1 : "0123456789abcdef".IndexOf(char.ToLowerInvariant((char)c));
            if (digit < 0) throw ctx.L.Error("Invalid \\u escape");
            ctx.L.unicode_value = ctx.L.unicode_value * 16 + digit;
            if (--ctx.L.unicode_digits == 0)
            {
                ctx.L.buffer.Append((char)ctx.L.unicode_value);
                ctx.NextState = ctx.StateStack;
            }
            return true;
        }
    }
}
