namespace LorlaRio.FrameworkExceptions
{
    namespace MultiLanguage
    {
        /// <summary>
        /// The multi language keys data class.
        /// </summary>
        [DocfxBrowsable]
        public class MLKey
        {
            /// <summary>
            /// Equality and hashing use only this value; a null value is allowed, and two keys with
            /// null values are equal.
            /// </summary>
            private readonly string _value;

            /// <summary>
            /// The beginning character string of a multi-language key.
            /// </summary>
            public const string KEY = "_key";

            /// <summary>
            /// The beginning character string of a multi-language key display format.
            /// </summary>
            public const string DISPLAY_FORMAT_START = "@";

            /// <summary>
            /// The end character string of a multi-language key display format.
            /// </summary>
            public const string DISPLAY_FORMAT_END = " - ";

            /// <summary>
            /// The complete format string of a multi-language key display format.
            /// <para>
            /// When using the value <c>hallo</c> and the text <c>Guten Tag</c>, the resulting display format is
            /// <para>
            /// <c>@hallo - Guten Tag</c>
            /// </para>
            /// </para>
            /// </summary>
            public const string DISPLAY_FORMAT = DISPLAY_FORMAT_START + "{0}" + DISPLAY_FORMAT_END + "{1}";

            /// <summary>
            /// The const MLKeys
            /// </summary>
            public const string MLKEYS = "MLKeys";

            /// <summary>
            /// The const translation status: untranslatable.
            /// </summary>
            public const string UNTRANSLATABLE = "untranslatable";

            /// <summary>
            /// Initializes a new instance of the <see cref="MLKey"/> class.
            /// </summary>
            /// <param name="value">The value.</param>
            [DocfxBrowsable]
            public MLKey(string value)
            {
                _value = value;
            }

            /// <summary>
            /// Returns a <see cref="string" /> that represents this instance.
            /// </summary>
            /// <returns>
            /// A <see cref="string" /> that represents this instance.
            /// </returns>
            [DocfxBrowsable]
            public override string ToString()
            {
                return _value;
            }

            /// <summary>
            /// Determines whether the specified value is the key value <see cref="KEY"/>.
            /// </summary>
            /// <param name="value">The value.</param>
            /// <returns>
            ///   <c>true</c> if the specified value is key; otherwise, <c>false</c>.
            /// </returns>
            public static bool IsKey(string value)
            {
                // An exact, case-sensitive match against '_key' only; a value that merely starts
                // with it does not count.
                return value == KEY;
            }

            /// <summary>
            /// Returns a hash code for this instance.
            /// </summary>
            /// <returns>
            /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
            /// </returns>
            public override int GetHashCode()
            {
                // Matches Equals, which also compares values with string ==, so equal keys get
                // equal hash codes.
                return _value?.GetHashCode() ?? 0;
            }

            /// <summary>
            /// Determines whether the specified <see cref="object" />, is equal to this instance.
            /// </summary>
            /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
            /// <returns><c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
            public override bool Equals(object? obj)
            {
                if (obj is not null)
                {
                    // Only exactly MLKey or a subclass can be equal; a plain string with the same
                    // text is not.
                    MLKey? mlk = obj as MLKey;
                    if (mlk is not null)
                    {
                        return mlk._value == _value;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The multi language keys data class with the text containing a key.
        /// </summary>
        [DocfxBrowsable]
        public class MLKeyText
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="MLKeyText"/> class.
            /// </summary>
            [DocfxBrowsable]
            public MLKeyText(MLKey mLKey, string text)
            {
                Key = mLKey;
                Text = text;
            }

            /// <summary>
            /// Gets the key.
            /// </summary>
            [DocfxBrowsable]
            public MLKey Key { get; }

            /// <summary>
            /// Gets the text.
            /// </summary>
            [DocfxBrowsable]
            public string Text { get; }
        }
    }
}
