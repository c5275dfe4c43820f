namespace TelreVo.DTO
{
    /// <summary>
    /// Generic API response model
    /// </summary>
    public partial class ApiResponse
    {
        /// <summary>
        /// Response status
        /// </summary>
        public bool status { get; set; }

        /// <summary>
        /// Response message
        /// </summary>
        public string message { get; set; }

        /// <summary>
        /// Response request
        /// </summary>
        public object request { get; set; }

        /// <summary>
        /// Response result
        /// </summary>
        public object result { get; set; }
    }
}
