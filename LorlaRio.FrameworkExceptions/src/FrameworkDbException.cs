using System;
using System.Runtime.Serialization;
using System.Text;
using System.Data.Common;

namespace LorlaRio.FrameworkExceptions
{
    /// <summary>
    /// The exception that is thrown when an dbupdate error occurs.
    /// </summary>
    [Serializable]
    public class FrameworkDbException : DbException
    {
        /// <summary>
        /// Gets the original statement.
        /// </summary>
        public string OriginalStatement { get; private set; }

        /// <summary>
        /// Gets the original where.
        /// </summary>
        public string OriginalWhere { get; private set; }

        /// <summary>
        /// Gets the original orderby.
        /// </summary>
        public string OriginalOrderby { get; private set; }

        /// <summary>
        /// Gets the original having.
        /// </summary>
        public string OriginalHaving { get; private set; }

        /// <summary>
        /// Gets the converted statement.
        /// </summary>
        public string ConvertedStatement { get; private set; }

        /// <summary>
        /// Gets the details.
        /// </summary>
        public string Details
        {
            // Built anew on each read. The original and converted statements always print, with a
            // placeholder when empty; the other clauses print only when set.
            get
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("------- Original statement ------");
                if (!String.IsNullOrEmpty(OriginalStatement))
                {
                    InsertLines(sb, OriginalStatement);
                }
                else
                {
                    sb.AppendLine(" <no statement>");
                }

                if (!String.IsNullOrEmpty(OriginalWhere))
                {
                    sb.AppendLine();
                    sb.AppendLine("------- Additional Where clause ------");
                    InsertLines(sb, OriginalWhere);
                }

                if (!String.IsNullOrEmpty(OriginalOrderby))
                {
                    sb.AppendLine();
                    sb.AppendLine("------- Replacing Orderby clause ------");
                    InsertLines(sb, OriginalOrderby);
                }

                if (!String.IsNullOrEmpty(OriginalHaving))
                {
                    sb.AppendLine();
                    sb.AppendLine("------- Replacing Having clause ------");
                    InsertLines(sb, OriginalHaving);
                }

                sb.AppendLine();
                sb.AppendLine("------- Converted native statement ------");
                if (!String.IsNullOrEmpty(ConvertedStatement))
                {
                    InsertLines(sb, ConvertedStatement);
                }
                else
                {
                    sb.AppendLine(" <no statement>");
                }
                sb.AppendLine("-----------------------------------------");

                return sb.ToString();
            }
        }

        private static void InsertLines(StringBuilder sb, string text)
        {
            try
            {
                // Lines are broken near 180 characters, at a space, tab, parenthesis or comma. The
                // break character stays at the end of the line.
                int max_width = 180;

                int start = 0;
                while (start + max_width < text.Length)
                {
                    // LastIndexOfAny searches backward from start + max_width, so the break is the
                    // last separator within the next 181 characters.
                    int posNL = text.LastIndexOfAny(new char[] { ' ', '\t', '(', ')', ',' }, start + max_width);
                    // No separator in the window, so break at the next separator after start; that
                    // line is longer than max_width.
                    if (posNL < start)
                    {
                        posNL = text.IndexOfAny(new char[] { ' ', '\t', '(', ')', ',' }, start);
                        if (posNL < 0)
                        {
                            // No separator in the rest of the text, so the remainder becomes one
                            // long line.
                            sb.AppendLine(text.Substring(start, (text.Length - start)));
                            start = text.Length;
                        }
                        else
                        {
                            sb.AppendLine(text.Substring(start, posNL - start + 1));
                            start = posNL + 1;
                        }
                    }
                    else
                    {
                        sb.AppendLine(text.Substring(start, posNL - start + 1));
                        start = posNL + 1;
                    }
                }

                // Remainder of 180 characters or fewer; a 400-character text with no early
                // separator is still split once it finds one.
                if (start < text.Length)
                {
                    sb.AppendLine(text.Substring(start, (text.Length - start)));
                }
            }
            catch { } // always allow this to fail, as it is a cosmetic thing.
        }

        /// <summary>
        /// Erzeugen einer FrameworkDbException aus Serialisierten Daten
        /// </summary>
        /// <param name="info">Serialisierungs Umgebungs Daten</param>
        /// <param name="context">Stream mit serialisierten Daten dieser Exception</param>
        public FrameworkDbException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            OriginalStatement = info.GetString("OriginalStatement");
            OriginalWhere = info.GetString("OriginalWhere");
            OriginalOrderby = info.GetString("OriginalOrderby");
            OriginalHaving = info.GetString("OriginalHaving");
            ConvertedStatement = info.GetString("ConvertedStatement");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameworkDbException"/> class.
        /// </summary>
        /// <param name="message">The message which will be displayed.</param>
        public FrameworkDbException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameworkDbException"/> class.
        /// </summary>
        /// <param name="message">The message which will be displayed.</param>
        /// <param name="innerException">The inner exception.</param>
        public FrameworkDbException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameworkDbException"/> class.
        /// </summary>
        /// <param name="message">The message which will be displayed.</param>
        /// <param name="originalStatement">The original statement.</param>
        /// <param name="originalWhere">The original where.</param>
        /// <param name="originalOrderby">The original orderby.</param>
        /// <param name="originalHaving">The original having.</param>
        /// <param name="convertedStatement">The converted statement.</param>
        /// <param name="innerException">The inner exception.</param>
        public FrameworkDbException(string message, string originalStatement, string originalWhere,
            string originalOrderby, string originalHaving, string convertedStatement, Exception innerException)
            : base(message, innerException)
        {
            OriginalStatement = originalStatement;
            OriginalWhere = originalWhere;
            OriginalOrderby = originalOrderby;
            OriginalHaving = originalHaving;
            ConvertedStatement = convertedStatement;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameworkDbException"/> class.
        /// </summary>
        public FrameworkDbException() { }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // The leading newline puts the statement block on its own lines before the usual
            // exception text.
            return Environment.NewLine + Details + base.ToString();
        }

        /// <summary>
        /// Get object data.
        /// </summary>
        /// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Null values are stored with an explicit string type, so GetString reads back null
            // for clauses that were never set.
            info.AddValue("OriginalStatement", OriginalStatement, typeof(string));
            info.AddValue("OriginalWhere", OriginalWhere, typeof(string));
            info.AddValue("OriginalOrderby", OriginalOrderby, typeof(string));
            info.AddValue("OriginalHaving", OriginalHaving, typeof(string));
            info.AddValue("ConvertedStatement", ConvertedStatement, typeof(string));
        }
    }
}
