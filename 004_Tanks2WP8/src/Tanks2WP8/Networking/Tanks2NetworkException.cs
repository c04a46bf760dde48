/*
 * Exception that carries a network ResponseCode and puts it in front of the base exception text
 * when printed.
 */
using System;
using NetworkTypes;

namespace Tanks2WP8.Networking
{
    public class Tanks2NetworkException : Exception
    {
        public Tanks2NetworkException(ResponseCode responseCode)
        {
            this.ResponseCode = responseCode;
        }

        public ResponseCode ResponseCode { get; set; }

        public override string ToString()
        {
            // For example, a code named X gives "Response code: X> " followed by the standard
            // exception description.
            return "Response code: " + this.ResponseCode + "> " + base.ToString();
        }
    }

}
