// Stand-in for the dongle maker's library, which can't be had here: the response to one request.
namespace APDongleCommWin.Models
{
    public class ResponseArrayStatus
    {
        /// <summary>
        /// "NOERROR" for a positive response, else a status naming the negative response code.
        /// </summary>
        public string ECUResponseStatus { get; set; }
        public byte[] ActualDataBytes { get; set; }
    }
}
