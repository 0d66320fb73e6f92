/*
 * Plain data holders for a location from the REST layer: an address split into street, city,
 * district, county, region and country parts with their codes, plus coordinates as strings, a
 * timezone, the search text and a bounding box.
 */
using System;

namespace MisaNor.Core.Models.Rest
{
	public class RestLocation
	{
		public string Latitude { get; set; }
		public string Longitude { get; set; }
		public Bounds Bounds { get; set; }
		public string StreetNumber { get; set; }
		public string StreetName { get; set; }
		public string Zipcode { get; set; }
		public string City { get; set; }
		public string CityDistrict { get; set; }
		public string County { get; set; }
		public string CountyCode { get; set; }
		public string Region { get; set; }
		public string RegionCode { get; set; }
		public string Country { get; set; }
		public string CountryCode { get; set; }
		public string Timezone { get; set; }
		public string SearchString { get; set; }
		public DateTime CreatedAt { get; set; }
	}

	/// <summary>
	/// Box given by four float edges, unlike the string coordinates of RestLocation.
	/// </summary>
	public class Bounds
	{
		public float South { get; set; }
		public float West { get; set; }
		public float North { get; set; }
		public float East { get; set; }
	}

}
