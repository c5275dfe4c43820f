using System.Collections.Generic;

namespace TelreVo.DTO
{
    /// <summary>
    /// This Class is used to get Zipcode model from Online POS in JSON Format.
    /// </summary>
    public class ZipCodeDTO
    {
        int _id;
       string _zipCode;
        string _city;

        public ZipCodeDTO() { }

        public int id { get => _id; set => _id = value; }
        /// <summary>
        /// Kept as a string, so leading zeros and letters in a code are preserved.
        /// </summary>
        public string zipCode { get => _zipCode; set => _zipCode = value; }
        public string city { get => _city; set => _city = value; }
    }


    public class ZipCodeClass : ApiResponse
    {
        IList<ZipCodeDTO> _zipcodes;
        public IList<ZipCodeDTO> zipcodes { get => _zipcodes; set => _zipcodes = value; }
    }
}
