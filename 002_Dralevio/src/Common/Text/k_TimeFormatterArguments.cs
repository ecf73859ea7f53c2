using System.Xml.Serialization;

namespace Dralevio.Common.Text
{
    /// <summary>
    /// A serializable data object to store arguments for formating time spans into values as described in the file safix.pcfmt.
    /// See Help file SAFix.shfb, topic "Formatting Time Intervals". 
    /// </summary>
    [XmlRootAttribute(ElementName = "Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
    public class k_TimeFormatterArguments
    {
        //Support x.pcfmt, which is the poor-mans substitute for namespaces.

        [XmlElement] public int NegativeId;     // - 

        //COMMON TIME INTERVALS
        //These values are configurable in the time intervals resource file (x.pcfmt).

        #region COMMON TIME INTERVALS (fg)

        // Format Doc 3.1
        [XmlElement] public int F1DaysId; // Days
        [XmlElement] public int F1HoursId; // Hours
        [XmlElement] public int F1MinutesId; // Minutes
        [XmlElement] public int F1SecondsId; // Seconds
        [XmlElement] public int F1DaysShortId; // D
        [XmlElement] public int F1HrsShortId; // Hrs
        [XmlElement] public int F1MinShortId; // Min
        [XmlElement] public int F1SecShortId; // Sec

        [XmlElement] public int F2DHId; // D-H
        [XmlElement] public int F2HMId; // H:M
        [XmlElement] public int F2MId; // M
        [XmlElement] public int F2SId; // S
        [XmlElement] public int F2DaysHrsShortId; // DsHrs
        [XmlElement] public int F2HrsMinShortId; // HrsMin
        [XmlElement] public int F2MinShortId; // MinShort
        [XmlElement] public int F2SecShortId; // SecShort
        [XmlElement] public int F2DaysHoursId; // DaysHours
        [XmlElement] public int F2HoursMinutesId; //  HoursMinutes
        [XmlElement] public int F2MinutesId; // Minu
        [XmlElement] public int F2SecondsId; // Seconds

        // Format Doc 3.2
        [XmlElement] public int DhmDHMId; // DHM like 1 days 2 hrs 3 mins ago and ignores seconds
        [XmlElement] public int DhmHMId; // HM like 2 hours 3 mins ago
        [XmlElement] public int DhmMId; // M like 3 mins ago

        // Format Doc 3.3
        [XmlElement] public int DhmsDHMSId; // DHMS like 1 days 2 hrs 3 mins 4 secs ago
        [XmlElement] public int DhmsHMSId; // HMS like 1 hrs 2 mins 3 secs ago
        [XmlElement] public int DhmsMSId; // MS like 1 mins 2 secs ago
        [XmlElement] public int DhmsSId; // S like I second ago or 2 seconds ago

        // Format Doc 3.4
        [XmlElement] public int DaysHoursMinId; // //DHM like 1 days 2 hrs 3 mins

        // Format Doc 3.5
        [XmlElement] public int HoursMinId; // HM like 2 hrs 3 mins

        // Format Doc 3.6
        [XmlElement] public int MinSecId; // MS like 2 min 3 sec

        // Format Doc 3.7
        [XmlElement] public int SecId; // S like 3 sec
        #endregion
    }
}
