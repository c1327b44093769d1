using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace MusicXmlSchema
{
    /// <summary>
    /// A MusicXML note: a pitch or a rest, with duration in divisions, graphic type, dots, beams and
    /// notations. Chord is set when the note sounds with the note before it.
    /// </summary>
    public class Note
    {
        [XmlElement("chord")]
        public Empty Chord { get; set; }

        [XmlElement("pitch")]
        public Pitch Pitch { get; set; }

        [XmlElement("rest")]
        public Rest Rest { get; set; }

        [XmlElement("duration")]
        public decimal Duration { get; set; }

        [XmlElement("voice")]
        public string Voice { get; set; }

        [XmlElement("type")]
        public NoteType Type { get; set; }

        [XmlElement("dot")]
        public Collection<EmptyPlacement> Dot { get; set; } = new Collection<EmptyPlacement>();

        [XmlElement("beam")]
        public Collection<Beam> Beam { get; set; } = new Collection<Beam>();

        [XmlElement("notations")]
        public Collection<Notations> Notations { get; set; } = new Collection<Notations>();
    }

    public class Empty
    {
    }

    public class EmptyPlacement
    {
    }

    public class Pitch
    {
        [XmlElement("step")]
        public Step Step { get; set; }

        /// <summary>Semitones: -1 flat, 1 sharp.</summary>
        [XmlElement("alter")]
        public decimal Alter { get; set; }

        [XmlIgnore]
        public bool AlterSpecified { get; set; }

        /// <summary>0 to 9; octave 4 starts at middle C.</summary>
        [XmlElement("octave")]
        public int Octave { get; set; }
    }

    public class Rest
    {
        /// <summary>yes when the rest fills the whole measure.</summary>
        [XmlAttribute("measure")]
        public YesNo Measure { get; set; }

        [XmlIgnore]
        public bool MeasureSpecified { get; set; }
    }

    public class NoteType
    {
        [XmlText]
        public NoteTypeValue Value { get; set; }
    }

    public class Beam
    {
        [XmlText]
        public BeamValue Value { get; set; }
    }

    public class Notations
    {
        [XmlElement("slur")]
        public Collection<Slur> Slur { get; set; } = new Collection<Slur>();
    }

    public class Slur
    {
        [XmlAttribute("type")]
        public StartStopContinue Type { get; set; }
    }
}
