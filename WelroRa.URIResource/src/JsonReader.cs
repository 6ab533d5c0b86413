using System.Collections.Generic;
using System.Globalization;

namespace WelroRa.URIResource
{
    /// <summary>
    /// JSON读取器: reads the tokens of a JSON text one at a time, and checks that the text is one
    /// JSON value with nothing after it. Invalid text throws FormatException.
    /// </summary>
    public class JsonReader
    {
        //  下一个记号可以是什么
        private const int ExpectValue = 0;
        private const int ExpectValueOrEnd = 1;     // after [
        private const int ExpectNameOrEnd = 2;      // after {
        private const int ExpectName = 3;           // after , in an object
        private const int ExpectColon = 4;
        private const int ExpectCommaOrEnd = 5;     // after a value in an object or array
        private const int ExpectNothing = 6;        // after the whole value

        private readonly Lexer lexer;
        //  打开的对象和数组: ObjectStart or ArrayStart, the innermost on top
        private readonly Stack<JsonToken> open = new Stack<JsonToken>();
        private int expect = ExpectValue;

        public JsonReader(string json)
        {
            lexer = new Lexer(json);
        }

        public JsonToken Token { get; private set; }

        /// <summary>
        /// A string for String and PropertyName; an int, long or double for a number, by its size
        /// and form; a bool for Boolean; otherwise null.
        /// </summary>
        public object Value { get; private set; }

        /// <summary>
        /// Reads the next token; false, with Token None, after the end of the value.
        /// </summary>
        public bool Read()
        {
            Value = null;
            while (true)
            {
                if (!lexer.NextToken())
                {
                    if (expect != ExpectNothing) throw lexer.Error("Unexpected end");
                    Token = JsonToken.None;
                    return false;
                }
                int t = lexer.Token;
                bool inObject = open.Count > 0 && open.Peek() == JsonToken.ObjectStart;

                if (t == ',' && expect == ExpectCommaOrEnd)
                    expect = inObject ? ExpectName : ExpectValue;
                else if (t == ':' && expect == ExpectColon)
                    expect = ExpectValue;
                else if (t == Lexer.Text && (expect == ExpectNameOrEnd || expect == ExpectName))
                {
                    Token = JsonToken.PropertyName;
                    Value = lexer.StringValue;
                    expect = ExpectColon;
                    return true;
                }
                else if ((t == '}' && inObject && (expect == ExpectNameOrEnd || expect == ExpectCommaOrEnd)) ||
                         (t == ']' && !inObject && (expect == ExpectValueOrEnd || expect == ExpectCommaOrEnd)))
                {
                    open.Pop();
                    Token = t == '}' ? JsonToken.ObjectEnd : JsonToken.ArrayEnd;
                    EndValue();
                    return true;
                }
                else if (t == '{' && (expect == ExpectValue || expect == ExpectValueOrEnd))
                {
                    Token = JsonToken.ObjectStart;
                    open.Push(Token);
                    expect = ExpectNameOrEnd;
                    return true;
                }
                else if (t == '[' && (expect == ExpectValue || expect == ExpectValueOrEnd))
                {
                    Token = JsonToken.ArrayStart;
                    open.Push(Token);
                    expect = ExpectValueOrEnd;
                    return true;
                }
                else if ((t == Lexer.Text || t == Lexer.Number || t == Lexer.Literal) &&
                         (expect == ExpectValue || expect == ExpectValueOrEnd))
                {
                    ReadSimpleValue(t);
                    EndValue();
                    return true;
                }
                else
                    throw lexer.Error("Unexpected token");
            }
        }

        private void ReadSimpleValue(int t)
        {
            string text = lexer.StringValue;
            int i;
            long l;

            if (t == Lexer.Text)
            {
                Token = JsonToken.String;
                Value = text;
            }
            else if (t == Lexer.Literal)
            {
                Token = text == "null" ? JsonToken.Null : JsonToken.Boolean;
                if (text != "null") Value = text == "true";
            }
            else if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
            {
                Token = JsonToken.Int;
                Value = i;
            }
            else if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
            {
                Token = JsonToken.Long;
                Value = l;
            }
            else
            {
                Token = JsonToken.Double;
                Value = double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// After a whole value: at the top level only white space may follow it.
        /// </summary>
        private void EndValue()
        {
            if (open.Count > 0)
                expect = ExpectCommaOrEnd;
            else
            {
                expect = ExpectNothing;
                if (lexer.NextToken()) throw lexer.Error("Text after the JSON value");
            }
        }
    }
}
