/*
 * A postal address with a geographic position. The position is offered both as separate Latitude
 * and Longitude doubles and as one r_GeoCoordinates value.
 */
namespace Dralevio.Common
{
public interface IGeoAddress
{

string Country { get; set; }

string State { get; set; }

string PostalCode { get; set; }

string City { get; set; }

string Street1 { get; set; }

string Street2 { get; set; }

double Latitude { get; set; }

double Longitude { get; set; }

r_GeoCoordinates Coordinates { get; set; }

bool IsEmpty { get; }

} // interface IGeoAddress



} // namespace Dralevio.Common
