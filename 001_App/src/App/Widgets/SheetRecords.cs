/*
 * Defines two immutable data holders: Notice pairs a numeric code with a title and body, and
 * ReleaseInfo holds a name, major and minor numbers and a list of tags. Both set every field once
 * in their constructors and expose them only through read-only accessors.
 */
using System.Collections.Generic;

namespace App.Widgets
{
    internal sealed class Notice
    {
        private readonly int code;

        private readonly string title;

        private readonly string body;

        public Notice(int code, string title, string body)
        {
            this.code = code;
            this.title = title;
            this.body = body;
        }

        public int Code
        {
            get { return code; }
        }

        public string Title()
        {
            return title;
        }

        public string Body
        {
            get { return body; }
        }
    }

    internal sealed class ReleaseInfo
    {
        private readonly string name;

        private readonly int major;

        private readonly int minor;

        private readonly IReadOnlyList<string> tags;

        public ReleaseInfo(string name, int major, int minor, IReadOnlyList<string> tags)
        {
            this.name = name;
            this.major = major;
            this.minor = minor;
            // The list reference is stored as given, so any later changes the caller makes to the
            // underlying list remain visible through Tags.
            this.tags = tags;
        }

        public string Name()
        {
            return name;
        }

        public int Major()
        {
            return major;
        }

        public int Minor()
        {
            return minor;
        }

        public IReadOnlyList<string> Tags()
        {
            return tags;
        }
    }
}
