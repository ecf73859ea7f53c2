/*
 * Mutable latitude/longitude pair with exact value equality: Equals and both operators compare the
 * two doubles with ==.
 */
namespace Dralevio.Common
{
    using System;

    public struct r_GeoCoordinates : IEquatable<r_GeoCoordinates>
    {
        private Double md_Latitude;
        private Double md_Longitude;

        #region Operators

        public static Boolean operator == (r_GeoCoordinates ar_Left, r_GeoCoordinates ar_Right)
        {
            return ar_Left.Equals(ar_Right);
        }

        public static Boolean operator != (r_GeoCoordinates ar_Left, r_GeoCoordinates ar_Right)
        {
            return !ar_Left.Equals(ar_Right);
        }

        #endregion
        #region Constructors

        public r_GeoCoordinates(Double ad_Latitude, Double ad_Longitude)
        {
            md_Latitude = ad_Latitude;
            md_Longitude = ad_Longitude;
        }

        #endregion
        #region Properties

        public Double Latitude
        {
            get { return md_Latitude; }
            // Setters change only this copy, so a struct read from a property must be reassigned
            // for a change to stick.
            set { md_Latitude = value; }
        }

        public Double Longitude
        {
            get { return md_Longitude; }
            set { md_Longitude = value; }
        }

        #endregion
        #region IEquatable<T> Members

        public Boolean Equals(r_GeoCoordinates ar_Other)
        {
            // Because the comparison is exact, a NaN component makes a value unequal even to
            // itself, and 0.0 equals -0.0.
            return md_Latitude == ar_Other.md_Latitude && md_Longitude == ar_Other.md_Longitude;
        }

        #endregion
        #region Equality and comparison members

        public override Boolean Equals(Object obj)
        {
            return (obj is r_GeoCoordinates) && Equals((r_GeoCoordinates)obj);
        }

        public override Int32 GetHashCode()
        {
            // XOR makes (a, b) and (b, a) hash alike, as does every pair whose two values are
            // equal. Such collisions only cost lookup speed.
            return md_Latitude.GetHashCode() ^ md_Longitude.GetHashCode();
        }

        #endregion
    }
}
