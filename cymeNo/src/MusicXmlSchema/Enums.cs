/*
 * Enumerations that XmlSerializer uses to turn MusicXML attribute and element text into typed
 * values. Each member's XmlEnum gives the exact text in the file, and that text can differ from
 * the member name in case, spacing or a leading digit. When the text has no matching member,
 * deserializing the whole document fails. That is why the sets must stay complete rather than hold
 * only the values the app acts on.
 */
using System.Xml.Serialization;

namespace MusicXmlSchema
{
    // Every value the MusicXML 4.0 schema allows is listed, since XmlSerializer rejects unknown text.

    public enum Step
    {
        A,
        B,
        C,
        D,
        E,
        F,
        G,
    }

    public enum YesNo
    {
        /// <summary>
        /// XmlEnum maps the lowercase file text to the member; without it only the exact name "Yes"
        /// would be accepted.
        /// </summary>
        [XmlEnum("yes")]
        Yes,
        [XmlEnum("no")]
        No,
    }

    public enum NoteTypeValue
    {
        /// <summary>
        /// A C# identifier cannot start with a digit, so values such as "1024th" get an Item prefix
        /// and are mapped back through XmlEnum.
        /// </summary>
        [XmlEnum("1024th")]
        Item1024Th,
        [XmlEnum("512th")]
        Item512Th,
        [XmlEnum("256th")]
        Item256Th,
        [XmlEnum("128th")]
        Item128Th,
        [XmlEnum("64th")]
        Item64Th,
        [XmlEnum("32nd")]
        Item32Nd,
        [XmlEnum("16th")]
        Item16Th,
        [XmlEnum("eighth")]
        Eighth,
        [XmlEnum("quarter")]
        Quarter,
        [XmlEnum("half")]
        Half,
        [XmlEnum("whole")]
        Whole,
        [XmlEnum("breve")]
        Breve,
        [XmlEnum("long")]
        Long,
        [XmlEnum("maxima")]
        Maxima,
    }

    public enum BeamValue
    {
        [XmlEnum("begin")]
        Begin,
        [XmlEnum("continue")]
        Continue,
        [XmlEnum("end")]
        End,
        /// <summary>
        /// The file text contains a space, which is only possible through XmlEnum.
        /// </summary>
        [XmlEnum("forward hook")]
        ForwardHook,
        [XmlEnum("backward hook")]
        BackwardHook,
    }

    public enum StartStopContinue
    {
        [XmlEnum("start")]
        Start,
        [XmlEnum("stop")]
        Stop,
        [XmlEnum("continue")]
        Continue,
    }

    public enum StartStopDiscontinue
    {
        /// <summary>
        /// Used by Ending.Type in ScorePartwise.
        /// </summary>
        [XmlEnum("start")]
        Start,
        [XmlEnum("stop")]
        Stop,
        [XmlEnum("discontinue")]
        Discontinue,
    }

    public enum BackwardForward
    {
        /// <summary>
        /// Used by Repeat.Direction to tell a repeat's opening barline from its closing one.
        /// </summary>
        [XmlEnum("backward")]
        Backward,
        [XmlEnum("forward")]
        Forward,
    }

    /// <summary>
    /// Barline.Location defaults to Right when the attribute is absent.
    /// </summary>
    public enum BarlineLocation
    {
        [XmlEnum("right")]
        Right,
        [XmlEnum("left")]
        Left,
        [XmlEnum("middle")]
        Middle,
    }

    public enum BarStyle
    {
        [XmlEnum("regular")]
        Regular,
        [XmlEnum("dotted")]
        Dotted,
        [XmlEnum("dashed")]
        Dashed,
        [XmlEnum("heavy")]
        Heavy,
        /// <summary>
        /// Hyphenated names such as "light-heavy" map to Pascal-case members.
        /// </summary>
        [XmlEnum("light-light")]
        LightLight,
        [XmlEnum("light-heavy")]
        LightHeavy,
        [XmlEnum("heavy-light")]
        HeavyLight,
        [XmlEnum("heavy-heavy")]
        HeavyHeavy,
        [XmlEnum("tick")]
        Tick,
        [XmlEnum("short")]
        Short,
        /// <summary>
        /// "none" is a real value, distinct from a barline that has no bar-style element at all.
        /// </summary>
        [XmlEnum("none")]
        None,
    }
}
