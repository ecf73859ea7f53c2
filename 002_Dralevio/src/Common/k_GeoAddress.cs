/*
 * A mutable postal address of six strings plus a latitude/longitude pair, with XML read and write
 * of its fields and value equality. FromXml walks child elements from the reader's position into a
 * new instance, and the ToXml pair writes the same element names that FromXml reads, leaving the
 * enclosing element to the caller. Equality compares every string and the coordinates, while the
 * hash code and IsEmpty look at the strings only.
 */
namespace Dralevio.Common
{
    using System;
    using System.Xml;

    public class k_GeoAddress : IGeoAddress, IEquatable<IGeoAddress>
    {
        private String ms_Country;
        private String ms_State;
        private String ms_PostalCode;
        private String ms_City;
        private String ms_Street1;
        private String ms_Street2;
        private r_GeoCoordinates mr_Coordinates;

        #region Static methods

        /// <summary>
        /// The loop ends on the first end tag it meets and does not consume it, so the caller reads
        /// past it afterwards. Fields missing from the XML keep their defaults: null strings and
        /// zero coordinates.
        /// </summary>
        public static k_GeoAddress FromXml(XmlReader ak_XmlReader)
        {
            var z_GeoAddress = new k_GeoAddress();

            while (ak_XmlReader.NodeType != XmlNodeType.EndElement)
            {
                // Whitespace, comments and other non-element nodes are skipped. A failed read or
                // malformed XML ends the loop and returns what was read so far.
                if (ak_XmlReader.NodeType != XmlNodeType.Element)
                {
                    try
                    {
                        if (!ak_XmlReader.Read())
                            break;
                    }
                    catch (XmlException)
                    {
                        break;
                    }
                }
                else
                {
                    // An XmlException while reading one field is caught, and that field keeps its
                    // previous value.
                    try
                    {
                        // Each known name reads its element's content and moves past its end tag.
                        // An unknown element is only entered with a single Read.
                        switch (ak_XmlReader.Name)
                        {
                            case "country":
                                z_GeoAddress.Country = ak_XmlReader.ReadElementContentAsString();
                                break;
                            case "state":
                                z_GeoAddress.State = ak_XmlReader.ReadElementContentAsString();
                                break;
                            case "postalcode":
                                z_GeoAddress.PostalCode = ak_XmlReader.ReadElementContentAsString();
                                break;
                            case "city":
                                z_GeoAddress.City = ak_XmlReader.ReadElementContentAsString();
                                break;
                            case "street1":
                                z_GeoAddress.Street1 = ak_XmlReader.ReadElementContentAsString();
                                break;
                            case "street2":
                                z_GeoAddress.Street2 = ak_XmlReader.ReadElementContentAsString();
                                break;
                            case "latitude":
                                z_GeoAddress.Latitude = ak_XmlReader.ReadElementContentAsDouble();
                                break;
                            case "longitude":
                                z_GeoAddress.Longitude = ak_XmlReader.ReadElementContentAsDouble();
                                break;
                            default:
                                ak_XmlReader.Read();
                                break;
                        }
                    }
                    catch (XmlException)
                    {
                    }
                }
            }

            return z_GeoAddress;
        }

        /// <summary>
        /// Writes the eight fields as child elements in a fixed order, without an enclosing
        /// element. XmlConvert formats the coordinates culture-invariantly, in the form
        /// ReadElementContentAsDouble accepts.
        /// </summary>
        public static void ToXml(IGeoAddress ak_GeoAddress, XmlWriter ak_XmlWriter)
        {
            ak_XmlWriter.WriteElementString("country", ak_GeoAddress.Country);
            ak_XmlWriter.WriteElementString("state", ak_GeoAddress.State);
            ak_XmlWriter.WriteElementString("postalcode", ak_GeoAddress.PostalCode);
            ak_XmlWriter.WriteElementString("city", ak_GeoAddress.City);
            ak_XmlWriter.WriteElementString("street1", ak_GeoAddress.Street1);
            ak_XmlWriter.WriteElementString("street2", ak_GeoAddress.Street2);
            ak_XmlWriter.WriteElementString("latitude", XmlConvert.ToString(ak_GeoAddress.Latitude));
            ak_XmlWriter.WriteElementString("longitude", XmlConvert.ToString(ak_GeoAddress.Longitude));
        }

        #endregion
        #region Constructors and Destructor

        public k_GeoAddress()
        {
        }

        /// <summary>
        /// The coordinates default to (0, 0) here.
        /// </summary>
        public k_GeoAddress(String as_Country, String as_State, String as_PostalCode, String as_City, String as_Street1, String as_Street2)
            : this(as_Country, as_State, as_PostalCode, as_City, as_Street1, as_Street2, new r_GeoCoordinates())
        {
        }

        public k_GeoAddress(String as_Country, String as_State, String as_PostalCode, String as_City, String as_Street1, String as_Street2, r_GeoCoordinates ar_Coordinates)
        {
            ms_Country = as_Country;
            ms_State = as_State;
            ms_PostalCode = as_PostalCode;
            ms_City = as_City;
            ms_Street1 = as_Street1;
            ms_Street2 = as_Street2;
            mr_Coordinates = ar_Coordinates;
        }

        #endregion
        #region Methods

        public void ToXml(XmlWriter ak_XmlWriter)
        {
            ToXml(this, ak_XmlWriter);
        }

        #endregion
        #region Properties

        public String Country
        {
            get
            {
                return ms_Country;
            }
            set
            {
                ms_Country = value;
            }
        }

        public String State
        {
            get
            {
                return ms_State;
            }
            set
            {
                ms_State = value;
            }
        }

        public String PostalCode
        {
            get
            {
                return ms_PostalCode;
            }
            set
            {
                ms_PostalCode = value;
            }
        }

        public String City
        {
            get
            {
                return ms_City;
            }
            set
            {
                ms_City = value;
            }
        }

        public String Street1
        {
            get
            {
                return ms_Street1;
            }
            set
            {
                ms_Street1 = value;
            }
        }

        public String Street2
        {
            get
            {
                return ms_Street2;
            }
            set
            {
                ms_Street2 = value;
            }
        }

        public Double Latitude
        {
            get
            {
                return mr_Coordinates.Latitude;
            }
            set
            {
                // Because mr_Coordinates is a field, this setter changes the stored struct in
                // place. Outside callers must instead assign a whole new value to Coordinates,
                // whose getter returns a copy.
                mr_Coordinates.Latitude = value;
            }
        }

        public Double Longitude
        {
            get
            {
                return mr_Coordinates.Longitude;
            }
            set
            {
                mr_Coordinates.Longitude = value;
            }
        }

        public r_GeoCoordinates Coordinates
        {
            get
            {
                return mr_Coordinates;
            }
            set
            {
                mr_Coordinates = value;
            }
        }

        /// <summary>
        /// Only the six strings count: an address that holds coordinates but no text is still
        /// empty, and null and empty strings are treated alike.
        /// </summary>
        public Boolean IsEmpty
        {
            get
            {
                return 
                    String.IsNullOrEmpty(ms_Country) && 
                    String.IsNullOrEmpty(ms_State) && 
                    String.IsNullOrEmpty(ms_PostalCode) && 
                    String.IsNullOrEmpty(ms_City) && 
                    String.IsNullOrEmpty(ms_Street1) && 
                    String.IsNullOrEmpty(ms_Street2);
            }
        }

        #endregion
        #region Equality and comparison members

        public override Boolean Equals(Object ak_Object)
        {
            // The type test rejects null and non-address objects before the typed Equals runs, so
            // that overload never receives null from here.
            return ak_Object is IGeoAddress && Equals(ak_Object as IGeoAddress);
        }

        public override Int32 GetHashCode()
        {
            // Null strings concatenate as empty and the coordinates are left out, which keeps
            // equal addresses at equal hashes. Values shifted between fields, such as "AB","" and
            // "A","B", collide.
            return (ms_Country + ms_State + ms_PostalCode + ms_City + ms_Street1 + ms_Street2).GetHashCode();
        }

        public Boolean Equals(IGeoAddress ak_Other)
        {
            // Strings compare ordinally and case-sensitively, and coordinates compare exactly. The
            // other address is read through its interface, so any IGeoAddress implementation can
            // be compared. ak_Other must not be null.
            if (Country == ak_Other.Country &&
                State == ak_Other.State &&
                PostalCode == ak_Other.PostalCode &&
                City == ak_Other.City &&
                Street1 == ak_Other.Street1 &&
                Street2 == ak_Other.Street2 && 
                Coordinates == ak_Other.Coordinates)
                return true;

            return false;
        }

        #endregion
    }
}
