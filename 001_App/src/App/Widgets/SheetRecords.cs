/*
 * Defines two immutable data holders: Notice pairs a column number with a caption and value, and
 * ReleaseInfo holds a sheet name, two counts and a list of captions. Both set every field once
 * in their constructors and expose them only through read-only accessors.
 */
using System.Collections.Generic;

namespace App.Widgets
{
    internal sealed class Notice
    {
        private readonly int column;

        private readonly string caption;

        private readonly string value;

        public Notice(int column, string caption, string value)
        {
            this.column = column;
            this.caption = caption;
            this.value = value;
        }

        public int Column
        {
            get { return column; }
        }

        public string Caption()
        {
            return caption;
        }

        public string Value
        {
            get { return value; }
        }
    }

    internal sealed class ReleaseInfo
    {
        private readonly string name;

        private readonly int entryCount;

        private readonly int nonZeroCount;

        private readonly IReadOnlyList<string> captionsWithoutValue;

        public ReleaseInfo(string name, int entryCount, int nonZeroCount, IReadOnlyList<string> captionsWithoutValue)
        {
            this.name = name;
            this.entryCount = entryCount;
            this.nonZeroCount = nonZeroCount;
            // The list reference is stored as given, so any later changes the caller makes to the
            // underlying list remain visible through CaptionsWithoutValue.
            this.captionsWithoutValue = captionsWithoutValue;
        }

        public string Name()
        {
            return name;
        }

        public int EntryCount()
        {
            return entryCount;
        }

        public int NonZeroCount()
        {
            return nonZeroCount;
        }

        public IReadOnlyList<string> CaptionsWithoutValue()
        {
            return captionsWithoutValue;
        }
    }
}
