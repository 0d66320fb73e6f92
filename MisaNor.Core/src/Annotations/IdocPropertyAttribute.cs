using System;

namespace MisaNor.Core.Annotations
{
    /// <summary>
    /// Maps a property to a field of the IDoc-shaped JSON that IdocJsonConverter reads and writes.
    /// The idoc path is dotted, for example "IDOC.E1KNA1M.KUNNR"; its last segment is the JSON key.
    /// A property may carry one attribute per owner type: ForType picks the one that applies.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class IdocPropertyAttribute : Attribute
    {
        /// <summary>
        /// The IDoc root key that absolute paths may start with, whatever root a run uses.
        /// </summary>
        private const string IdocRoot = "IDOC";

        private readonly string _timeFormat;
        private readonly string _alternateTimeFormat;

        /// <summary>
        /// isCollection, flatten, fromParentIdoc, byPassWrapper and excludeFromParsing only occur
        /// on nested objects and lists, so each of them also marks the property as embedded.
        /// excludeFromParsing leaves the property without a path node of its own: its fields are
        /// read from and written into the parent's node.
        /// </summary>
        public IdocPropertyAttribute(string idoc = null, bool embeded = false, Type forType = null,
            string timeFormat = null, string format = null, string alternateTimeFormat = null,
            string parseFormat = null, bool getIgnore = false, bool forceBuildTreePath = false,
            bool isKey = false, bool bubbleUpWhenNotFound = true, bool isCollection = false,
            bool flatten = false, bool fromParentIdoc = false, bool excludeFromParsing = false,
            bool byPassWrapper = false, bool required = false)
        {
            Path = idoc;
            Embeded = embeded || isCollection || flatten || fromParentIdoc || byPassWrapper || excludeFromParsing;
            ForType = forType;
            _timeFormat = timeFormat;
            Format = format;
            _alternateTimeFormat = alternateTimeFormat;
            ParseFormat = parseFormat;
            GetIgnore = getIgnore;
            ForceBuildTreePath = forceBuildTreePath;
            IsKey = isKey;
            BubbleUpWhenNotFound = bubbleUpWhenNotFound;
            Required = required;
        }

        /// <summary>
        /// The dotted idoc path as given; null for embedded objects that merge into their parent.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// The path segments. A null path gives one empty segment.
        /// </summary>
        public string[] Paths => (Path ?? string.Empty).Split('.');

        /// <summary>
        /// The JSON key of the value: the last path segment.
        /// </summary>
        public string PropertyName => Paths[Paths.Length - 1];

        /// <summary>
        /// The owner type this mapping is for; null means every owner.
        /// </summary>
        public Type ForType { get; private set; }

        /// <summary>
        /// Named-argument form of ForType.
        /// </summary>
        public Type Type
        {
            get => ForType;
            set => ForType = value;
        }

        /// <summary>
        /// The wrapper the value is sent in, for example OrderRestWrapper; another name for
        /// ForType.
        /// </summary>
        public Type WrapperType
        {
            get => ForType;
            set => ForType = value;
        }

        /// <summary>
        /// The property holds an object or a list whose own annotated properties are mapped.
        /// </summary>
        public bool Embeded { get; }

        /// <summary>
        /// The property is skipped when reading.
        /// </summary>
        public bool GetIgnore { get; }

        /// <summary>
        /// Builds the intermediate path nodes for an embedded list below a parent node too.
        /// </summary>
        public bool ForceBuildTreePath { get; }

        public bool IsKey { get; }

        public bool BubbleUpWhenNotFound { get; }

        public bool Required { get; }

        /// <summary>
        /// Format for writing and first choice for reading; used for dates, and for times when no
        /// time format is given.
        /// </summary>
        public string Format { get; set; }

        /// <summary>
        /// Format tried when reading with Format fails, for example "yyyyMMdd" for data that is
        /// sent back as "yyyy-MM-dd".
        /// </summary>
        public string ParseFormat { get; set; }

        public string DateFormat => Format;

        public string TimeFormat => _timeFormat ?? Format;

        public string AlternateDateFormat => ParseFormat;

        public string AlternateTimeFormat => _alternateTimeFormat ?? ParseFormat;

        /// <summary>
        /// A dotted path is absolute when its first segment is the root key of the run or the
        /// IDoc root "IDOC"; the converter then rebuilds its nodes from the root. Other paths are
        /// relative: the value goes into the current node under its last segment.
        /// </summary>
        public bool PathIsAbsolute(string root)
        {
            var paths = Paths;
            return paths.Length > 1 && (paths[0] == root || paths[0] == IdocRoot);
        }
    }
}
