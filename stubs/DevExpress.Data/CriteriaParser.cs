// Stand-in for DevExpress's data/filter part (DevExpress.Data.Filtering): reads criteria text into a CriteriaOperator tree.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DevExpress.Data.Filtering
{
    /// <summary>
    /// Reads criteria text: Or binds looser than And, And looser than Not, Not looser than a comparison
    /// (=, &lt;&gt;, &lt;, &gt;, &lt;=, &gt;=, Like, In (…), Is [Not] Null).
    /// </summary>
    internal sealed class CriteriaParser
    {
        /// <summary>
        /// These tokens have no arithmetic operators, unlike the DevExpress criteria language. A
        /// '-' is read only as the sign of a number written directly before it, so "[A] + 1" or
        /// "[A] - 1" throws a FormatException in the constructor. Between is read as a property
        /// name, which is then reported as an unexpected token.
        /// </summary>
        private static readonly Regex mToken = new Regex(
            @"\G\s*('(?:[^']|'')*'|#[^#]*#|-?\d+(?:\.\d+)?|\[[^\]]*\]|[A-Za-z_][\w.]*|<>|<=|>=|[=<>(),?])",
            RegexOptions.CultureInvariant);

        private static readonly HashSet<string> mKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "And", "Or", "Not", "In", "Like", "Is", "Null"
        };

        private readonly string mText;
        private readonly List<Group> mTokens = new List<Group>();
        private int mIndex;

        private CriteriaParser(string text)
        {
            mText = text;
            int position = 0;
            for (Match match = mToken.Match(text); match.Success; match = mToken.Match(text, position))
            {
                mTokens.Add(match.Groups[1]);
                position = match.Index + match.Length;
            }
            if (text.Substring(position).Trim().Length > 0)
            {
                throw new FormatException($"Unexpected '{text.Substring(position).Trim()[0]}' at position {position} in criteria: {text}");
            }
        }

        public static CriteriaOperator Parse(string text)
        {
            CriteriaParser parser = new CriteriaParser(text ?? "");
            if (parser.mTokens.Count == 0)
            {
                return null;
            }
            CriteriaOperator criteria = parser.ParseGroup(false);
            if (parser.mIndex < parser.mTokens.Count)
            {
                throw parser.Error();
            }
            return criteria;
        }

        private CriteriaOperator ParseGroup(bool isAnd)
        {
            List<CriteriaOperator> operands = new List<CriteriaOperator> { isAnd ? ParseNot() : ParseGroup(true) };
            while (Accept(isAnd ? "And" : "Or"))
            {
                operands.Add(isAnd ? ParseNot() : ParseGroup(true));
            }
            return operands.Count == 1 ? operands[0] : new GroupCriteria(isAnd, operands);
        }

        private CriteriaOperator ParseNot()
        {
            return Accept("Not") ? new NotCriteria(ParseNot()) : ParseComparison();
        }

        private CriteriaOperator ParseComparison()
        {
            CriteriaOperator left = ParseOperand();
            if (Accept("In"))
            {
                Expect("(");
                return new InCriteria(left, ParseList());
            }
            if (Accept("Is"))
            {
                bool not = Accept("Not");
                Expect("Null");
                return not ? new NotCriteria(new IsNullCriteria(left)) : new IsNullCriteria(left);
            }
            int type = Array.FindIndex(BinaryCriteria.Symbols, Accept);
            return type < 0 ? left : new BinaryCriteria((BinaryCriteriaType)type, left, ParseOperand());
        }

        private CriteriaOperator ParseOperand()
        {
            if (mIndex >= mTokens.Count)
            {
                throw Error();
            }
            string token = mTokens[mIndex++].Value;
            string inner = token.Length > 1 ? token.Substring(1, token.Length - 2) : "";
            switch (token[0])
            {
                case '(':
                    CriteriaOperator criteria = ParseGroup(false);
                    Expect(")");
                    return criteria;
                case '?':
                    return new ValueCriteria(null);
                case '\'':
                    return new ValueCriteria(inner.Replace("''", "'"));
                case '#':
                    return new ValueCriteria(DateTime.Parse(inner, CultureInfo.InvariantCulture));
                case '[':
                    return new PropertyCriteria(inner);
            }
            if (char.IsDigit(token[0]) || token[0] == '-')
            {
                return new ValueCriteria(int.TryParse(token, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int number)
                    ? number : decimal.Parse(token, CultureInfo.InvariantCulture));
            }
            if (bool.TryParse(token, out bool boolean))
            {
                return new ValueCriteria(boolean);
            }
            if (char.IsLetter(token[0]) || token[0] == '_')
            {
                if (Accept("("))
                {
                    return new FunctionCriteria(token, Accept(")") ? new List<CriteriaOperator>() : ParseList());
                }
                if (!mKeywords.Contains(token))
                {
                    return new PropertyCriteria(token);
                }
            }
            mIndex--;
            throw Error();
        }

        private List<CriteriaOperator> ParseList()
        {
            List<CriteriaOperator> items = new List<CriteriaOperator> { ParseGroup(false) };
            while (Accept(","))
            {
                items.Add(ParseGroup(false));
            }
            Expect(")");
            return items;
        }

        private bool Accept(string token)
        {
            if (mIndex < mTokens.Count && string.Equals(mTokens[mIndex].Value, token, StringComparison.OrdinalIgnoreCase))
            {
                mIndex++;
                return true;
            }
            return false;
        }

        private void Expect(string token)
        {
            if (!Accept(token))
            {
                throw Error();
            }
        }

        private FormatException Error()
        {
            return new FormatException(mIndex < mTokens.Count
                ? $"Unexpected '{mTokens[mIndex].Value}' at position {mTokens[mIndex].Index} in criteria: {mText}"
                : $"Unexpected end of criteria: {mText}");
        }
    }
}
