/*
 * Maps the partwise MusicXML tree to classes for XmlSerializer: score, parts, measures, then each
 * measure's notes, attributes, directions, sounds and barlines. A collection property marked
 * XmlElement takes repeated sibling elements directly, with no wrapper element. Numeric values the
 * schema makes optional are paired with a Specified flag. That flag is how readers tell an absent
 * value from a real zero. Barline location gets the schema default in code, so readers never see
 * an unset location. Enum-typed values rely on the text maps in Enums. Collections start out
 * empty, so readers can enumerate them without null checks when an element is missing.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace MusicXmlSchema
{
    /// <summary>
    /// MusicXML 4.0 score-partwise document: parts, each a list of measures. Only the elements the app reads
    /// are mapped; XmlSerializer skips the others.
    /// </summary>
    [XmlRoot("score-partwise", Namespace = "")]
    public class ScorePartwise
    {
        [XmlElement("movement-title")]
        public string MovementTitle { get; set; }

        [XmlElement("identification")]
        public Identification Identification { get; set; }

        /// <summary>
        /// Each &lt;part&gt; child of the root becomes one list entry in document order.
        /// </summary>
        [XmlElement("part")]
        public Collection<ScorePartwisePart> Part { get; set; } = new Collection<ScorePartwisePart>();
    }

    public class Identification
    {
        [XmlElement("creator")]
        public Collection<TypedText> Creator { get; set; } = new Collection<TypedText>();
    }

    public class TypedText
    {
        [XmlText]
        public string Value { get; set; }
    }

    public class ScorePartwisePart
    {
        [XmlElement("measure")]
        public Collection<ScorePartwisePartMeasure> Measure { get; set; } = new Collection<ScorePartwisePartMeasure>();
    }

    /// <summary>
    /// One measure. The music-data choice of the schema is kept as one list per element kind.
    /// </summary>
    public class ScorePartwisePartMeasure
    {
        /// <summary>
        /// Separate lists keep the order within each element kind, but not how notes interleave
        /// with attributes, directions or barlines inside the measure.
        /// </summary>
        [XmlElement("note")]
        public Collection<Note> Note { get; set; } = new Collection<Note>();

        [XmlElement("attributes")]
        public Collection<Attributes> Attributes { get; set; } = new Collection<Attributes>();

        [XmlElement("direction")]
        public Collection<Direction> Direction { get; set; } = new Collection<Direction>();

        [XmlElement("sound")]
        public Collection<Sound> Sound { get; set; } = new Collection<Sound>();

        [XmlElement("barline")]
        public Collection<Barline> Barline { get; set; } = new Collection<Barline>();
    }

    public class Attributes
    {
        [XmlElement("divisions")]
        public decimal Divisions { get; set; }

        /// <summary>
        /// XmlSerializer sets this when &lt;divisions&gt; is present, so a Divisions of 0 with this
        /// false means the measure did not set divisions.
        /// </summary>
        [XmlIgnore]
        public bool DivisionsSpecified { get; set; }

        [XmlElement("key")]
        public Collection<Key> Key { get; set; } = new Collection<Key>();

        [XmlElement("time")]
        public Collection<Time> Time { get; set; } = new Collection<Time>();
    }

    public class Key
    {
        /// <summary>
        /// Negative values count flats and positive values count sharps, as in the MusicXML key
        /// element.
        /// </summary>
        [XmlElement("fifths")]
        public int Fifths { get; set; }

        [XmlElement("mode")]
        public string Mode { get; set; }
    }

    public class Time
    {
        [XmlElement("beats")]
        public Collection<string> Beats { get; set; } = new Collection<string>();

        [XmlElement("beat-type")]
        public Collection<string> BeatType { get; set; } = new Collection<string>();
    }

    public class Direction
    {
        [XmlElement("sound")]
        public Sound Sound { get; set; }
    }

    public class Sound
    {
        /// <summary>Quarter notes per minute.</summary>
        [XmlAttribute("tempo")]
        public decimal Tempo { get; set; }

        /// <summary>
        /// This is false when the tempo attribute is missing, in which case Tempo reads 0 and
        /// should not be used.
        /// </summary>
        [XmlIgnore]
        public bool TempoSpecified { get; set; }
    }

    public class Barline
    {
        [XmlElement("bar-style")]
        public BarStyleColor BarStyle { get; set; }

        [XmlElement("ending")]
        public Ending Ending { get; set; }

        [XmlElement("repeat")]
        public Repeat Repeat { get; set; }

        /// <summary>The schema's default is right.</summary>
        [XmlAttribute("location")]
        [System.ComponentModel.DefaultValue(BarlineLocation.Right)]
        public BarlineLocation Location { get; set; } = BarlineLocation.Right;
    }

    public class BarStyleColor
    {
        /// <summary>
        /// The element text must be one of the BarStyle XmlEnum strings; any other text makes
        /// deserialization fail.
        /// </summary>
        [XmlText]
        public BarStyle Value { get; set; }
    }

    public class Repeat
    {
        [XmlAttribute("direction")]
        public BackwardForward Direction { get; set; }
    }

    public class Ending
    {
        /// <summary>
        /// A string, because the schema allows lists such as "1, 2" for an ending shared by several
        /// passes.
        /// </summary>
        [XmlAttribute("number")]
        public string Number { get; set; }

        [XmlAttribute("type")]
        public StartStopDiscontinue Type { get; set; }
    }
}
